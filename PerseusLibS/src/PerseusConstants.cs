using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PerseusApi.Generic;

namespace PerseusLibS
{
    public static class PerseusConstants
    {
        /// <summary>
        /// The plug-in assemblies, loaded from the program's folder.
        /// </summary>
        public static readonly string[] pluginNames = { "PluginBase", "PluginBase2", "PluginNetwork", "PerseusPluginLib" };

        private static readonly Lazy<IActivity[]> plugins = new Lazy<IActivity[]>(LoadPlugins);

        /// <summary>
        /// Every concrete activity class with a parameterless constructor, public or not, of the
        /// plug-in assemblies found.
        /// </summary>
        private static IActivity[] LoadPlugins()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            return pluginNames.Select(name => Path.Combine(folder, name + ".dll")).Where(File.Exists)
                .Select(Assembly.LoadFrom).SelectMany(a => a.GetTypes())
                .Where(t => typeof(IActivity).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface &&
                            !t.ContainsGenericParameters &&
                            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .Select(t => (IActivity)Activator.CreateInstance(t, true)).ToArray();
        }

        /// <summary>
        /// The plug-in of type <typeparamref name="T"/> with that name, or null.
        /// </summary>
        public static T GetPluginByName<T>(string name) where T : IActivity =>
            plugins.Value.OfType<T>().FirstOrDefault(p => p.Name == name);
    
        /// <summary>
        /// Whether the header of the text is separated by commas rather than tabs.
        /// </summary>
        public static bool GuessCsv(string text)
        {
            string header = text.Split('\n')[0];
            return !header.Contains('\t') && header.Contains(',');
        }

        public static Stream ToStream(string text) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
    }
}
