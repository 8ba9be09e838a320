// Stand-in for Google Play Games saved games (the game's cloud saves; GooglePlayGames is otherwise only imported): named saves of the signed-in user, kept as files under the data folder's "cloud" subfolder so they outlive a run.
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames
{
    /// <summary>Stand-in only: the cloud save store that SaveManager uses; it needs a signed-in Social.localUser.</summary>
    public static class CloudStore
    {
        /// <summary>Stand-in only: stores the data under the name; false when no user is signed in.</summary>
        public static bool Save(string name, string data)
        {
            if (!Social.localUser.authenticated)
            {
                return false;
            }
            string file = FileOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, data ?? "");
            return true;
        }

        /// <summary>Stand-in only: the data saved under the name; null when no user is signed in or nothing is saved.</summary>
        public static string Load(string name)
        {
            string file = FileOf(name);
            return Social.localUser.authenticated && File.Exists(file) ? File.ReadAllText(file) : null;
        }

        static string FileOf(string name)
        {
            if (string.IsNullOrEmpty(name) || name != Path.GetFileName(name) || name == "." || name == "..")
            {
                throw new ArgumentException("A cloud save name is a plain file name: " + name);
            }
            return Path.Combine(EngineLoop.DataPath, "cloud", name);
        }
    }
}
