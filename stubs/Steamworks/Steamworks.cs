// Stand-in for Steamworks.NET's SteamAPI and SteamUserStats: a local Steam client whose unlocked achievements live in a JSON file in the data folder (StoreStats writes it; Init and RequestCurrentStats read it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool initialized;

        public static bool Init()
        {
            initialized = true;
            SteamUserStats.ReadStored();
            return true;
        }

        public static void Shutdown() => initialized = false;

        // The stand-in client raises no callbacks, so there is nothing to dispatch.
        public static void RunCallbacks()
        {
        }

        internal static void CheckInit()
        {
            if (!initialized)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
        }
    }

    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();

        static string StoreFile => Path.Combine(EngineLoop.DataPath, "steam_achievements.json");

        public static bool RequestCurrentStats()
        {
            SteamAPI.CheckInit();
            ReadStored();
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamAPI.CheckInit();
            pbAchieved = pchName != null && achieved.Contains(pchName);
            return !string.IsNullOrEmpty(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            SteamAPI.CheckInit();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            achieved.Add(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            SteamAPI.CheckInit();
            File.WriteAllText(StoreFile, JsonSerializer.Serialize(achieved.OrderBy(a => a, StringComparer.Ordinal)));
            return true;
        }

        // Changes that StoreStats did not write are lost, as on a client restart.
        internal static void ReadStored()
        {
            achieved.Clear();
            if (File.Exists(StoreFile))
            {
                achieved.UnionWith(JsonSerializer.Deserialize<string[]>(File.ReadAllText(StoreFile)) ?? Array.Empty<string>());
            }
        }
    }
}
