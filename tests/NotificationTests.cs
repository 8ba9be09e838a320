using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Achievements, notifications and leaderboards": the notification feeds.</summary>
    public class NotificationTests
    {
        static string[] OldFeed() => Play.Texts(Object.FindObjectOfType<NotifiactionPanelsController>());

        [Fact]
        public void The_feeds_show_stars_and_coins_shots_added_and_split_times_better_or_worse() => Sandbox.Run(() =>
        {
            Game.Start();
            Play.Level(2, () =>
            {
                Play.Shoot();
                Play.Shoot();
                Play.Touch("CheckpointHole");
                EngineLoop.Frames(40);
                Assert.Contains("+1", Play.Notes());
                Assert.Contains("1", OldFeed());
            });
            EngineLoop.Frames(20);
            Assert.Equal(new[] { "60", "30", "30" }, Play.Notes().Where(t => t.Length == 2));
            Assert.Equal(new[] { "60", "30", "30" }, OldFeed().Where(t => t.Length == 2).Take(3));
            EngineLoop.Frames(180);
            // The old feed's pop-ups go once their animation has played.
            Assert.Empty(OldFeed());
            Play.ToMenu();

            Play.Level(2, () =>
            {
                Play.Touch("CheckpointHole");
                EngineLoop.Frames(40);
                Assert.Contains(Play.Notes(), t => t.StartsWith("+0:") && t != "+0:0");
                // The old feed's best hole time, filled by the global parameters holeTimeM and holeTimeS (the level's best time).
                I2.Loc.Localize hole = Object.FindObjectOfType<NotifiactionPanelsController>().GetComponentsInChildren<I2.Loc.Localize>()
                    .Single(l => l.Term == "notifications/holeTimeShort");
                TimeUtils.SecondsToHMS((long)ManagerBase<GameProgressManager>.Instance.CurLevelPassState.bestLevelPassTime, out _, out int m, out int sec);
                Assert.EndsWith(m + ":" + sec, hole.GetComponent<UnityEngine.UI.Text>().text);
            });
            Play.ToMenu();
            Play.Level(2, () =>
            {
                Play.Shoot();
                Play.Touch("CheckpointHole");
                EngineLoop.Frames(40);
                Assert.Contains(Play.Notes(), t => t.StartsWith("-0:") && t != "-0:0");
                Assert.DoesNotContain("notifications/holeTimeShort", Object.FindObjectOfType<NotifiactionPanelsController>()
                    .GetComponentsInChildren<I2.Loc.Localize>().Select(l => l.Term));
            });
            Play.Clean();
        }, Steps.PassedLevels(1));

        [Fact]
        public void The_feeds_show_bets_made_and_won_and_places() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel(1);
            Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArenaBet, 500);
            Assert.Equal(new[] { "Bet", "500", "1st place", "+500" }, Play.Notes());
            Assert.Equal(new[] { "Bet", "500", "1st place", "+500" }, OldFeed());

            EngineLoop.Frames(180);
            Assert.Empty(OldFeed());
            ManagerBase<MatchSetupManager>.Instance.Mode = MatchSetupManager.GameMode.FriendsCampaign;
            Game.Call("MatchManager.RestartMatch");
            EngineLoop.Frames(5);
            Play.Touch("FinishHole");
            EngineLoop.Frames(90);
            Assert.Contains("1st place", Play.Notes());
            Assert.Contains("1st place", OldFeed());
            Play.Clean();
        });

        [Fact]
        public void The_old_feed_drops_in_match_notifications_while_the_game_window_is_closed() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel(2);
            Play.Shoot();
            Play.Shoot();
            Game.Execute("key Escape");
            EngineLoop.Frame();
            Assert.True(PauseMenuWindow.Instance.IsOpened);
            Play.Touch("CheckpointHole");
            EngineLoop.Frames(40);
            Assert.Contains("+1", Play.Notes());
            Assert.DoesNotContain("1", OldFeed());
        }, Steps.PassedLevels(1));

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
            Assert.DoesNotContain("+1", Play.Notes());
            Play.Clean();
        }, Steps.PassedLevels(1));
    }
}
