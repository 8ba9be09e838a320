/*
 * Tests the notification feed by playing levels through the Play helpers and reading the shown
 * texts with Play.Notes and Game.Show. The second argument of Sandbox.Run gives the saved progress
 * the game starts with, here level 1 passed. Each test calls Play.Clean at the end.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Achievements, notifications and leaderboards": the notification feed.</summary>
    public class NotificationTests
    {
        [Fact]
        public void The_feed_shows_stars_and_coins_shots_added_and_split_times_better_or_worse() => Sandbox.Run(() =>
        {
            Game.Start();
            // Two shots and a checkpoint produce a +1 note within 40 frames.
            Play.Level(2, () =>
            {
                Play.Shoot();
                Play.Shoot();
                Play.Touch("CheckpointHole");
                EngineLoop.Frames(40);
                Assert.Contains("+1", Play.Notes());
            });
            EngineLoop.Frames(20);
            // Only the two-character notes are compared, which leaves out longer texts such as
            // times.
            Assert.Equal(new[] { "60", "30", "30" }, Play.Notes().Where(t => t.Length == 2));
            Play.ToMenu();

            Play.Level(2, () =>
            {
                Play.Touch("CheckpointHole");
                EngineLoop.Frames(40);
                // One pop-up in the whole UI, its parameters filled.
                Assert.Matches(@": \+0:[1-9]\d?$", Assert.Single(Game.Show(), line => line.Contains("Notification") && line.Contains("0:")));
            });
            Play.ToMenu();
            Play.Level(2, () =>
            {
                Play.Shoot();
                Play.Touch("CheckpointHole");
                EngineLoop.Frames(40);
                // The extra shot gives a worse split, shown as a nonzero "-0:" time.
                Assert.Contains(Play.Notes(), t => t.StartsWith("-0:") && t != "-0:0");
            });
            Play.Clean();
        }, Steps.PassedLevels(1));

        [Fact]
        public void The_feed_shows_bets_made_and_won_and_places() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel(1);
            Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArenaBet, 500);
            // The arena bet of 500 shows its notes in this order: the bet, its amount, the place
            // and the win.
            Assert.Equal(new[] { "Bet", "500", "1st place", "+500" }, Play.Notes());
            EngineLoop.Frames(180);
            // The restart runs in campaign mode, which still shows a place notice at the finish.
            ManagerBase<MatchSetupManager>.Instance.Mode = MatchSetupManager.GameMode.FriendsCampaign;
            ManagerBase<MatchManager>.Instance.RestartMatch();
            EngineLoop.Frames(5);
            Play.Touch("FinishHole");
            EngineLoop.Frames(90);
            Assert.Contains("1st place", Play.Notes());
            Play.Clean();
        });

        [Fact]
        public void Hits_taken_away_at_the_end_of_play_do_not_stop_the_fading_of_the_others() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel(2);
            Play.Shoot();
            Play.Shoot();
            ManagerBase<MatchSetupManager>.Instance.Mode = MatchSetupManager.GameMode.FriendsCampaign;
            Play.Touch("CheckpointHole");
            EngineLoop.Frames(60);
            // This player's end of play in a friends match, while the others still play (issue "Multiplayer rooms").
            ManagerBase<PlayerStatsManager>.Instance.playersStats.Add(new PlayerStatsManager.PlayerStats(PhotonNetwork.player));
            Play.Private(ManagerBase<PlayerStatsManager>.Instance, "CompleteFinishSync", true);
            EngineLoop.Frames(240);
            // The +1 from the hits is gone after 240 frames, so the other notes faded as well.
            Assert.DoesNotContain("+1", Play.Notes());
            Play.Clean();
        }, Steps.PassedLevels(1));
    }
}
