using System;
namespace PerseusCmdLib.Impl
{
    /// <summary>
    /// Thrown when a plugin binding cannot be found at run-time
    /// </summary>
    public class PluginNotFoundException : Exception
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="name">Name of the plugin.</param>
        public PluginNotFoundException(string name) : base(name)
        {
        }
    }
}
