// Stand-in for UnityEngine.AssetBundle, AssetBundleManifest, Hash128 and Caching over plain bundle files.
// A bundle file is JSON text, every key optional: {"scenes": ["Assets/Scenes/test.unity"], "assets": {"Name": "text"},
// "manifest": {"bundleName": "<hash, up to 32 hex digits>"}}. "scenes" are its scene paths (the host builds the scenes);
// "assets" become TextAssets; "manifest" makes it hold the AssetBundleManifest asset, listing the bundles with their hashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Bundle text is read into scene paths and TextAssets. Loaded bundles sit in one shared list,
    /// so a second bundle with the same name is refused, and asset reads are blocked once a bundle
    /// is unloaded. The manifest maps bundle names to parsed hashes, and Caching keeps bundle text
    /// keyed by name and hash.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly string[] scenes;
        readonly Dictionary<string, Object> assets;
        bool unloaded;

        AssetBundle(string name, string[] scenes, Dictionary<string, Object> assets)
        {
            this.name = name;
            this.scenes = scenes;
            this.assets = assets;
        }

        // The bundle that a file's text describes, or null when the text is no bundle.
        internal static AssetBundle Parse(string name, string text)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(text);
                JsonElement root = doc.RootElement;
                var assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
                string[] scenes = root.TryGetProperty("scenes", out JsonElement s) ? s.EnumerateArray().Select(e => e.GetString()).ToArray() : new string[0];
                if (root.TryGetProperty("assets", out JsonElement a))
                {
                    foreach (JsonProperty p in a.EnumerateObject())
                    {
                        assets[p.Name] = new TextAsset(p.Value.GetString()) { name = p.Name };
                    }
                }
                if (root.TryGetProperty("manifest", out JsonElement m))
                {
                    var bundles = m.EnumerateObject().Select(p => (p.Name, Hash128.Parse(p.Value.GetString()))).ToList();
                    assets["AssetBundleManifest"] = new AssetBundleManifest(bundles) { name = "AssetBundleManifest" };
                }
                return new AssetBundle(name, scenes, assets);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
        }

        // Unity refuses a second copy of a bundle that is still loaded.
        internal AssetBundle Load()
        {
            if (unloaded || loaded.Contains(this))
            {
                return unloaded ? null : this;
            }
            if (loaded.Any(b => b.name == name))
            {
                Debug.LogError($"The AssetBundle '{name}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            loaded.Add(this);
            return this;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (unloaded)
            {
                Debug.LogError($"The AssetBundle '{this.name}' was unloaded.");
                return null;
            }
            return assets.TryGetValue(name, out Object asset) ? asset as T : null;
        }

        public string[] GetAllScenePaths() => unloaded ? new string[0] : (string[])scenes.Clone();

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in assets.Values)
                {
                    DestroyImmediate(asset);
                }
            }
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        readonly List<(string name, Hash128 hash)> bundles;

        internal AssetBundleManifest(List<(string, Hash128)> bundles) => this.bundles = bundles;

        public string[] GetAllAssetBundles() => bundles.Select(b => b.name).ToArray();

        public Hash128 GetAssetBundleHash(string assetBundleName) => bundles.FirstOrDefault(b => b.name == assetBundleName).hash;
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong high, low;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            high = (ulong)u32_0 << 32 | u32_1;
            low = (ulong)u32_2 << 32 | u32_3;
        }

        Hash128(ulong high, ulong low)
        {
            this.high = high;
            this.low = low;
        }

        // Up to 32 hex digits, read left to right; anything else gives the zero (invalid) hash.
        public static Hash128 Parse(string hashString)
        {
            string hex = (hashString ?? "").Trim();
            if (hex.Length == 0 || hex.Length > 32 || !hex.All(Uri.IsHexDigit))
            {
                return default;
            }
            hex = hex.PadRight(32, '0');
            return new Hash128(Convert.ToUInt64(hex.Substring(0, 16), 16), Convert.ToUInt64(hex.Substring(16), 16));
        }

        public override string ToString() => high.ToString("x16") + low.ToString("x16");

        public bool Equals(Hash128 other) => high == other.high && low == other.low;

        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);

        public override int GetHashCode() => HashCode.Combine(high, low);

        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);

        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    // The downloaded bundles kept by name and hash; a cached version loads without the server.
    public static class Caching
    {
        static readonly Dictionary<(string name, Hash128 hash), string> cache = new Dictionary<(string, Hash128), string>();

        internal static bool TryGet(string name, Hash128 hash, out string text) => cache.TryGetValue((name, hash), out text);

        internal static void Put(string name, Hash128 hash, string text) => cache[(name, hash)] = text;

        /// <summary>
        /// This always returns true, whereas Unity's ClearCache returns false and clears nothing
        /// while a cached bundle is in use.
        /// </summary>
        public static bool ClearCache()
        {
            cache.Clear();
            return true;
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash) =>
            Remove(k => k.name == assetBundleName && k.hash != hash);

        public static bool ClearAllCachedVersions(string assetBundleName) => Remove(k => k.name == assetBundleName);

        static bool Remove(Func<(string name, Hash128 hash), bool> match)
        {
            cache.Keys.Where(match).ToList().ForEach(k => cache.Remove(k));
            return true;
        }
    }
}
