using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BaseLibS.Graph;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusLibS.Data;
using PerseusLibS.Workflow;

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

        /// <summary>
        /// The files the window opens when they are dropped on it or given on its command line.
        /// </summary>
        public static string[] GetValidFiles(string[] files) =>
            files.Where(f => new[] { ".txt", ".tsv", ".csv", ".sps" }.Contains(Path.GetExtension(f).ToLowerInvariant())).ToArray();

        /// <summary>
        /// Starts another window of the program.
        /// </summary>
        public static void StartNewInstance()
        {
            string exe = Assembly.GetEntryAssembly().Location;
            if (Type.GetType("Mono.Runtime") != null)
            {
                System.Diagnostics.Process.Start("mono", "\"" + exe + "\"");
            }
            else
            {
                System.Diagnostics.Process.Start(exe);
            }
        }

        /// <summary>
        /// The colour of the tabs and graph nodes of each data type.
        /// </summary>
        public static Color2 GetFillColor(DataType2 type)
        {
            switch (type)
            {
                case DataType2.Matrix: return Color2.FromArgb(205, 225, 255);
                case DataType2.Network: return Color2.FromArgb(205, 245, 205);
                case DataType2.Sequence: return Color2.FromArgb(255, 235, 200);
                case DataType2.Document: return Color2.FromArgb(240, 220, 250);
                case DataType2.Visualization: return Color2.FromArgb(255, 250, 200);
                default: return Color2.White;
            }
        }

        /// <summary>
        /// The headings of the active activities: first those listed in the heading file (one a
        /// line, relative to the program's folder), in its order, then the others alphabetically.
        /// A missing file gives the alphabetical order alone.
        /// </summary>
        public static IEnumerable<string> GetAllHeadings(IEnumerable<IActivityWithHeading> activities, string headingFile)
        {
            string[] headings = activities.Where(a => a.IsActive && !string.IsNullOrEmpty(a.Heading)).Select(a => a.Heading)
                .Distinct().ToArray();
            string path = Path.Combine(FileUtils.executablePath, headingFile);
            string[] order = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()).ToArray() : new string[0];
            return order.Where(headings.Contains).Distinct()
                .Concat(headings.Where(h => !order.Contains(h)).OrderBy(h => h, StringComparer.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// The activities under the heading, by display rank.
        /// </summary>
        public static IEnumerable<IActivity> GetActivitiesByHeading(string heading, IEnumerable<IActivityWithHeading> activities) =>
            activities.Where(a => a.Heading == heading).OrderBy(a => a.DisplayRank).ToArray();

        /// <summary>
        /// The active activities that have no heading, by display rank.
        /// </summary>
        public static IEnumerable<IActivity> GetActivitiesWithoutHeading(IEnumerable<IActivityWithHeading> activities) =>
            activities.Where(a => a.IsActive && string.IsNullOrEmpty(a.Heading)).OrderBy(a => a.DisplayRank).ToArray();

        /// <summary>
        /// Reads the version text a session file of the window starts with; false, with the stream
        /// where it was, when the file has none.
        /// </summary>
        public static bool TryDeserializeVersion(Stream stream, out string version)
        {
            long position = stream.Position;
            version = null;
            try
            {
                version = global::Utils.Serialization.BinaryFormatterFactory.Formatter.Deserialize(stream) as string;
            }
            catch (Exception)
            {
                // not a session with a version
            }
            if (version == null)
            {
                stream.Position = position;
            }
            return version != null;
        }

        public static bool TryDeserializeSessionInfo(Stream stream, out SessionInfo sessionInfo)
        {
            try
            {
                sessionInfo = global::Utils.Serialization.BinaryFormatterFactory.Formatter.Deserialize(stream) as SessionInfo;
            }
            catch (Exception)
            {
                sessionInfo = null;
            }
            return sessionInfo != null;
        }
    }
}
