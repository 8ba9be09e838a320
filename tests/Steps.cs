using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The player's common steps, taken through the game's own handlers as the host's commands take them.</summary>
    public static class Steps
    {
        /// <summary>Runs frames until the condition holds; fails after the limit.</summary>
        public static void FramesUntil(Func<bool> condition, int maxFrames = 1200)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                EngineLoop.Frame();
            }
            Assert.True(condition(), "the condition did not hold within " + maxFrames + " frames");
        }

        /// <summary>A new data folder whose save holds levels 1 to <paramref name="count"/> passed (one star, 4 shots, 30 s),
        /// as play leaves them: the next level's button is open.</summary>
        public static string PassedLevels(int count)
        {
            string data = Sandbox.NewDataPath();
            string levels = string.Join(",", Enumerable.Range(1, count).Select(n =>
                $"{{\"sceneName\":\"Level{n}\",\"levelNumber\":{n},\"bestHoleHitTimes\":[],\"bestHitsMadeCount\":4,\"levelPassedByStars\":[1,0,0],\"bestLevelPassTime\":30.0}}"));
            File.WriteAllText(Path.Combine(data, "save.json"), "{\"GameProgressManager\":{\"levelsPassState\":[" + levels + "]}}");
            return data;
        }

        /// <summary>From the menu: the campaign window, the level's button in the list (open by progress or a test's own
        /// unlock), play (offline), until the match is playing; the first-time control scheme is closed.</summary>
        public static void PlayLevel(int levelNumber = 1)
        {
            Game.Call("CampaignWindow.Open");
            EngineLoop.Frames(5);
            Game.Call("LevelButton:" + levelNumber + ".SelectLevel");
            Game.Call("SelectedLevelPanel.OnPressPlayButton");
            FramesUntil(() => ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing && BallSpawner.Ball != null);
            if (ControlSchemeWindow.Instance.IsOpened)
            {
                Game.Call("ControlSchemeWindow.OpenPrevWindow");
            }
        }
    }
}
