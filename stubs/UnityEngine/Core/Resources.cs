// Stand-in for UnityEngine.Resources and TextAsset: prefabs and assets that the host registers, and text files
// shipped in the game's Resources folder (copied beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }

        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Host: makes an asset loadable by its path in a Resources folder.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out Object asset) && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                    : null;
                if (file != null)
                {
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object =>
            assets.Where(a => a.Key.StartsWith(path) && a.Value is T).Select(a => (T)a.Value).ToArray();
    }
}
