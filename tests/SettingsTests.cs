/*
 * Checks the settings and service screens through the running game: each test starts the game in a
 * sandbox, drives UI handlers by name with Game.Call and Game.Set, advances frames with
 * EngineLoop, then reads both the widgets and the engine state they control. ChangeEverySetting is
 * the shared setup step; it changes every control to a value that differs from its default. Tests
 * that need a restart run two sandboxes on one data path, so the second run sees only what the
 * first one saved. Photon services and the social sign-in come from test doubles, so a test can
 * make the server full or make the sign-in fail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Saving, settings and sound": the settings screen, saving, the cloud and the music.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Every test reads the same SettingsManager singleton, so a value one step writes is what
        /// the next step sees.
        /// </summary>
        static SettingsManager Settings => ManagerBase<SettingsManager>.Instance;

        /// <summary>
        /// Finds the object tagged Music on each access, so the test reads the source that exists
        /// in the current scene after a load.
        /// </summary>
        static AudioSource Music => GameObject.FindWithTag("Music").GetComponent<AudioSource>();

        /// <summary>
        /// Passing true also finds inactive children, so a widget can be read while its window is
        /// closed.
        /// </summary>
        static T Of<T>(string type) where T : Component => Game.Find(type).GetComponentInChildren<T>(true);

        /// <summary>
        /// A switch panel shows its state only through its button's sprite, so tests compare sprite
        /// names rather than a bool.
        /// </summary>
        static string Sprite(string panel) => Of<Button>(panel).image.sprite.name;

        /// <summary>An object of the UI root by its path, active or not.</summary>
        static GameObject Ui(string path) => GameObject.Find("UI").transform.Find(path).gameObject;

        /// <summary>From the menu, the settings window, every control changed as the player changes it.</summary>
        public static void ChangeEverySetting()
        {
            // The settings window must be opened, and given one frame to set itself up, before its
            // sliders and switches are set.
            Game.Call("SettingsButton.OpenSettings");
            EngineLoop.Frame();
            // Every value differs from its default so that the restart test can tell a saved value
            // from one that was never saved.
            Game.Set("SoundsSlider.slider", "0.4");
            Game.Set("MusicSlider.slider", "0.3");
            Game.Set("ParticlesSlider.mySlider", "50");
            Game.Set("AimSensitivitySlider.slider", "2");
            Game.Set("SensPowSlider.slider", "8");
            Game.Set("TimeScaleSlider.slider", "0.5");
            Game.Set("FieldOfViewPanel.slider", "75");
            Game.Set("VSyncToggle.myToggle", "true");
            // Each handler flips its switch once, so calling this method twice would undo these
            // eight changes.
            foreach (string handler in new[] { "InvertHorRotPanel.Switch", "InvertVertRotPanel.Switch", "BlurPanel.SwitchBlurEffect",
                "FrameRateUnlock.SwitchMaxFrameRate", "DisplayFPSPanel.SwitchDisplayFPS", "TrailVisibiliyPanel.SwitchTrailVisibility",
                "TimerVisiblePanel.SwitchTimerVisible", "MirroringUIPanel.SwitchMirroringUI" })
            {
                Game.Call(handler);
            }
        }

        /// <summary>
        /// The first run changes and leaves the settings; the second run on the same data path
        /// checks what was loaded back in.
        /// </summary>
        [Fact]
        public void Every_setting_is_saved_on_leaving_the_settings_by_escape_and_is_back_after_a_restart()
        {
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                ChangeEverySetting();
                // Leaving by Escape, without the window's own back button, must still save: only
                // the first run writes, and it ends here.
                UnityEngine.Input.Tap(KeyCode.Escape);
                EngineLoop.Frame();
                Assert.Equal(MenuWindow.Instance, Window.CurWindow);
            }, data);
            Sandbox.Run(() =>
            {
                Game.Start();
                Game.Call("SettingsButton.OpenSettings");
                // The 60 frames let the loaded values reach their widgets and the systems they
                // drive before anything is read.
                EngineLoop.Frames(60);

                // The slider order matches the order of the Game.Set calls in ChangeEverySetting,
                // so each value lines up with the slider that was set to it.
                Assert.Equal(new[] { 0.4f, 0.3f, 50f, 2f, 8f, 0.5f, 75f },
                    new[] { "SoundsSlider", "MusicSlider", "ParticlesSlider", "AimSensitivitySlider", "SensPowSlider", "TimeScaleSlider", "FieldOfViewPanel" }
                        .Select(panel => Of<Slider>(panel).value));
                Assert.Equal("Field of view: 75", Of<Text>("FieldOfViewPanel").text);
                // Blur starts on, so the toggle shows offSprite; the trail panel uses its own
                // sprite name, switchOffSprite, for its off state.
                Assert.Equal(new[] { "onSprite", "onSprite", "offSprite", "onSprite", "onSprite", "switchOffSprite", "onSprite", "onSprite" },
                    new[] { "InvertHorRotPanel", "InvertVertRotPanel", "BlurPanel", "FrameRateUnlock", "DisplayFPSPanel", "TrailVisibiliyPanel",
                        "TimerVisiblePanel", "MirroringUIPanel" }.Select(Sprite));
                Assert.True(Of<Toggle>("VSyncToggle").isOn);
                // Both axis flags and the always-visible timer end up true, and blur ends up
                // false, because each was toggled once from its default.
                Assert.True(Settings.invertRotation && Settings.invertVertRotation && Settings.isTimerAlwaysVisible && !Settings.blurEffect);
                // What each applies at start: music volume, particles, time scale, VSync, frame rate, FPS panel, hand layout, trail.
                Assert.Equal(0.3f, Music.volume, 3);
                // A particles setting of 50 is applied as 500 maximum particles on the helper's
                // system.
                Assert.Equal(500, Object.FindObjectOfType<ParticleSystemHelper>().GetComponent<ParticleSystem>().main.maxParticles);
                Assert.Equal(0.5f, Time.timeScale);
                Assert.Equal(1, QualitySettings.vSyncCount);
                // A target frame rate of 40 is what the frame-rate unlock applies after being
                // switched once.
                Assert.Equal(40, Application.targetFrameRate);
                Assert.True(Ui("FpsPanel").activeSelf);
                // One mirroring switch moves the Resolution label from MiddleLeft to MiddleRight;
                // the double-switch test checks that it goes back.
                Assert.Equal(TextAnchor.MiddleRight, Ui("SettingsWindow/Resolution").GetComponent<Text>().alignment);
                // With trails switched off, the player's Photon property is false, so other
                // clients in a room hide this player's trail too.
                Assert.False((bool)PhotonNetwork.player.CustomProperties["TRAIL_VISIBILITY"]);
                Assert.Empty(EngineLoop.Errors);
            }, data);
        }

        /// <summary>
        /// The same effects as the restart test, but applied live while still in the menu, without
        /// leaving the window.
        /// </summary>
        [Fact]
        public void Settings_change_what_they_name_in_the_menu() => Sandbox.Run(() =>
        {
            Game.Start();
            EngineLoop.Frames(60);
            ChangeEverySetting();
            EngineLoop.Frame();

            Assert.Equal(0.3f, Music.volume, 3);
            Assert.Equal(500, Object.FindObjectOfType<ParticleSystemHelper>().GetComponent<ParticleSystem>().main.maxParticles);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(40, Application.targetFrameRate);
            Assert.True(Ui("FpsPanel").activeSelf);
            // The power slider's label shows the whole number 8, the value set in
            // ChangeEverySetting.
            Assert.Equal("8", Of<Text>("SensPowSlider").text);
            // A button's click plays at the sounds volume.
            AudioSource ui = ManagerBase<SoundManager>.Instance.uiSound.source;
            // Clicking a switch button plays exactly one UI one-shot and also toggles blur a
            // second time.
            Of<Button>("BlurPanel").onClick.Invoke();
            Assert.Equal(1, ui.OneShotCount);
            // The one-shot volume is 0.8 scaled by the sounds setting 0.4, which gives 0.32.
            Assert.Equal(0.8f * 0.4f, ui.LastOneShotVolume, 3);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Settings_change_aiming_power_camera_blur_and_timer_in_a_level() => Sandbox.Run(() =>
        {
            Game.Start();
            ChangeEverySetting();
            // Leaving by the previous-window handler applies the values before the level starts.
            Game.Call("SettingsWindow.OpenPrevWindow");
            Steps.PlayLevel();
            Vector2 rotation = default;
            Telranex.Input.TouchRotateEvent += v => rotation = v;

            UnityEngine.Input.SetAxis("Mouse X", 1f);
            UnityEngine.Input.SetAxis("Mouse Y", 1f);
            EngineLoop.Frame();
            // Aim sensitivity 2 doubles the axis values, and both invert flags are on, so input
            // (1, 1) turns into (2, -2); the next test shows (-1, 1) when neither flag is set.
            Assert.Equal(new Vector2(2f, -2f), rotation);

            BallMovement ball = BallSpawner.Ball.GetComponent<BallMovement>();
            Telranex.Input.FireSetBallPower(0.5f);
            float power = ball.Power;
            // While the right mouse button is held, vertical mouse movement changes the ball's
            // power instead of turning the view.
            UnityEngine.Input.Hold(KeyCode.Mouse1, true);
            UnityEngine.Input.SetAxis("Mouse Y", 0.1f);
            EngineLoop.Frame();
            // Mouse Y of 0.1 times the power setting of 8 adds 0.8 to the power the ball had
            // before the frame.
            Assert.Equal(power + 0.8f, ball.Power, 3);

            Assert.Equal(75f, Camera.main.fieldOfView);
            // With blur switched off, the blur component under the main camera is disabled.
            Assert.False(Camera.main.GetComponentInChildren<AmplifyMotionEffect>(true).enabled);
            // The timer panel is checked only after 300 frames, to show it is still there with the
            // always-visible option on.
            EngineLoop.Frames(300);
            Assert.True(Object.FindObjectOfType<LevelTimerPanel>() != null);
            // Turning the option off removes the panel at once, without waiting for a frame.
            Game.Call("TimerVisiblePanel.SwitchTimerVisible");
            Assert.Null(Object.FindObjectOfType<LevelTimerPanel>());
        });

        [Fact]
        public void Aiming_inverts_each_axis_by_its_own_flag() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Vector2 rotation = default;
            Telranex.Input.TouchRotateEvent += v => rotation = v;
            // The raw axes are (1, 1); with no flag set they come out as (-1, 1), and each flag
            // flips only the sign of its own axis.
            foreach ((bool hor, bool vert, Vector2 expected) in new[] { (false, false, new Vector2(-1f, 1f)), (true, false, new Vector2(1f, 1f)), (false, true, new Vector2(-1f, -1f)) })
            {
                Settings.invertRotation = hor;
                Settings.invertVertRotation = vert;
                UnityEngine.Input.SetAxis("Mouse X", 1f);
                UnityEngine.Input.SetAxis("Mouse Y", 1f);
                // The frame is what turns the set axes into a rotation event, so each case must
                // advance one frame.
                EngineLoop.Frame();
                Assert.Equal(expected, rotation);
            }
        });

        [Fact]
        public void Level_music_waits_for_the_room_and_its_syncs_are_counted() => Sandbox.Run(() =>
        {
            Game.Start();
            // Opening the campaign and going back returns the game to the menu the way a player
            // would before a level is loaded directly.
            Game.Call("CampaignWindow.Open");
            Game.Call("CampaignWindow.BackToMenu");
            EngineLoop.Frames(60);
            // The level is loaded directly, without a room, so the level scene starts before any
            // room exists.
            SceneManager.LoadScene(Database.LevelsData[0].sceneName);
            EngineLoop.Frames(5);

            Assert.False(PhotonNetwork.inRoom);
            Assert.False(Music.isPlaying);
            Text syncs = Ui("SyncCount/text").GetComponent<Text>();
            // The sync counter stays empty until the first room sync.
            Assert.Equal("", syncs.text);

            // Joining the offline room is what starts the music and sets the first sync, so the
            // counter then shows 1.
            ManagerBase<MatchSetupManager>.Instance.JoinOfflineCampaignRoom(_ => { });
            Steps.FramesUntil(() => Music.isPlaying);
            Assert.Equal("1", syncs.text);
        });

        [Fact]
        public void Music_without_a_controller_follows_the_music_setting() => Sandbox.Run(() =>
        {
            Game.Start();
            // With the music controller removed, the volume can only come from the music setting
            // itself.
            Object.Destroy(Music.GetComponent<MusicController>());
            EngineLoop.Frame();

            // The slider is set right after the frame in which the controller is destroyed, so the
            // volume must still follow the setting without it.
            Game.Set("MusicSlider.slider", "0.6");

            Assert.Equal(0.6f, Music.volume, 3);
        });

        [Fact]
        public void Centred_text_is_centred_again_after_switching_hands_twice() => Sandbox.Run(() =>
        {
            Game.Start();
            Text title = Ui("SettingsWindow/Title").GetComponent<Text>();

            // Two switches return to the starting layout: right-aligned text goes back to the
            // left, and centred text must stay centred throughout.
            Game.Call("MirroringUIPanel.SwitchMirroringUI");
            Game.Call("MirroringUIPanel.SwitchMirroringUI");

            Assert.Equal(TextAnchor.MiddleCenter, title.alignment);
            Assert.Equal(TextAnchor.MiddleLeft, Ui("SettingsWindow/Resolution").GetComponent<Text>().alignment);
        });

        [Fact]
        public void Control_scheme_opens_from_the_settings_and_once_over_the_first_game() => Sandbox.Run(() =>
        {
            Game.Start();
            var opened = new List<(Window, Window)>();
            // Records each window change as a pair of previous and current window, so the test can
            // count how often the control scheme opened over the game window.
            Window.WindowOpenedEvent += prev => opened.Add((prev, Window.CurWindow));
            Game.Call("SettingsButton.OpenSettings");
            Game.Call("ControlSchemeButton.OpenControlScheme");
            Assert.Equal(ControlSchemeWindow.Instance, Window.CurWindow);
            // Escape from the control scheme returns to the settings window it was opened from.
            UnityEngine.Input.Tap(KeyCode.Escape);
            EngineLoop.Frame();
            Assert.Equal(SettingsWindow.Instance, Window.CurWindow);
            Game.Call("SettingsWindow.OpenPrevWindow");

            Steps.PlayLevel();
            Assert.Equal(GameWindow.Instance, Window.CurWindow);
            // Opening the game window again from the pause menu must not show the scheme a second
            // time; Assert.Single allows exactly one such opening.
            Game.Call("PauseMenuWindow.Open");
            Game.Call("GameWindow.Open");
            Assert.Equal(GameWindow.Instance, Window.CurWindow);
            Assert.Single(opened, pair => pair == (GameWindow.Instance, ControlSchemeWindow.Instance));
        });

        [Fact]
        public void A_newer_room_opens_the_update_window_and_back_returns_to_the_rooms_list() => Sandbox.Run(() =>
        {
            Game.Start();
            // The room is made by another player in the friends SQL lobby, with a connect version
            // value that differs from this client's, which routes the player to the update window.
            PhotonCloud.CreateRoom("Newer", new RoomOptions { MaxPlayers = 4, CustomRoomProperties = new Hashtable { { "C1", 99 } }, CustomRoomPropertiesForLobby = new[] { "C1" } },
                new TypedLobby("Friends", LobbyType.SqlLobby), "Other");

            Game.Call("JoinLobbyButton.JoinLobby");
            Steps.FramesUntil(() => Window.CurWindow == UpdateWindow.Instance);
            // Leaving the update window lands on the rooms list, not the menu, because the lobby
            // was already joined.
            Game.Call("UpdateWindow.OpenPrevWindow");

            Assert.Equal(RoomsListWindow.Instance, Window.CurWindow);
        });

        [Fact]
        public void A_full_server_opens_the_servers_overload_window_and_escape_leaves_it() => Sandbox.Run(() =>
        {
            Game.Start();
            // The cloud double reports the concurrent-user limit, so joining the lobby fails into
            // the overload window.
            PhotonCloud.MaxCcuReached = true;

            Game.Call("JoinLobbyButton.JoinLobby");

            Steps.FramesUntil(() => Window.CurWindow == ServersOverloadWindow.Instance);
            UnityEngine.Input.Tap(KeyCode.Escape);
            // Escape from the overload window returns to the menu.
            Steps.FramesUntil(() => Window.CurWindow == MenuWindow.Instance);
        });

        [Fact]
        public void Clear_save_shows_only_with_its_debug_flag_and_puts_the_saved_values_back() => Sandbox.Run(() =>
        {
            Game.Start();
            // The clear-save button starts hidden; it only reads the debug flag when
            // OnInitializeUI runs, so the test sets the flag and then runs it again.
            var clear = (ClearSaveButton)Game.Find("ClearSaveButton");
            Assert.False(clear.gameObject.activeSelf);
            ManagerBase<DebugManager>.Instance.CurParams.clearSaveButton = true;
            clear.OnInitializeUI();
            Assert.True(clear.gameObject.activeSelf);
            Game.Call("SettingsButton.OpenSettings");
            Game.Set("MusicSlider.slider", "0.3");
            Game.Call("SettingsWindow.OpenPrevWindow");
            // Leaving the settings is what writes save.json; it has to exist before the clear.
            Assert.True(File.Exists(Path.Combine(EngineLoop.DataPath, "save.json")));

            // Clearing removes the file and puts the default values back, into both the manager
            // and the slider.
            Game.Call("ClearSaveButton.ClearSave");

            Assert.False(File.Exists(Path.Combine(EngineLoop.DataPath, "save.json")));
            Assert.Equal(1f, Settings.curMusicVolume);
            Assert.Equal(1f, Of<Slider>("MusicSlider").value);
        });

        [Fact]
        public void A_load_after_the_field_of_view_panel_and_a_level_button_are_destroyed_leaves_them_alone() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("CampaignWindow.Open");
            LevelButton level = Object.FindObjectsOfType<LevelButton>().First();
            Game.Call("SettingsButton.OpenSettings");
            // FIELD_OF_VIEW is set to 75 before its panel is destroyed, so the slider shows a
            // value that differs from the default.
            Game.Set("FieldOfViewPanel.slider", "75");
            Slider fov = Of<Slider>("FieldOfViewPanel");
            Object.Destroy(fov.GetComponentInParent<FieldOfViewPanel>().gameObject);
            Object.Destroy(level.gameObject);
            EngineLoop.Frame();

            // Loading the defaults with a destroyed panel and level button must not raise errors
            // or write to the destroyed widgets.
            ManagerBase<SaveManager>.Instance.ClearSave();

            // The manager goes back to the default 60, while the destroyed slider keeps its 75, so
            // the load did not reach it.
            Assert.Equal(60f, Settings.curFieldOfView);
            Assert.Equal(75f, fov.value);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Save_to_cloud_then_cloud_sync_brings_the_save_to_a_fresh_install()
        {
            // Both runs share one data path; deleting the local save between them acts as a fresh
            // install that has only the cloud copy.
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                Assert.True(Social.localUser.authenticated);
                Game.Call("SettingsButton.OpenSettings");
                Game.Set("MusicSlider.slider", "0.3");
                // The cloud save is written while the music volume is 0.3.
                Game.Call("SaveToCloudButton.SaveToCloud");
            }, data);
            File.Delete(Path.Combine(data, "save.json"));
            Sandbox.Run(() =>
            {
                Game.Start();
                    // With no local save, the fresh run starts at the default music volume of 1.
                    Assert.Equal(1f, Settings.curMusicVolume);

                // The sync loads the cloud copy and sends it to both the manager and the slider.
                Game.Call("CloudSyncButton.CloudSync");

                Assert.Equal(0.3f, Settings.curMusicVolume);
                Assert.Equal(0.3f, Of<Slider>("MusicSlider").value);
                Assert.Empty(EngineLoop.Errors);
            }, data);
        }

        [Fact]
        public void Cloud_sync_signs_in_first_and_saves_nothing_when_the_sign_in_fails_or_social_services_are_off() => Sandbox.Run(() =>
        {
            // The first sync attempt meets a failing sign-in; the second meets social services
            // turned off by the debug flag.
            Social.SignInFails = true;
            Game.Start();
            string cloudSave = Path.Combine(EngineLoop.DataPath, "cloud", "save.json");
            int signIns = 0;
            // Counts completed sign-ins; only the third sync may sign in, so the count must end at
            // 1.
            SocialPlatformManager.authenticateEvent += () => signIns++;
            Game.Call("CloudSyncButton.CloudSync");
            Social.SignInFails = false;
            ManagerBase<DebugManager>.Instance.CurParams.socialServices = false;
            Game.Call("CloudSyncButton.CloudSync");
            // Neither earlier attempt may sign in or write the cloud copy of save.json.
            Assert.False(Social.localUser.authenticated || File.Exists(cloudSave));

            ManagerBase<DebugManager>.Instance.CurParams.socialServices = true;
            Game.Call("CloudSyncButton.CloudSync");

            Assert.True(Social.localUser.authenticated && File.Exists(cloudSave));
            Assert.Equal(1, signIns);
        });

        [Fact]
        public void The_url_button_opens_the_platforms_url() => Sandbox.Run(() =>
        {
            Game.Start();

            // The button opens the address set for the current platform.
            Game.Call("UrlButton.PressUrlButton");

            Assert.Equal("https://example.com/golf/android", Application.LastOpenedUrl);
        });
    }
}
