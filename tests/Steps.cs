using System;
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

        /// <summary>From the menu: the campaign window, the level chosen in the list, play (offline), until the match is
        /// playing; the first-time control scheme is closed.</summary>
        public static void PlayLevel(int levelNumber = 1)
        {
            Game.Call("CampaignWindow.Open");
            EngineLoop.Frames(5);
            Game.Call("CampaignWindow.OnSelectLevel", "Level" + levelNumber);
            Game.Call("SelectedLevelPanel.OnPressPlayButton");
            FramesUntil(() => ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing && BallSpawner.Ball != null);
            if (ControlSchemeWindow.Instance.IsOpened)
            {
                Game.Call("ControlSchemeWindow.OpenPrevWindow");
            }
        }
    }
}
