using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BaseLibS.Util
{
    public static class FileUtils
    {
        /// <summary>
        /// The folder of the running program, where the plug-in assemblies lie.
        /// </summary>
        public static string executablePath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Checks made before the window starts; an empty text means all is well.
        /// </summary>
        public static string BasicChecks()
        {
            try
            {
                string probe = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                File.WriteAllText(probe, "");
                File.Delete(probe);
            }
            catch (Exception e)
            {
                return "The temporary folder cannot be written: " + e.Message;
            }
            return "";
        }

        /// <summary>
        /// One object of every concrete class implementing <typeparamref name="T"/> in the named
        /// assemblies of the program's folder. With <paramref name="nonPublic"/> the classes and
        /// their parameterless constructors need not be public.
        /// </summary>
        public static T[] GetPlugins<T>(IEnumerable<string> assemblyNames, bool nonPublic)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | (nonPublic ? BindingFlags.NonPublic : 0);
            return assemblyNames.Select(name => Path.Combine(executablePath, name + ".dll")).Where(File.Exists)
                .Select(Assembly.LoadFrom).SelectMany(a => a.GetTypes())
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters &&
                            (nonPublic || t.IsPublic) && t.GetConstructor(flags, null, Type.EmptyTypes, null) != null)
                .Select(t => (T)Activator.CreateInstance(t, nonPublic)).ToArray();
        }

        public static T[] GetPluginsOfType<T>(IEnumerable<object> plugins) => plugins.OfType<T>().ToArray();
    }
}
