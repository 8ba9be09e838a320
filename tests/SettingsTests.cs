using System.Linq;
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
        static SettingsManager Settings => ManagerBase<SettingsManager>.Instance;

        static AudioSource Music => GameObject.FindWithTag("Music").GetComponent<AudioSource>();

        static T Of<T>(string type) where T : Component => Game.Find(type).GetComponentInChildren<T>(true);

        static string Sprite(string panel) => Of<Button>(panel).image.sprite.name;

        /// <summary>An object of the UI root by its path, active or not.</summary>
        static GameObject Ui(string path) => GameObject.Find("UI").transform.Find(path).gameObject;

        /// <summary>From the menu, the settings window, every control changed as the player changes it.</summary>
        public static void ChangeEverySetting()
        {
            Game.Call("SettingsButton.OpenSettings");
            EngineLoop.Frame();
            Game.Set("SoundsSlider.slider", "0.4");
            Game.Set("MusicSlider.slider", "0.3");
            Game.Set("ParticlesSlider.mySlider", "50");
            Game.Set("AimSensitivitySlider.slider", "2");
            Game.Set("SensPowSlider.slider", "8");
            Game.Set("TimeScaleSlider.slider", "0.5");
            Game.Set("FieldOfViewPanel.slider", "75");
            Game.Set("VSyncToggle.myToggle", "true");
            foreach (string handler in new[] { "InvertHorRotPanel.Switch", "InvertVertRotPanel.Switch", "BlurPanel.SwitchBlurEffect",
                "FrameRateUnlock.SwitchMaxFrameRate", "DisplayFPSPanel.SwitchDisplayFPS", "TrailVisibiliyPanel.SwitchTrailVisibility",
                "TimerVisiblePanel.SwitchTimerVisible", "MirroringUIPanel.SwitchMirroringUI" })
            {
                Game.Call(handler);
            }
        }

        [Fact]
        public void Every_setting_is_saved_on_leaving_the_settings_and_is_back_after_a_restart()
        {
            string data = Sandbox.NewDataPath();
            Sandbox.Run(() =>
            {
                Game.Start();
                ChangeEverySetting();
                Game.Call("SettingsWindow.OpenPrevWindow");
            }, data);
            Sandbox.Run(() =>
            {
                Game.Start();
                Game.Call("SettingsButton.OpenSettings");
                EngineLoop.Frames(60);

                Assert.Equal(new[] { 0.4f, 0.3f, 50f, 2f, 8f, 0.5f, 75f },
                    new[] { "SoundsSlider", "MusicSlider", "ParticlesSlider", "AimSensitivitySlider", "SensPowSlider", "TimeScaleSlider", "FieldOfViewPanel" }
                        .Select(panel => Of<Slider>(panel).value));
                Assert.Equal("Field of view: 75", Of<Text>("FieldOfViewPanel").text);
                Assert.Equal(new[] { "onSprite", "onSprite", "offSprite", "onSprite", "onSprite", "switchOffSprite", "onSprite", "onSprite" },
                    new[] { "InvertHorRotPanel", "InvertVertRotPanel", "BlurPanel", "FrameRateUnlock", "DisplayFPSPanel", "TrailVisibiliyPanel",
                        "TimerVisiblePanel", "MirroringUIPanel" }.Select(Sprite));
                Assert.True(Of<Toggle>("VSyncToggle").isOn);
                Assert.True(Settings.invertRotation && Settings.invertVertRotation && Settings.isTimerAlwaysVisible && !Settings.blurEffect);
                // What each applies at start: music volume, particles, time scale, VSync, frame rate, FPS panel, hand layout, trail.
                Assert.Equal(0.3f, Music.volume, 3);
                Assert.Equal(500, Object.FindObjectOfType<ParticleSystemHelper>().GetComponent<ParticleSystem>().main.maxParticles);
                Assert.Equal(0.5f, Time.timeScale);
                Assert.Equal(1, QualitySettings.vSyncCount);
                Assert.Equal(40, Application.targetFrameRate);
                Assert.True(Ui("FpsPanel").activeSelf);
                Assert.Equal(TextAnchor.MiddleRight, Ui("SettingsWindow/Resolution").GetComponent<Text>().alignment);
                Assert.False((bool)PhotonNetwork.player.CustomProperties["TRAIL_VISIBILITY"]);
                Assert.Empty(EngineLoop.Errors);
            }, data);
        }

        [Fact]
        public void Settings_change_what_they_name_in_the_menu() => Sandbox.Run(() =>
        {
            Game.Start();
            EngineLoop.Frames(60);
            ChangeEverySetting();
            EngineLoop.Frame();

            Assert.Equal(0.3f, Music.volume, 3);
            Assert.Equal(500, Object.FindObjectOfType<ParticleSystemHelper>().GetComponent<ParticleSystem>().main.maxParticles);
            Assert.Equal("Particles: 50%", Of<Text>("ParticlesSlider").text);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(40, Application.targetFrameRate);
            Assert.True(Ui("FpsPanel").activeSelf);
            Assert.Equal("8", Of<Text>("SensPowSlider").text);
            // A button's click plays at the sounds volume.
            AudioSource ui = ManagerBase<SoundManager>.Instance.uiSound.source;
            Of<Button>("BlurPanel").onClick.Invoke();
            Assert.Equal(1, ui.OneShotCount);
            Assert.Equal(0.8f * 0.4f, ui.LastOneShotVolume, 3);
            Assert.Empty(EngineLoop.Errors);
        });

        [Fact]
        public void Settings_change_aiming_power_camera_blur_and_timer_in_a_level() => Sandbox.Run(() =>
        {
            Game.Start();
            ChangeEverySetting();
            Game.Call("SettingsWindow.OpenPrevWindow");
            Steps.PlayLevel();
            Vector2 rotation = default;
            Telranex.Input.TouchRotateEvent += v => rotation = v;

            UnityEngine.Input.SetAxis("Mouse X", 1f);
            UnityEngine.Input.SetAxis("Mouse Y", 1f);
            EngineLoop.Frame();
            Assert.Equal(new Vector2(2f, -2f), rotation);

            BallMovement ball = BallSpawner.Ball.GetComponent<BallMovement>();
            Telranex.Input.FireSetBallPower(0.5f);
            float power = ball.Power;
            UnityEngine.Input.Hold(KeyCode.Mouse1, true);
            UnityEngine.Input.SetAxis("Mouse Y", 0.1f);
            EngineLoop.Frame();
            Assert.Equal(power + 0.8f, ball.Power, 3);

            Assert.Equal(75f, Camera.main.fieldOfView);
            Assert.False(Camera.main.GetComponentInChildren<AmplifyMotionEffect>(true).enabled);
            EngineLoop.Frames(300);
            Assert.True(Object.FindObjectOfType<LevelTimerPanel>() != null);
        });

        [Fact]
        public void Aiming_inverts_each_axis_by_its_own_flag() => Sandbox.Run(() =>
        {
            Game.Start();
            Steps.PlayLevel();
            Vector2 rotation = default;
            Telranex.Input.TouchRotateEvent += v => rotation = v;
            foreach ((bool hor, bool vert, Vector2 expected) in new[] { (false, false, new Vector2(-1f, 1f)), (true, false, new Vector2(1f, 1f)), (false, true, new Vector2(-1f, -1f)) })
            {
                Settings.invertRotation = hor;
                Settings.invertVertRotation = vert;
                UnityEngine.Input.SetAxis("Mouse X", 1f);
                UnityEngine.Input.SetAxis("Mouse Y", 1f);
                EngineLoop.Frame();
                Assert.Equal(expected, rotation);
            }
        });

        [Fact]
        public void Level_music_waits_for_the_room() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("CampaignWindow.Open");
            Game.Call("CampaignWindow.BackToMenu");
            EngineLoop.Frames(60);
            SceneManager.LoadScene(Database.LevelsData[0].sceneName);
            EngineLoop.Frames(5);

            Assert.False(PhotonNetwork.inRoom);
            Assert.False(Music.isPlaying);

            ManagerBase<MatchSetupManager>.Instance.JoinOfflineCampaignRoom(_ => { });
            Steps.FramesUntil(() => Music.isPlaying);
        });

        [Fact]
        public void Music_without_a_controller_follows_the_music_setting() => Sandbox.Run(() =>
        {
            Game.Start();
            Object.Destroy(Music.GetComponent<MusicController>());
            EngineLoop.Frame();

            Game.Set("MusicSlider.slider", "0.6");

            Assert.Equal(0.6f, Music.volume, 3);
        });

        [Fact]
        public void Centred_text_is_centred_again_after_switching_hands_twice() => Sandbox.Run(() =>
        {
            Game.Start();
            Text title = Ui("SettingsWindow/Title").GetComponent<Text>();

            Game.Call("MirroringUIPanel.SwitchMirroringUI");
            Game.Call("MirroringUIPanel.SwitchMirroringUI");

            Assert.Equal(TextAnchor.MiddleCenter, title.alignment);
            Assert.Equal(TextAnchor.MiddleLeft, Ui("SettingsWindow/Resolution").GetComponent<Text>().alignment);
        });
    }
}
