// Stand-in for UnityEngine.Application, Screen, Cursor and RuntimePlatform: Quit ends the host's run, OpenURL prints the address.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
        Android = 11,
        IPhonePlayer = 8
    }

    public static class Application
    {
        /// <summary>What OpenURL was last asked to open.</summary>
        public static string LastOpenedUrl { get; private set; }

        public static string persistentDataPath => EngineLoop.DataPath;

        public static string dataPath => AppContext.BaseDirectory;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// These are fixed values; Unity reports the platform actually running and the version set
        /// in Player Settings.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static bool isPlaying => true;

        public static string version => "1.0";

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        public static float dpi { get; set; } = 96f;

        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}
