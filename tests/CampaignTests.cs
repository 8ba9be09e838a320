/*
 * Drives the campaign side of the game end to end inside a sandbox. Each test starts the game,
 * works its menus and ball through Game.Call, simulated input and EngineLoop frames, then checks
 * windows, the scene, the ball's position, shown texts and saved progress. Shared helpers read a
 * Text's value from the Game.Show lines, fake the ball entering a hole's trigger, and shoot and
 * then wait for the ball to rest. Holes are addressed by their index in GolfHole.Instances, and
 * the finish index is looked up rather than assumed. The Slip tests each pin down one narrow
 * behaviour: timing, frozen state, split times, player counts and background rotation.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using Xunit;
using Is = BallMovement.MovementState;

namespace Tests
{
    /// <summary>Issue "Campaign": the campaign window, playing a level through its holes to the finish, and the match's
    /// menus.</summary>
    public class CampaignTests
    {
        /// <summary>
        /// Evaluated on every access, so it follows whatever ball BallSpawner holds now, including
        /// a ball spawned after a restart or a scene load.
        /// </summary>
        static BallMovement Ball => BallSpawner.Ball.GetComponent<BallMovement>();

        /// <summary>
        /// The level restarter singleton; tests read its curHits and HitsLeft to check the hit
        /// budget after resets.
        /// </summary>
        static LevelRestarter Hits => LevelRestarter.Instance;

        /// <summary>The text shown by the active Text whose path ends so.</summary>
        static string Shown(string pathEnd) => Game.Show().First(line => line.Contains(pathEnd + ": ")).Split(": ", 2)[1];

        /// <summary>The engine reports the ball in the hole's trigger (0 start, 1 checkpoint, 2 finish).</summary>
        static int Finish => GolfHole.Instances.IndexOf(GolfHole.FinishHole);

        /// <summary>
        /// Reports only the Enter phase of a contact between the ball's collider and the hole's
        /// collider, so the game reacts as if the ball rolled into that hole without any shot
        /// getting it there.
        /// </summary>
        static void Reach(int hole) =>
            Physics.ReportContact(BallSpawner.Ball.GetComponent<Collider>(), GolfHole.Instances[hole].GetComponent<Collider>(), ContactPhase.Enter);

        /// <summary>
        /// One full shot at the current power, returning only once the ball has come to rest again.
        /// </summary>
        static void ShootUntilStopped()
        {
            Game.Call("ShootButton.Shoot");
            EngineLoop.Frame();
            // The single frame before this wait gives the shot time to take effect, so the wait is
            // not satisfied at once by the resting state the ball had before the shot.
            Steps.FramesUntil(() => Ball.CurMovementState == Is.Stopped);
        }

        /// <summary>
        /// The spot the ball is placed on at a hole: the hole's ball-position object raised half a
        /// unit. The spawn, checkpoint and reset checks compare the ball's position against it.
        /// </summary>
        static Vector3 BallSpot(int hole) => GolfHole.Instances[hole].BallPosGO.transform.position + Vector3.up * 0.5f;

        [Fact]
        public void Campaign_window_shows_stars_and_locks_fills_the_selected_level_and_switches_campaigns() => Sandbox.Run(() =>
        {
            Game.Start();
            // Seeds progress as if Level1 were passed in 7 hits and 65 seconds, with the first two
            // of its three stars earned.
            var passed = new GameProgressManager.LevelPassState("Level1", 1) { bestHitsMadeCount = 7, bestLevelPassTime = 65f };
            passed.levelPassedByStars = new System.Collections.Generic.List<int> { 1, 1, 0 };
            GameProgressManager.Instance.levelsPassState.Add(passed);

            Game.Call("CampaignWindow.Open");
            EngineLoop.Frames(5);

            LevelButton[] buttons = Object.FindObjectsOfType<LevelButton>();
            // Only the passed level and the one after it may be played; Level3 stays locked and
            // shows its lock icon.
            Assert.Equal(new[] { "Level1", "Level2" }, buttons.Where(b => b.GetComponent<UnityEngine.UI.Button>().interactable).Select(b => b.SceneName));
            Assert.True(buttons.First(b => b.SceneName == "Level3").transform.Find("lockIcon").gameObject.activeSelf);
            Transform level1 = buttons.First(b => b.SceneName == "Level1").transform;
            // Each star image follows levelPassedByStars in order: 1, 1, 0 gives two filled stars
            // and one empty star.
            Assert.Equal(new[] { "starSprite", "starSprite", "starEmptySprite" },
                new[] { "firstStarImg", "secondStarImg", "thirdStarImg" }.Select(n => level1.Find(n).GetComponent<UnityEngine.UI.Image>().sprite.name));
            // With Level1 passed, the window preselects the next level rather than the first one.
            Assert.Equal("Level2", SelectedLevelPanel.SelectedLevel);
            Assert.Equal("Level 2", Shown("SelectedLevelPanel/levelName"));

            buttons.First(b => b.SceneName == "Level1").SelectLevel();
            Assert.Equal("Level 1", Shown("SelectedLevelPanel/levelName"));
            Assert.Equal("7", Shown("SelectedLevelPanel/hitsDoneText"));
            // The best time of 65 seconds is shown as minutes and seconds, 1 min 5 s, with no zero
            // padding: "1:5".
            Assert.Equal("1:5", Shown("SelectedLevelPanel/timePassed"));
            Assert.Equal(new[] { "25", "12", "25" }, new[] { "one", "two", "three" }.Select(t => Shown(t + "StartRewardPanel.coinsText")));
            Assert.Equal(new[] { "∞", "8", "5" }, new[] { "one", "two", "three" }.Select(t => Shown(t + "StartRewardPanel.hitsText")));

            // Switching to the online campaign sets the mode and joins the Photon lobby named
            // after it. With no rooms in that lobby, the player count for the level reads 0.
            Game.Call("CampaignWindow.SwitchCampaignMode");
            EngineLoop.Frames(5);
            Assert.Equal(MatchSetupManager.GameMode.OnlineCampaign, MatchSetupManager.Instance.Mode);
            Assert.Equal("OnlineCampaign", PhotonNetwork.lobby.Name);
            Assert.Equal("0", Shown("CampaignWindow/levelUsersCountText"));
            // Switching back must return Photon to offline mode inside a room, which is where the
            // offline campaign plays.
            Game.Call("CampaignWindow.SwitchCampaignMode");
            EngineLoop.Frames(5);
            Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
            Assert.Equal(MatchSetupManager.GameMode.OfflineCampaign, MatchSetupManager.Instance.Mode);

            Game.Call("CampaignWindow.BackToMenu");
            Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Play_loads_the_level_spawns_the_ball_at_the_start_hole_and_opens_the_game_window() => Sandbox.Run(() =>
        {
            Game.Start();

            // Level 1 has 6 hits on arrival, and the ball rests on the start hole's spot.
            Steps.PlayLevel(1);

            Assert.Equal("Level1", SceneManager.GetActiveScene().name);
            Assert.Equal(MatchManager.State.Playing, MatchManager.Instance.MyState);
            Assert.Equal(GameWindow.Instance, Window.CurWindow);
            Assert.Equal(BallSpot(0), BallSpawner.Ball.transform.position);
            Assert.Equal(Is.Stopped, Ball.CurMovementState);
            Assert.Equal("6", Shown("HitCounterPanel/hitsLeftText"));
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void The_countdown_waits_out_the_part_of_a_second_before_it_plays() => Sandbox.Run(() =>
        {
            Game.Start();
            AudioSource source = Camera.main.GetComponentInChildren<AudioSource>(true);
            // The game runs for a while first, so the countdown starts from an idle audio source.
            EngineLoop.Frames(60);

            // Of the 2.5 s passed in, the 0.5 s fraction is waited out before the sound starts.
            // After 25 frames it must still be silent, and after 35 frames it must be playing.
            ManagerBase<SoundManager>.Instance.PlayCountdown(2.5f);
            EngineLoop.Frames(25);
            Assert.False(source.isPlaying);
            EngineLoop.Frames(10);
            Assert.True(source.isPlaying);
        });

        [Fact]
        public void Shooting_turns_the_aim_sets_the_power_launches_the_ball_and_counts_the_hit() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            BallAimer aimer = BallSpawner.Ball.GetComponent<BallAimer>();

            // Horizontal mouse movement alone, with no button held, turns the aim.
            UnityEngine.Input.SetAxis("Mouse X", 30f);
            EngineLoop.Frame();
            Assert.NotEqual(0f, aimer.AimRotateAngle);

            // Setting the slider to 0.5 gives a ball power of 13.5 (checked to three decimals),
            // and the power text shows it as 50.
            Game.Set("ShootButton.powerSlider", "0.5");
            EngineLoop.Frame();
            Assert.Equal(13.5f, Ball.Power, 3);
            Assert.Equal("50", Shown("ShootButton/shootPowerText"));
            ((PowerIncButton)Game.Find("PowerIncButton")).OnPointerDown(null);
            // Holding the increase button for 30 frames must raise the power above the slider's
            // 13.5.
            EngineLoop.Frames(30);
            ((PowerIncButton)Game.Find("PowerIncButton")).OnPointerUp(null);
            float afterButton = Ball.Power;
            Assert.True(afterButton > 13.5f);
            // A second way to raise power: vertical mouse movement while the right button is held
            // must lift it above the value the button left.
            UnityEngine.Input.Hold(KeyCode.Mouse1, true);
            UnityEngine.Input.SetAxis("Mouse Y", 1f);
            EngineLoop.Frame();
            UnityEngine.Input.Hold(KeyCode.Mouse1, false);
            EngineLoop.Frame();
            Assert.True(Ball.Power > afterButton);

            // Holding the zoom button for 10 frames must change the camera's scale.
            float zoom = DirCamera.Instance.CurScale;
            Game.Call("ZoomButton.ButtonDownAddZoom");
            EngineLoop.Frames(10);
            Game.Call("ZoomButton.ButtonUpAddZoom");
            Assert.NotEqual(zoom, DirCamera.Instance.CurScale);

            // A two-frame left click fires the shot. Both the launch velocity and the resting
            // point, seen from the start spot, must lie within 0.1 degree of the aim direction.
            UnityEngine.Input.Hold(KeyCode.Mouse0, true);
            EngineLoop.Frames(2);
            UnityEngine.Input.Hold(KeyCode.Mouse0, false);
            Assert.Equal(Is.Moving, Ball.CurMovementState);
            Assert.True(Vector3.Angle(aimer.AimDirection, Ball.myRigidbody.velocity) < 0.1f);
            Steps.FramesUntil(() => Ball.CurMovementState == Is.Stopped);
            Assert.True(Vector3.Angle(aimer.AimDirection, BallSpawner.Ball.transform.position - BallSpot(0)) < 0.1f);
            // One hit made, so 6 - 1 = 5 hits are left.
            Assert.Equal("1", Shown("HitCounterPanel/hitsMadeText"));
            Assert.Equal("5", Shown("HitCounterPanel/hitsLeftText"));
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void A_checkpoint_is_saved_tops_up_the_hits_and_shows_the_timer() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            ShootUntilStopped();
            ShootUntilStopped();
            // Two shots from 6 leave 4.
            Assert.Equal("4", Shown("HitCounterPanel/hitsLeftText"));

            // The ball enters hole 1, the checkpoint. The 90 frames give the game time to save the
            // checkpoint and move the ball onto its spot.
            Reach(1);
            EngineLoop.Frames(90);

            Assert.Equal(GolfHole.Instances[1], BallSpawner.Ball.GetComponent<BallHoleBeh>().ControlPoint);
            Assert.True(GolfHole.Instances[1].IsCPSaved);
            Assert.Equal(BallSpot(1), BallSpawner.Ball.transform.position);
            Assert.Equal(Is.Stopped, Ball.CurMovementState);
            // The checkpoint tops up hits left from 4 to 5, while the hits made stay at 2.
            Assert.Equal("5", Shown("HitCounterPanel/hitsLeftText"));
            Assert.Equal("2", Shown("HitCounterPanel/hitsMadeText"));
            // The timer shows minutes and seconds, and so early in the level the minutes are still
            // 0.
            Assert.Matches("^0:[0-9]+$", Shown("LevelTimerPanel/timer"));
            // Reaching one hole records exactly one split time for it.
            Assert.Single(GameProgressManager.Instance.CurLevelPassState.bestHoleHitTimes);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Finish_pays_stars_and_coins_saves_the_best_and_selects_the_next_level()
        {
            // Both runs share one data path, so the second run loads what the first one saved.
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                Steps.PlayLevel();
                ShootUntilStopped();
                int coins = 0;
                // Keeps the latest coin total each time it changes; after the finish it holds the
                // final amount.
                MoneyManager.coinsChangedEvent += () => coins = MoneyManager.Instance.CurCoins;

                Reach(Finish);
                Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.NextMatchAttempt);

                Assert.True(MatchManager.Instance.IsCurrentLevelPassed);
                GameProgressManager.LevelPassState state = GameProgressManager.Instance.GetLevelPassState("Level1");
                // Finishing after a single shot earns all three stars, with a best of 1 hit and a
                // best time between 1 and 10 seconds.
                Assert.Equal(new[] { 1, 1, 1 }, state.levelPassedByStars);
                Assert.Equal(1, state.bestHitsMadeCount);
                Assert.InRange(state.bestLevelPassTime, 1f, 10f);
                Assert.Equal(3, GameProgressManager.Instance.CurStars);
                Assert.Equal(1, AchievmentManager.Instance.CountReceivedAcheivments);
                // The expected total is 50 + 25 + 25 plus the reward of the "genious" achievement,
                // the one achievement received.
                Assert.Equal(50 + 25 + 25 + Database.GetAchievmentData("genious").reward, coins);
                Assert.Equal("Level2", SelectedLevelPanel.SelectedLevel);
                Assert.Equal("Level2", GameProgressManager.Instance.GetNextLevel().sceneName);
                Assert.Equal(coins.ToString(), Game.Find("CoinsPanel").GetComponentInChildren<UnityEngine.UI.Text>(true).text);
                // The stars panel shows the 3 earned stars out of 78.
                Assert.Equal("3/78", Game.Find("StartsPanel").GetComponentInChildren<UnityEngine.UI.Text>(true).text);
                Assert.Empty(EngineLoop.Errors);
            }, data);
            // A fresh start on the same data: the selected next level, the best hit count of 1 and
            // the unlocked levels must all come back from the save.
            Sandbox.Run(() =>
            {
                Game.Start();
                Game.Call("CampaignWindow.Open");
                Assert.Equal("Level2", SelectedLevelPanel.SelectedLevel);
                Game.Call("CampaignWindow.OnSelectLevel", "Level1");
                Assert.Equal("1", Shown("SelectedLevelPanel/hitsDoneText"));
                Assert.Equal(new[] { "Level1", "Level2" }, Object.FindObjectsOfType<LevelButton>().Where(b => b.GetComponent<UnityEngine.UI.Button>().interactable).Select(b => b.SceneName));
            }, data);
        }

        [Fact]
        public void Pause_restart_main_menu_and_next_match() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            ShootUntilStopped();

            // Escape after a shot opens the pause window. Restart then sets the hits made back to
            // 0, and Play brings back the game window with the ball on the start spot.
            Game.Execute("key Escape");
            EngineLoop.Frame();
            Assert.Equal(PauseMenuWindow.Instance, Window.CurWindow);
            Game.Call("RestartButton.OnPressRestart");
            Assert.Equal(0, Hits.curHits);
            Game.Call("SelectedLevelPanel.OnPressPlayButton");
            Assert.Equal(GameWindow.Instance, Window.CurWindow);
            Assert.Equal(MatchManager.State.Playing, MatchManager.Instance.MyState);
            Assert.Equal(BallSpot(0), BallSpawner.Ball.transform.position);

            Reach(Finish);
            Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.NextMatchAttempt);
            // From the finish screen, the next match must load Level2 and reach Playing with a
            // ball spawned.
            Game.Call("NextMatchButton.OnPressNextMatch");
            Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.Playing && BallSpawner.Ball != null);
            Assert.Equal("Level2", SceneManager.GetActiveScene().name);

            // The main menu button must unload the level back to the Menu scene and land on the
            // campaign window, not the main menu window.
            Game.Call("MainMenuButton.OnPressMainMenu");
            Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.InMenu);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal(CampaignWindow.Instance, Window.CurWindow);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void An_online_campaign_game_shows_its_hit_counter() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("CampaignWindow.Open");
            Game.Call("CampaignWindow.SwitchCampaignMode");
            // Play starts only once the client is inside the online lobby, so the match is truly
            // online.
            Steps.FramesUntil(() => PhotonNetwork.insideLobby);
            Steps.PlayLevel();
            Game.Call("ShootButton.Shoot");
            EngineLoop.Frame();

            Assert.False(PhotonNetwork.offlineMode);
            // After one shot, 5 hits left show on the online counter, and the offline
            // HitCounterPanel must not be shown at all.
            Assert.Equal("5", Shown("OnlineHitCounterPanel/hitsLeftText"));
            Assert.DoesNotContain(Game.Show(), line => line.Contains("/HitCounterPanel/"));
        });

        [Fact]
        public void A_level_scene_started_directly_starts_an_offline_match() => Sandbox.Run(() =>
        {
            // Starting straight in a level scene, without the menu first, must still bring up an
            // offline Photon room and a match with the ball on the start spot.
            Game.Start(firstScene: "Level3");

            Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.Playing && BallSpawner.Ball != null);

            Assert.Equal("Level3", SceneManager.GetActiveScene().name);
            Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
            Assert.Equal(BallSpot(0), BallSpawner.Ball.transform.position);
            // Exactly one Managers object may exist, so a level started directly does not end up
            // with a second set of managers.
            Assert.Single(Object.FindObjectsOfType<Managers>());
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Out_of_hits_at_a_stop_resets_to_the_checkpoint_or_shows_an_ad_for_more_shots() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            // With no ads available, running out of hits cannot be saved by an ad.
            Advertisement.AdsAvailable = false;
            // Six shots use up the six starting hits. At the last stop the ball goes back to the
            // start, with 0 hits made and 7 hits left.
            for (int i = 0; i < 6; i++)
            {
                ShootUntilStopped();
            }
            Assert.Equal(BallSpot(0), BallSpawner.Ball.transform.position);
            Assert.Equal((0, 7), (Hits.curHits, Hits.HitsLeft));

            // An ad not watched sends the ball back as without an ad; a watched one adds half the hole's shots.
            Advertisement.AdsAvailable = true;
            // Skipped: 7 shots use up the 7 hits again, and the ball returns to the start.
            // Finished: the ad's shots keep the ball where it stopped, and the eighth shot leaves
            // 3, so the ad gave 0 + 4 - 1 = 3.
            foreach ((ShowResult result, int shots) in new[] { (ShowResult.Skipped, 7), (ShowResult.Finished, 8) })
            {
                Advertisement.NextResult = result;
                for (int i = 0; i < shots; i++)
                {
                    ShootUntilStopped();
                }
                EngineLoop.Frames(2);
                Assert.Equal(result == ShowResult.Skipped, BallSpot(0) == BallSpawner.Ball.transform.position);
            }
            // Two ads were shown, one for each round.
            Assert.Equal(2, Advertisement.ShownPlacements.Count);
            Assert.Equal("3", Shown("HitCounterPanel/hitsLeftText"));

            // With standard premium, the 3 remaining shots run out and the ball resets to the
            // start with 0 hits made and 8 left, one more than the 7 without it.
            IAPManager.Instance.PurchasedPremium = PremiumType.Standart;
            ShootUntilStopped();
            ShootUntilStopped();
            ShootUntilStopped();
            Assert.Equal(BallSpot(0), BallSpawner.Ball.transform.position);
            Assert.Equal((0, 8), (Hits.curHits, Hits.HitsLeft));
        });

        [Fact]
        public void Slip_the_ball_is_stopped_again_soon_after_a_restart() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Game.Call("ShootButton.Shoot");
            // Restarting while the shot is still in flight must bring the ball back to Stopped
            // within 14 frames.
            EngineLoop.Frames(30);

            Game.Call("RestartButton.OnPressRestart");
            EngineLoop.Frames(14);

            Assert.Equal(Is.Stopped, Ball.CurMovementState);
        });

        [Fact]
        public void Slip_a_state_set_while_frozen_holds_once_unfrozen() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Game.Call("ShootButton.Shoot");
            EngineLoop.Frames(30);

            // A movement state written while the ball is frozen must still be there after it is
            // unfrozen.
            Ball.FreezeBallState(true);
            Ball.CurMovementState = Is.Stopped;
            Ball.FreezeBallState(false);

            Assert.Equal(Is.Stopped, Ball.CurMovementState);
        });

        [Fact]
        public void Slip_a_faster_split_in_the_same_second_is_better_and_saved() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            // The first split at hole 1 is taken at 2.8 s or later.
            Steps.FramesUntil(() => GameProgressManager.Instance.CurLevelTime >= 2.8f);
            Reach(1);
            EngineLoop.Frames(90);
            bool? better = null;
            GameProgressManager.HoleHitTimeEvent += (time, isBetter) => better = isBetter;

            Game.Call("RestartButton.OnPressRestart");
            // After the restart, the second split at hole 1 is taken at 2.3 s or later. Both
            // splits fall within the same whole second, yet the event must report the second one
            // as better, and the stored split must be the new 2.3-2.4 s value.
            Steps.FramesUntil(() => GameProgressManager.Instance.CurLevelTime >= 2.3f);
            Reach(1);
            EngineLoop.Frame();

            Assert.True(better);
            Assert.InRange(GameProgressManager.Instance.CurLevelPassState.bestHoleHitTimes.Single().hitTime, 2.3f, 2.4f);
        });

        [Fact]
        public void Slip_with_every_level_passed_the_next_level_follows_the_first() => Sandbox.Run(() =>
        {
            Game.Start();
            // With every level unlocked, finishing Level1 must still select Level2 as the next
            // level.
            DebugManager.Instance.CurParams.unlockAllLevels = true;
            Steps.PlayLevel(1);

            Reach(Finish);
            Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.NextMatchAttempt);

            Assert.Equal("Level2", SelectedLevelPanel.SelectedLevel);
        });

        [Fact]
        public void Slip_the_campaign_window_counts_the_level_players_every_two_seconds() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("CampaignWindow.Open");
            Game.Call("CampaignWindow.SwitchCampaignMode");
            // The wait gives the online lobby time to connect and make its first count.
            EngineLoop.Frames(150);
            // The room lists the level (C0) and the connect version (C1) as lobby properties, so
            // the campaign window's lobby count can match it to Level1.
            var options = new RoomOptions
            {
                MaxPlayers = 10,
                CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "C0", "Level1" }, { "C1", GameConfigManager.Instance.GameConnectVersion } },
                CustomRoomPropertiesForLobby = new[] { "C0", "C1" }
            };
            // Another client creates a Level1 room in the online campaign SQL lobby, and the count
            // must reach 1 within 300 frames.
            PhotonCloud.CreateRoom("level1", options, new TypedLobby("OnlineCampaign", LobbyType.SqlLobby), "Other");
            Steps.FramesUntil(() => Shown("CampaignWindow/levelUsersCountText") == "1", 300);

            // A third player joins. Two frames later the count still shows 1, and after 120 more
            // frames it shows 2, so the count is refreshed on a timer rather than on each change.
            PhotonCloud.JoinRoom("level1", "Third");
            EngineLoop.Frames(2);
            Assert.Equal("1", Shown("CampaignWindow/levelUsersCountText"));
            EngineLoop.Frames(120);
            Assert.Equal("2", Shown("CampaignWindow/levelUsersCountText"));
        });

        [Fact]
        public void Slip_the_background_is_turned_once_for_two_playing_states_in_a_row() => Sandbox.Run(() =>
        {
            Game.Start();
            Transform back = Game.Find("LevelBackground").transform.Find("backTransform");
            Steps.PlayLevel();

            // The restart enters the playing state a second time, yet the background must stay
            // turned once, at 180 degrees.
            Game.Call("RestartButton.OnPressRestart");
            Assert.Equal(180f, back.localEulerAngles.z, 3);

            Game.Call("MainMenuButton.OnPressMainMenu");
            Steps.FramesUntil(() => MatchManager.Instance.MyState == MatchManager.State.InMenu);
            // Going back to the menu must turn the background back to 0, modulo 360.
            Assert.Equal(0f, back.localEulerAngles.z % 360f, 3);
        });
    }
}
