// Stand-in for UnityEngine.Resources and TextAsset. Text assets are the files of the game's
// src/Assets/Resources folder (the environment variable UNITY_RESOURCES_PATH names it, else it is looked
// for above the program); art that has no file there comes back as a blank object of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        // a blank text asset of the scene (empty text)
        internal TextAsset() : this(new byte[0]) { }

        public string text => Encoding.UTF8.GetString(data);
    }

    public static class Resources
    {
        // the extensions Unity imports as text assets
        static readonly string[] textexts = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static string root;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        static Object Load(string path, Type systemTypeInstance)
        {
            if (loaded.TryGetValue((path, systemTypeInstance), out Object o) && o) return o;
            o = null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = findtext(path);
                if (file != null) o = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            else
                o = placeholder(Path.GetFileName(path), systemTypeInstance);
            if (o != null) loaded[(path, systemTypeInstance)] = o;
            return o;
        }

        // the text files by their path under the folder without extension, in any case as Unity's lookup
        static Dictionary<string, string> index;
        static string findtext(string path)
        {
            if (index == null)
            {
                index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string dir = folder();
                if (dir != null)
                    foreach (string f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                        if (Array.IndexOf(textexts, Path.GetExtension(f).ToLowerInvariant()) >= 0)
                        {
                            string rel = Path.GetRelativePath(dir, f).Replace('\\', '/');
                            index.TryAdd(rel.Substring(0, rel.Length - Path.GetExtension(f).Length), f);
                        }
            }
            return index.TryGetValue(path.Replace('\\', '/'), out string file) ? file : null;
        }
        // UNITY_RESOURCES_PATH, else src/Assets/Resources (or Assets/Resources) in a folder above the program
        internal static string folder()
        {
            if (root != null) return root;
            string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(env)) return root = env;
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                foreach (string sub in new[] { Path.Combine("src", "Assets", "Resources"), Path.Combine("Assets", "Resources") })
                    if (Directory.Exists(Path.Combine(d.FullName, sub))) return root = Path.Combine(d.FullName, sub);
            return null;
        }

        // a blank asset: a prefab is a placeholder object kept out of the scene
        static Object placeholder(string name, Type type)
        {
            if (typeof(Component).IsAssignableFrom(type)) return null;
            Object o = Engine.PlaceholderOf(type, name);
            if (o is GameObject g) Engine.unregister(g);
            return o;
        }
    }
}
