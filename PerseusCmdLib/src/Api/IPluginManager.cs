using PerseusApi.Generic;
namespace PerseusCmdLib.Api
{
    /// <summary>
    /// This interface provides methods to query the runtime about what plugins are available.
    /// </summary>
    public interface IPluginManager
    {
        /// <summary>
        /// Returns an activity with the given name, throws an exception if activity is not found. 
        /// </summary>
        /// <typeparam name="T">Activity type.</typeparam>
        /// <param name="name">Activity name.</param>
        T GetActivity<T>(string name) where T : IActivity;
    }
}
