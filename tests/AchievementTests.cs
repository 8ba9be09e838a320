/*
 * Tests of achievements, coin rewards, notifications, the achievement count panel and leaderboard
 * reports, each run against the whole game inside Sandbox.Run. The static Play class holds the
 * steps the tests share: it drives a level from the menu to the finish hole, shoots, sends the
 * ball out of bounds and replays arena matches. It also reads what the game shows, namely
 * notification texts, the count panel, coins and what SteamUserStats reports. When one data folder
 * is passed to two Sandbox.Run calls, the saved state of the first session carries into the
 * second, which is how persistence is checked. Most tests end with Play.Clean, which fails on any
 * logged error except those containing "at NewChat.".
 */
using I2.Loc;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The steps of issue "Achievements, notifications and leaderboards".</summary>
    public static class Play
    {
        /// <summary>
        /// The ball is never moved to the object: only an Enter contact between the ball's collider
        /// and the named object's collider is reported.
        /// </summary>
        public static void Touch(string name) =>
            Physics.ReportContact(BallSpawner.Ball.GetComponent<Collider>(), GameObject.Find(name).GetComponent<Collider>(), ContactPhase.Enter);

        /// <summary>A shot at low power, until the ball stops.</summary>
        public static void Shoot()
        {
            // Game.Call takes its arguments as strings, so the power is passed as text.
            Game.Call("ShootButton.SetPower", "0.3");
            Game.Call("ShootButton.Shoot");
            // Two frames pass first so that the wait below does not end at once on the Stopped
            // state the ball had before the shot.
            EngineLoop.Frames(2);
            Steps.FramesUntil(() => BallSpawner.Ball.GetComponent<BallMovement>().CurMovementState == BallMovement.MovementState.Stopped);
        }

        /// <summary>The ball falls out of bounds and is put back.</summary>
        public static void Out()
        {
            Touch("OutOfBounds");
            // Nothing marks the moment the ball is put back, so a fixed 70 frames is waited.
            EngineLoop.Frames(70);
        }

        /// <summary>Plays the level from the menu, does what the player does, then the ball reaches the finish hole.</summary>
        public static void Level(int number, Action play = null)
        {
            Steps.PlayLevel(number);
            play?.Invoke();
            Touch("FinishHole");
            // After NextMatchAttempt, 40 more frames pass before the caller reads coins, Steam
            // state or notes.
            Steps.FramesUntil(() => ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt);
            EngineLoop.Frames(40);
        }

        public static void ToMenu()
        {
            Game.Call("MainMenuButton.OnPressMainMenu");
            Steps.FramesUntil(() => ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.InMenu);
        }

        /// <summary>The end of an arena match of a friends room (issue "Multiplayer rooms"), the local player alone and
        /// first: the mode and level the room sets, the bet staken as the match starts, then the match played again,
        /// whose game end the players' stats sync completes.</summary>
        public static void ArenaMatch(MatchSetupManager.GameMode mode, int bet = 0)
        {
            ManagerBase<MatchSetupManager>.Instance.Mode = mode;
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.room, "LEVEL_DROPDOWN_OPTION", "Level1");
            ManagerBase<MoneyManager>.Instance.MakeBet(bet);
            // The money manager's private handler for the match state change is invoked directly,
            // from PrePlayWaiting to Playing; the bet made just above is taken at this point.
            Private(ManagerBase<MoneyManager>.Instance, "OnMatchManagerChangeState", MatchManager.State.PrePlayWaiting, MatchManager.State.Playing);
            ManagerBase<MatchManager>.Instance.RestartMatch();
            EngineLoop.Frames(40);
        }

        /// <summary>
        /// Looks up a non-public instance method by name on the target's runtime type. GetMethod
        /// gives null for a missing or static method, so Invoke then throws NullReferenceException;
        /// it throws AmbiguousMatchException if the name is overloaded. An exception from the
        /// method itself arrives wrapped in TargetInvocationException.
        /// </summary>
        public static object Private(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

        /// <summary>The texts of the notification feed.</summary>
        public static string[] Notes() => Texts(UnityEngine.Object.FindObjectOfType<NotificationsPanelController>());

        public static string[] Texts(Component root) => root.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

        /// <summary>
        /// The first Text under the count panel reads "earned/total", for example "2/27".
        /// </summary>
        public static string Count() => UnityEngine.Object.FindObjectOfType<AchievmentsCountPanel>().GetComponentInChildren<Text>().text;

        public static int Coins => ManagerBase<MoneyManager>.Instance.CurCoins;

        /// <summary>
        /// True only when the call succeeds and reports the achievement as achieved; an unknown id
        /// gives false rather than failing the test.
        /// </summary>
        public static bool Steam(string id) => SteamUserStats.GetAchievement(id, out bool achieved) && achieved;

        /// <summary>A save a previous session left: the managers' saved fields, as JSON.</summary>
        public static void Saved(string dataPath, string json) => File.WriteAllText(Path.Combine(dataPath, "save.json"), json);

        /// <summary>A new data folder whose cloud holds the save of another device, with 1,005,000 coins and one achievement.</summary>
        public static string CloudSavedElsewhere()
        {
            // The first session runs in a folder of its own. The 1,000,000 coins added to a new
            // game's 5,000 make the 1,005,000 that Counted_achievements also expects, and
            // "dollars" is the achievement they earn.
            string other = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                ManagerBase<MoneyManager>.Instance.ChangeCoins(1000000);
                ManagerBase<SaveManager>.Instance.SaveToCloud();
            }, other);
            string data = Sandbox.NewDataPath();
            Directory.CreateDirectory(Path.Combine(data, "cloud"));
            // Only the cloud file is copied and the new folder has no local save, so coins or
            // achievements found there can only have come from the cloud.
            File.Copy(Path.Combine(other, "cloud", "save.json"), Path.Combine(data, "cloud", "save.json"));
            return data;
        }

        /// <summary>No error was logged, but the chat's: ArenaMatch plays a friends mode in the offline room, where the chat is
        /// hidden and cannot show the match's notices.</summary>
        public static void Clean()
        {
            string[] errors = EngineLoop.Errors.Where(e => !e.Contains("at NewChat.")).ToArray();
            // The remaining errors, joined, form the failure message, so a failing test lists
            // every one of them.
            Assert.True(errors.Length == 0, string.Join("\n", errors));
        }
    }

    /// <summary>Issue "Achievements, notifications and leaderboards": the achievements.</summary>
    public class AchievementTests
    {
        [Fact]
        public void A_level_achievement_is_paid_once_saved_told_to_steam_shown_and_counted()
        {
            string data = Steps.PassedLevels(1);
            Sandbox.Run(() =>
            {
                Game.Start();
                Play.Level(2);
                // No shot and no checkpoint: the sniper of level 2 (4 strokes or fewer) and the genius; 120 for the level.
                Assert.Equal(120 + 200 + 500, Play.Coins);
                Assert.True(Play.Steam("sniperLvl2") && Play.Steam("genious"));
                Assert.Contains("Sniper: pass level 2 in 4 strokes or fewer", Play.Notes());
                Assert.Contains("+200", Play.Notes());
                Play.ToMenu();
                // The two achievements are sniperLvl2 and genious, out of 27.
                Assert.Equal("2/27", Play.Count());

                Play.Level(2);
                // The replay pays 60 rather than 120 and no achievement reward: 820 + 60 = 880,
                // the balance the second session must reload.
                Assert.Equal(820 + 60, Play.Coins);
                // An achievement already earned is neither paid nor announced a second time.
                Assert.DoesNotContain("+200", Play.Notes());
                Play.Clean();
            }, data);
            // A new session on the same folder must find the count, the coins and the Steam state
            // as the first one left them.
            Sandbox.Run(() =>
            {
                Game.Start();
                Assert.Equal("2/27", Play.Count());
                Assert.Equal(880, Play.Coins);
                Assert.True(Play.Steam("sniperLvl2"));
            }, data);
        }

        [Fact]
        public void Level_achievements_follow_their_conditions() => Sandbox.Run(() =>
        {
            Game.Start();
            // Touching a checkpoint still earns original but loses genious, which the first test
            // earned with no checkpoint.
            Play.Level(1, () => Play.Touch("CheckpointHole2"));
            Assert.True(Play.Steam("original"));
            Assert.False(Play.Steam("genious"));
            Play.ToMenu();
            // Falling out of bounds once is enough to withhold immortalLvl5; the clean replay that
            // follows earns it.
            Play.Level(5, Play.Out);
            Assert.False(Play.Steam("immortalLvl5"));
            Play.ToMenu();
            Play.Level(5);
            Assert.True(Play.Steam("immortalLvl5") && Play.Steam("genious"));
            Play.ToMenu();
            Play.Level(3, Play.Shoot);
            Assert.True(Play.Steam("racerLvl3"));
            Play.ToMenu();
            // The laser blow on level 20 withholds dodge; level 20 is then passed cleanly before
            // level 26.
            Play.Level(20, () => BallSpawner.Ball.GetComponent<BallLaserBeh>().LaserBlow());
            Assert.False(Play.Steam("dodge"));
            Play.ToMenu();
            Play.Level(20);
            Play.ToMenu();
            Play.Level(26);
            // Both are checked only after level 26, which the data folder of 25 passed levels
            // makes the last one to pass.
            Assert.True(Play.Steam("dodge") && Play.Steam("ofigenious"));
            Play.Clean();
        }, Steps.PassedLevels(25));

        [Fact]
        public void An_achievement_earned_in_online_play_is_told_in_the_chat() => Sandbox.Run(() =>
        {
            Game.Start();
            // Online play of a campaign level, as SelectedLevelPanel starts it in the online campaign.
            ManagerBase<MatchSetupManager>.Instance.JoinOnlineCampaignRoom("Level1", false, null, ok => ManagerBase<MatchManager>.Instance.StartMatch("Level1"));
            // The control scheme window opens before play and is closed with its own back action
            // before the coins are changed.
            Steps.FramesUntil(() => ControlSchemeWindow.Instance.IsOpened);
            Game.Call("ControlSchemeWindow.OpenPrevWindow");

            ManagerBase<MoneyManager>.Instance.ChangeCoins(1000000);
            EngineLoop.Frames(3);

            string term = Database.GetAchievmentData("dollars").term;
            // The achievement's name is compared in the first localization source's translation of
            // its term, so the expected line follows whatever that source holds.
            Assert.Contains(Friends.Chat(true).Select(Friends.Plain), m => m.EndsWith("got the achievement " + LocalizationManager.Sources[0].GetTranslation(term)));
            // Errors is checked in full here rather than through Play.Clean, because in online
            // play the chat is in use and its errors count too.
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Counted_achievements_are_earned_when_their_counts_are_reached()
        {
            string data = Sandbox.NewDataPath();
            // The saved counter starts at 49, so the single Out below is enough for ouch.
            Play.Saved(data, "{\"AchievmentManager\":{\"valueToOuchAchiev\":49}}");
            Sandbox.Run(() =>
            {
                Game.Start();
                ManagerBase<MoneyManager>.Instance.ChangeCoins(1000000);
                Assert.True(Play.Steam("dollars"));
                // 5,000 of a new game plus the 1,000,000 added.
                Assert.Equal(1005000, Play.Coins);
                Steps.PlayLevel(1);
                Play.Out();
                Assert.True(Play.Steam("ouch"));

                Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArenaBet, 5000);
                Assert.False(Play.Steam("emperor") || Play.Steam("battleroyale"));
                // The first bet match lacked only this player property; the same match repeated
                // now earns emperor and battleroyale.
                NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_RESHOT_SKIN", true);
                Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArenaBet, 5000);
                Assert.True(Play.Steam("emperor") && Play.Steam("battleroyale"));
                // Six more matches (i from 2 to 7) after the two bet matches make eight in a row
                // before winstreak is checked.
                for (int i = 2; i < 8; i++)
                {
                    Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArena);
                }
                Assert.True(Play.Steam("winstreak"));
                Assert.False(Play.Steam("recruit") || Play.Steam("warrior"));
                Play.ArenaMatch(MatchSetupManager.GameMode.FriendsCampaign);
                Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArena);
                Assert.False(Play.Steam("recruit"));
                // Counting the two bet matches and the six of the loop, this is the tenth
                // arena-mode match, with the FriendsCampaign one left out. Recruit and warrior are
                // expected only now.
                Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArena);
                Assert.True(Play.Steam("recruit") && Play.Steam("warrior"));
                Play.Clean();
            }, data);
        }

        [Fact]
        public void Workshop_achievements_are_shown_in_the_menu() => Sandbox.Run(() =>
        {
            Game.Start();
            var drones = ManagerBase<WorkshopManager>.Instance.drones;
            // What a purchase in the workshop does (issue "Skins, the workshop and premium"): the variant owned, the
            // achievements tried.
            void Buy(WorkshopManager.WorkshopProduct.SubProduct product)
            {
                product.SetPurchaseState(true);
                // SetPurchaseState only marks the variant owned; the three achievements are
                // checked by this call, as a purchase would do.
                ManagerBase<AchievmentManager>.Instance.TryGetAchievments("collector", "favourite", "partyking");
                // The 40 frames let the notification appear before the notes are read.
                EngineLoop.Frames(40);
            }

            Buy(drones.Find(d => d.name == "re-shot").subProducts[0]);
            Assert.True(Play.Steam("partyking"));
            // Exactly one note has this text.
            Assert.Single(Play.Notes(), t => t == "Party king: own a re-shot drone");
            Assert.False(Play.Steam("favourite"));
            Buy(drones.Find(d => d.name == "calibrator").subProducts[0]);
            Buy(drones.Find(d => d.name == "calibrator").subProducts[1]);
            Assert.False(Play.Steam("favourite"));
            // Takes the first variant of four drones that have no variant owned yet; ToList fixes
            // the four before the first purchase. Collector must stay unearned until the fourth.
            foreach (var product in drones.Where(d => d.subProducts.All(p => !p.GetPurchaseState())).Take(4).Select(d => d.subProducts[0]).ToList())
            {
                Assert.False(Play.Steam("collector"));
                Buy(product);
            }
            Assert.True(Play.Steam("collector"));
            Buy(drones.Find(d => d.name == "classic").subProducts[1]);
            Assert.True(Play.Steam("favourite"));
            // Partyking, collector and favourite.
            Assert.Equal("3/27", Play.Count());
            Play.Clean();
        });

        [Fact]
        public void Every_level_passed_gives_compleat_and_the_leaderboards_the_best_totals()
        {
            string data = Steps.PassedLevels(25);
            Sandbox.Run(() =>
            {
                Game.Start();
                Play.Level(26, Play.Shoot);
                Assert.True(Play.Steam("compleat"));
                // One report: 25 passed levels at 4 strokes each plus the single shot of level 26,
                // 25 * 4 + 1 = 101.
                Assert.Equal(new long[] { 25 * 4 + 1 }, Social.ReportedScores["LEADERBOARD_ID_FEWEST_STROKES"]);
                long time = Social.ReportedScores["LEADERBOARD_ID_FASTEST_COMPLETION"].Single();
                // 30,000 for each of the 25 passed levels (750,000) plus 1,000 to 10,000 for level
                // 26 itself, so the total lies between 751,000 and 760,000.
                Assert.InRange(time, 25 * 30000 + 1000, 25 * 30000 + 10000);
                // The board may hold several reports; the last must equal the current balance.
                Assert.Equal(Play.Coins, Social.ReportedScores["LEADERBOARD_ID_MAX_COINS"].Last());
                Play.Clean();
            }, data);
        }

        [Fact]
        public void Won_matches_and_the_highest_coin_balance_are_reported_when_signed_in() => Sandbox.Run(() =>
        {
            Social.SignInFails = true;
            Game.Start();
            Steps.PlayLevel(1);
            Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArena);
            ManagerBase<MoneyManager>.Instance.ChangeCoins(100);
            // While sign-in fails, neither the won match nor the coin change is reported.
            Assert.Empty(Social.ReportedScores);

            Social.SignInFails = false;
            ManagerBase<SocialPlatformManager>.Instance.Authenticate(null);
            Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArena);
            Play.ArenaMatch(MatchSetupManager.GameMode.FriendsArenaBet);
            Assert.Equal(new long[] { 2 }, Social.ReportedScores["LEADERBOARD_ID_WON_MATCHES"]);
            ManagerBase<MoneyManager>.Instance.ChangeCoins(-50);
            ManagerBase<MoneyManager>.Instance.ChangeCoins(30);
            Assert.False(Social.ReportedScores.ContainsKey("LEADERBOARD_ID_MAX_COINS"));
            // From the +100 made while signed out, the -50 and +30 leave the balance 20 below it
            // and report nothing. This +50 takes it 30 above, and that new highest balance, 130,
            // is the only report.
            ManagerBase<MoneyManager>.Instance.ChangeCoins(50);
            Assert.Equal(new long[] { 130 }, Social.ReportedScores["LEADERBOARD_ID_MAX_COINS"]);
        });

        [Fact]
        public void The_achievements_and_leaderboard_buttons_sign_in_sync_the_cloud_save_and_open_their_screens()
        {
            string data = Play.CloudSavedElsewhere();
            Sandbox.Run(() =>
            {
                Social.SignInFails = true;
                Game.Start();
                Game.Call("AchievementsButton.OpenAchievementsUI");
                // With sign-in failing, the achievements screen is not opened and the count still
                // shows none.
                Assert.Equal(0, Social.AchievementsUIShown);
                Assert.Equal("0/27", Play.Count());

                Social.SignInFails = false;
                Game.Call("LeaderboardButton.OpenLeaderboardUI");
                // The leaderboard button signs in and opens its screen.
                Assert.Equal(1, Social.LeaderboardUIShown);
                // The cloud save of the other device is loaded, its achievement counted.
                Assert.Equal(1005000, Play.Coins);
                Assert.Equal("1/27", Play.Count());
                Game.Call("AchievementsButton.OpenAchievementsUI");
                Assert.Equal(1, Social.AchievementsUIShown);
                Play.Clean();
            }, data);
        }

        [Fact]
        public void A_cloud_save_loaded_fills_the_achievements_and_tells_the_count_panel()
        {
            string data = Play.CloudSavedElsewhere();
            Sandbox.Run(() =>
            {
                Game.Start();
                int filled = 0;
                AchievmentManager.fillAchievementsFromSocialEvent += () => filled++;
                Game.Call("CloudSyncButton.CloudSync");
                // Syncing the cloud save raises the fill event exactly once.
                Assert.Equal(1, filled);
                Assert.Equal("1/27", Play.Count());
            }, data);
        }
    }
}
