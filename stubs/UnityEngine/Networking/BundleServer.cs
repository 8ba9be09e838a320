// Stand-in for the asset-bundle server and the network to it (no real network is ever used): a folder on this machine that request URLs map onto by their path, and UnityEngine.Ping, answered only while that server is up.
using System;
using System.IO;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>Stand-in only: the bundle server, a folder that the host or a test names.</summary>
    public static class BundleServer
    {
        internal const string NoConnection = "Cannot connect to destination host";

        /// <summary>Stand-in only: the folder serving every URL by its path after the host ("ftp://host/Android/Android" is Folder/Android/Android); unset or missing, no server answers. Starts from GAME_BUNDLE_SERVER.</summary>
        public static string Folder { get; set; } = Environment.GetEnvironmentVariable("GAME_BUNDLE_SERVER");

        internal static bool IsUp => !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder);

        // The file's text, or null when the server is down or has no such file.
        internal static string Fetch(string url)
        {
            if (!IsUp || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return null;
            }
            string root = Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
            return file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }
}

namespace UnityEngine
{
    // Every address answers on the next frame while the bundle server is up; otherwise none ever does, as with an unreachable host.
    public sealed class Ping
    {
        readonly int sentFrame = Time.frameCount;
        readonly bool reachable = BundleServer.IsUp;

        public Ping(string address)
        {
        }

        public bool isDone => reachable && Time.frameCount > sentFrame;

        public int time => isDone ? Mathf.RoundToInt(EngineLoop.FrameTime * 1000f) : -1;
    }
}
