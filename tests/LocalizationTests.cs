/*
 * Checks that localized interface texts fill in their global parameters (screen resolution, field
 * of view, particle share, banner frequency, game version) and show a new value once it changes.
 * Texts are read by path under the UI root after windows are opened or sliders are set through the
 * host. `LocalizationManager.LocalizeAll(true)` re-applies the texts after the screen size
 * changes.
 */
using Host;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Issue "Localized texts": the global parameters and the texts that re-localize.</summary>
    public class LocalizationTests
    {
        /// <summary>
        /// The path is relative to the UI root. A missing object or Text component throws.
        /// </summary>
        static string Text(string path) => GameObject.Find("UI").transform.Find(path).GetComponent<Text>().text;

        [Fact]
        public void Global_parameters_show_in_the_texts_that_name_them_and_LocalizeAll_reapplies_them() => Sandbox.Run(() =>
        {
            Game.Start();
            Game.Call("SettingsButton.OpenSettings");
            Assert.Equal("Resolution: 1920X1080", Text("SettingsWindow/Resolution"));
            Assert.Equal("Field of view: 60", Text("SettingsWindow/FieldOfViewPanel/sliderText"));
            Assert.Equal("Particles: 100%", Text("SettingsWindow/ParticlesSlider/sliderText"));

            // The new size only shows once LocalizeAll re-applies the texts.
            Screen.width = 1280;
            Screen.height = 720;
            LocalizationManager.LocalizeAll(true);
            Assert.Equal("Resolution: 1280X720", Text("SettingsWindow/Resolution"));

            Game.Call("BannerWindow.Open");
            int frequency = ManagerBase<AdsManager>.Instance.BannerFrequencyMin;
            // Both banner texts take the ads manager's frequency in minutes.
            Assert.Equal($"A charge lasts {frequency} min", Text("BannerWindow/BannerFrequency"));
            Assert.Equal($"Discharge in {frequency} min", Text("BannerWindow/TimeToDischarge"));

            Game.Call("CampaignWindow.Open");
            EngineLoop.Frames(5);
            // Expected placeholder for the time of the level selected on a fresh start.
            Assert.Equal("-:-", Text("CampaignWindow/SelectedLevelPanel/timePassed"));
        });

        [Fact]
        public void The_version_shows_and_the_slider_labels_show_each_new_value() => Sandbox.Run(() =>
        {
            Game.Start();
            Assert.Equal("Version " + ManagerBase<GameConfigManager>.Instance.GameVersionNumber, Text("MenuWindow/GameVersionPanel/version"));

            Game.Call("SettingsButton.OpenSettings");
            // Setting the slider values must update their labels without any explicit re-localize.
            Game.Set("FieldOfViewPanel.slider", "75");
            Game.Set("ParticlesSlider.mySlider", "30");

            Assert.Equal("Field of view: 75", Text("SettingsWindow/FieldOfViewPanel/sliderText"));
            Assert.Equal("Particles: 30%", Text("SettingsWindow/ParticlesSlider/sliderText"));
        });
    }
}
