// Stand-in for the asset-bundle server and the network to it (no real network is ever used): a folder on this machine that request URLs to this machine's address map onto by their path, and UnityEngine.Ping, answered only by that address while that server is up.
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

        /// <summary>Stand-in only: the address the server answers on, this machine; any other address is unreachable.</summary>
        public static string Address { get; set; } = "127.0.0.1";

        internal static bool Answers(string address) => address == Address && !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder);

        // The file's text, or null when the server is down or has no such file.
        internal static string Fetch(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !Answers(uri.Host))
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
    // The bundle server's address answers on the next frame while the server is up; otherwise none ever does, as with an unreachable host.
    public sealed class Ping
    {
        readonly int sentFrame = Time.frameCount;
        readonly bool reachable;

        public Ping(string address)
        {
            reachable = BundleServer.Answers(address);
        }

        public bool isDone => reachable && Time.frameCount > sentFrame;

        public int time => isDone ? Mathf.RoundToInt(EngineLoop.FrameTime * 1000f) : -1;

        // The stand-in holds no native resource to release.
        public void DestroyPing()
        {
        }
    }
}
