using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Host
{
    /// <summary>
    /// Plays the Unity player's part: builds the Menu scene, runs frames and takes the player's input from standard
    /// input, one command a line (see README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (string.IsNullOrEmpty(BundleServer.Folder))
            {
                BundleServer.Folder = Scenes.BundleServerFolder;
            }
            Game.Start(Console.WriteLine, firstScene: args.Length > 0 ? args[0] : "Menu");
            string line;
            while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    Game.Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                    Console.Error.WriteLine(e.InnerException ?? e);
                }
            }
            EngineLoop.Quit();
            return 0;
        }
    }
}
