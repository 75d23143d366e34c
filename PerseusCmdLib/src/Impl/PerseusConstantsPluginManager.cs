using PerseusApi.Generic;
using PerseusLibS;
using PerseusCmdLib.Api;
namespace PerseusCmdLib.Impl
{
    /// <summary>
    /// This class implements methods to query the runtime about what plugins are available.
    /// </summary>
    public class PerseusConstantsPluginManager : IPluginManager
    {
        /// <summary>
        /// Returns an activity object with the given name.
        /// </summary>
        /// <typeparam name="T">Activity type.</typeparam>
        /// <param name="name">Activity name.</param>
        public T GetActivity<T>(string name) where T : IActivity
        {
            var activity = PerseusConstants.GetPluginByName<T>(name);
            // A null lookup result is turned into PluginNotFoundException carrying the requested
            // name, so callers never receive null and can tell which activity was unavailable.
            if (activity == null)
            {
                throw new PluginNotFoundException(name);
            }
            return activity;
        }
    }
}
