/*
 * Drives the game in Host's sandbox to check the ad features. The rewarded-ad panel pays coins,
 * then hides until its interval has passed, and its shown time survives a restart through
 * PlayerPrefs. The charging banner blocks play once the charge is used up, until an ad is
 * finished, the skip price is paid or the block time runs out. Each test starts a fresh sandbox
 * run, calls UI handlers by "Class.Method" name through Game.Call, and steps frames with
 * EngineLoop so per-frame updates can react. The helpers Discharge, PressPlay and OpenRoomsList
 * set up the banner tests, and they need Game.Start first because they use the managers'
 * instances.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Ads: rewarded ads and the charging banner".</summary>
    public class AdsTests
    {
        /// <summary>
        /// FindObjectsOfType only returns active objects, so the search goes from their roots down
        /// with includeInactive true. That way the panel is found even while it is hidden, which
        /// the tests need to check. First throws if no RewardedAdPanel exists at all.
        /// </summary>
        static GameObject RewardedPanel => Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct()
            .SelectMany(r => r.GetComponentsInChildren<RewardedAdPanel>(true)).First().gameObject;

        /// <summary>
        /// A run starts from zero coins (the skip test asserts 0 before paying), so every asserted
        /// balance is exactly what the ads paid or cost.
        /// </summary>
        static int Coins => MoneyManager.Instance.CurCoins;

        /// <summary>The charge used up, as after BannerFrequencyMin minutes of play.</summary>
        static void Discharge() => AdsManager.Instance.BannerCooldownSec = AdsManager.Instance.BannerFrequencyMin * 60;

        /// <summary>From the menu: the level list, level 1 chosen, play pressed.</summary>
        static void PressPlay()
        {
            // The campaign window gets five frames after opening before Level1 is selected, and
            // play is then pressed on the selected-level panel.
            Game.Call("CampaignWindow.Open");
            EngineLoop.Frames(5);
            Game.Call("CampaignWindow.OnSelectLevel", "Level1");
            Game.Call("SelectedLevelPanel.OnPressPlayButton");
        }

        /// <summary>From the menu: playing with friends, until the rooms list is open in the lobby.</summary>
        static void OpenRoomsList()
        {
            Game.Call("MenuWindow.PressPlayingWithFriends");
            // Both conditions must hold: the window alone being open does not mean Photon has
            // reached the lobby, and room creation is tested only from there.
            Steps.FramesUntil(() => RoomsListWindow.Instance.IsOpened && PhotonNetwork.insideLobby);
        }

        [Fact]
        public void Watching_the_rewarded_ad_pays_and_the_next_waits_its_interval() => Sandbox.Run(() =>
        {
            Game.Start();
            // Right after start the panel is visible, and its label shows the reward of 1000 coins
            // that the watch below must pay.
            Assert.True(RewardedPanel.activeSelf);
            Assert.Equal("+1000", RewardedPanel.GetComponentInChildren<Text>(true).text);

            Game.Call("RewardedAdPanel.ShowRewardedAd");
            // Three frames give the ad's result time to pay the coins and hide the panel.
            EngineLoop.Frames(3);

            Assert.Equal(1000, Coins);
            Assert.False(RewardedPanel.activeSelf);
            bool? answer = null;
            // A second request inside the interval answers false through the callback.
            // ShownPlacements still holding a single entry proves no second ad was shown.
            RewardedAdController.Instance.ShowRewardedAd(r => answer = r);
            Assert.False(answer);
            Assert.Single(Advertisement.ShownPlacements);

            // Moves the recorded show time back by the whole interval in seconds; with a
            // RewardedAdFrequencyMin of 5, for example, that is 300 s. The interval then counts as
            // over, and two frames later the panel is back.
            AdsManager.Instance.RewardedAdShowedTime -= AdsManager.Instance.RewardedAdFrequencyMin * 60;
            EngineLoop.Frames(2);
            Assert.True(RewardedPanel.activeSelf);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_skipped_or_failed_rewarded_ad_pays_nothing_and_no_fill_hides_the_panel() => Sandbox.Run(() =>
        {
            Game.Start();
            // Both non-finished results are tried in turn on the same run, and neither changes the
            // balance from 0 or hides the panel.
            foreach (ShowResult result in new[] { ShowResult.Skipped, ShowResult.Failed })
            {
                Advertisement.NextResult = result;
                Game.Call("RewardedAdPanel.ShowRewardedAd");
                EngineLoop.Frames(3);
                Assert.Equal(0, Coins);
                Assert.True(RewardedPanel.activeSelf);
            }

            // With no ad available the panel hides within two frames, unlike after a skip or a
            // failure.
            Advertisement.AdsAvailable = false;
            EngineLoop.Frames(2);
            Assert.False(RewardedPanel.activeSelf);
        });

        [Fact]
        public void The_rewarded_ad_interval_survives_a_restart_whose_prefs_are_newer_than_the_save()
        {
            // Both runs share this data path, so the second sees the first run's PlayerPrefs and
            // save folder.
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                Game.Call("RewardedAdPanel.ShowRewardedAd");
                EngineLoop.Frames(3);
                Assert.Equal(1000, Coins);
            }, data);
            // The save file is lost; the PlayerPrefs written with the ad are newer than any save.
            File.Delete(Path.Combine(data, "save.json"));

            Sandbox.Run(() =>
            {
                Game.Start();
                EngineLoop.Frames(2);
                // The panel stays hidden after the restart, so the show time came from PlayerPrefs
                // even though no save file exists.
                Assert.False(RewardedPanel.activeSelf);
            }, data);
        }

        [Fact]
        public void The_rewarded_ad_showed_time_is_read_back_from_prefs_to_the_second()
        {
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                // A value with a nonzero last digit, so the test only passes if the time comes
                // back to the exact second.
                AdsManager.Instance.RewardedAdShowedTime = 1700000001;
            }, data);
            File.Delete(Path.Combine(data, "save.json"));

            Sandbox.Run(() =>
            {
                Game.Start();
                // The restart must return exactly the stored value, not a rounded one.
                Assert.Equal(1700000001, AdsManager.Instance.RewardedAdShowedTime);
            }, data);
        }

        [Fact]
        public void Show_ad_button_shows_an_ad() => Sandbox.Run(() =>
        {
            Game.Start();

            Game.Call("ShowAdButton.ShowAd");

            // Exactly one placement, "video", is shown, and it is shown with no frame stepped
            // after the call.
            Assert.Equal(new[] { "video" }, Advertisement.ShownPlacements);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Playing_during_a_block_opens_the_banner_and_watching_its_ad_lifts_it() => Sandbox.Run(() =>
        {
            Game.Start();
            // The charge is used up before play is pressed, so pressing play meets the banner
            // instead of the level.
            Discharge();

            PressPlay();
            EngineLoop.Frame();

            Assert.Equal(BannerWindow.Instance, Window.CurWindow);
            // The timer may read 7:00 or 6:59 depending on whether a second has ticked since the
            // banner opened.
            Assert.Contains(Game.Show(), s => s.EndsWith("timerText: 7:00") || s.EndsWith("timerText: 6:59"));
            // InMenu here shows the match has not started behind the banner.
            Assert.Equal(MatchManager.State.InMenu, MatchManager.Instance.MyState);

            Game.Call("BannerWindow.ShowAd");
            EngineLoop.Frames(2);

            // A finished banner ad pays 125 coins, ends the banner, and lets the held-back match
            // start.
            Assert.Equal(125, Coins);
            Assert.False(AdsManager.Instance.BannerStarted);
            Assert.NotEqual(MatchManager.State.InMenu, MatchManager.Instance.MyState);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Only_a_finished_ad_or_the_skip_price_lifts_the_block_and_each_skip_costs_more() => Sandbox.Run(() =>
        {
            Game.Start();
            Discharge();
            PressPlay();
            EngineLoop.Frame();
            Advertisement.NextResult = ShowResult.Skipped;
            Game.Call("BannerWindow.ShowAd");
            // A skipped ad and a coin skip with no coins both leave the banner in front.
            Game.Call("BannerWindow.SkipAdByCoins");
            EngineLoop.Frames(2);
            Assert.Equal(BannerWindow.Instance, Window.CurWindow);

            // 3500 coins is exactly the first skip price, enough to make the skip button
            // interactable.
            MoneyManager.Instance.ChangeCoins(3500);
            Assert.Equal(3500, AdsManager.Instance.SkipAdPrice);
            Assert.True(BannerWindow.Instance.transform.Find("skipByCoinsButton").GetComponent<Button>().interactable);
            Game.Call("BannerWindow.SkipAdByCoins");

            Assert.Equal(0, Coins);
            // Paying takes all 3500 coins. The next price is 5250, which is 3500 × 1.5, and the
            // charge cooldown goes back to 0.
            Assert.Equal(5250, AdsManager.Instance.SkipAdPrice);
            Assert.Equal(0f, AdsManager.Instance.BannerCooldownSec);
            Assert.NotEqual(MatchManager.State.InMenu, MatchManager.Instance.MyState);
        });

        [Fact]
        public void Main_menu_from_the_banner_keeps_the_block_and_it_runs_out_after_its_minutes() => Sandbox.Run(() =>
        {
            Game.Start();
            Discharge();
            PressPlay();
            EngineLoop.Frame();

            Game.Call("BannerWindow.PressMainMenu");
            EngineLoop.Frame();
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            // Going back to the menu stops the match from starting but keeps the block, so
            // pressing play again meets the banner.
            Assert.Equal(MatchManager.State.InMenu, MatchManager.Instance.MyState);

            PressPlay();
            EngineLoop.Frame();
            Assert.Equal(BannerWindow.Instance, Window.CurWindow);
            // Shifting the block start back by BannerBlockMin × 60 seconds ends the block. Within
            // two frames the banner is closed and the match goes on.
            AdsManager.Instance.BannerBlockStart -= AdsManager.Instance.BannerBlockMin * 60;
            EngineLoop.Frames(2);
            Assert.False(AdsManager.Instance.BannerStarted);
            Assert.NotEqual(MatchManager.State.InMenu, MatchManager.Instance.MyState);
        });

        [Fact]
        public void Creating_a_friends_room_during_a_block_waits_for_the_banner() => Sandbox.Run(() =>
        {
            Game.Start();
            OpenRoomsList();
            Discharge();

            Game.Call("RoomsListWindow.CreateRoom");
            EngineLoop.Frames(2);
            Assert.Equal(BannerWindow.Instance, Window.CurWindow);
            // Room creation is held back: the banner opens and no room is joined yet.
            Assert.False(PhotonNetwork.inRoom);

            Game.Call("BannerWindow.ShowAd");
            // After the ad the held-back room creation goes on, with up to 60 frames for the join
            // to complete.
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened, 60);
            Assert.True(PhotonNetwork.inRoom);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void In_a_friends_room_the_banner_leaves_the_room_once_after_30_s() => Sandbox.Run(() =>
        {
            Game.Start();
            OpenRoomsList();
            Game.Call("RoomsListWindow.CreateRoom");
            Steps.FramesUntil(() => RoomWindow.Instance.IsOpened);
            int leaves = 0;
            // Counts entries into LoadingMenu, the state change through which leaving the room is
            // counted here.
            MatchManager.ChangeStateEvent += (_, state) => leaves += state == MatchManager.State.LoadingMenu ? 1 : 0;

            Discharge();
            EngineLoop.Frames(2);
            Assert.Equal(BannerWindow.Instance, Window.CurWindow);
            // Opening the banner inside a room sets the player's CHARGE_START_TIME custom
            // property.
            Assert.True(PhotonNetwork.player.CustomProperties.ContainsKey("CHARGE_START_TIME"));

            // After 30 × 60 + 120 = 1920 frames the player has left the room exactly once, and the
            // banner is still in front.
            EngineLoop.Frames(30 * 60 + 120);
            Assert.False(PhotonNetwork.inRoom);
            Assert.Equal(1, leaves);
            Assert.Equal(BannerWindow.Instance, Window.CurWindow);
            Assert.Empty(EngineLoop.Errors);
        });
    }
}
