/*
 * Builds the inactive settings window under the UI root. OnSlide finds each control's slider, sets
 * its range and adds the handler. OnClick finds or adds each control's button, adds the handler
 * and a click sound. Label sets the term of a control's localized text. The title and resolution
 * texts each get a MirroringUIObject pointing at their own RectTransform and Text.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The settings window: each control wired to its handler as the scene's UnityEvents are, each button
        /// with its click sound; the labels localized; the FPS panel and a mirrored title on the UI root.</summary>
        static SettingsWindow BuildSettings(Transform ui)
        {
            SettingsWindow settings = Kit.Add<SettingsWindow>(ui, active: false);
            Transform s = settings.transform;
            SoundsSlider sounds = Kit.Add<SoundsSlider>(s);
            // The lambda drops the slider value and calls the control's parameterless handler;
            // SetSensPow below receives the value instead.
            OnSlide(sounds, _ => sounds.SetSoundsSlider());
            MusicSlider music = Kit.Add<MusicSlider>(s);
            OnSlide(music, _ => music.SetMusicSlider());
            Label(Kit.Add<ParticlesSlider>(s), "Settings/ParticlesSetting");
            AimSensitivitySlider aim = Kit.Add<AimSensitivitySlider>(s);
            OnSlide(aim, _ => aim.OnSliderMove(), 0.1f, 3f);
            SensPowSlider sensPow = Kit.Add<SensPowSlider>(s);
            // OnSlide returns the slider, so it can be limited here to whole numbers from 1 to 10.
            OnSlide(sensPow, sensPow.SetSensPow, 1f, 10f).wholeNumbers = true;
            TimeScaleSlider timeScale = Kit.Add<TimeScaleSlider>(s);
            OnSlide(timeScale, _ => timeScale.ChangeTimeScale(), 0.1f, 2f);
            FieldOfViewPanel fov = Label(Kit.Add<FieldOfViewPanel>(s), "Settings/FOVSetting");
            OnSlide(fov, _ => fov.SetSlider(), 40f, 90f);
            InvertHorRotPanel invertHor = Kit.Add<InvertHorRotPanel>(s);
            OnClick(invertHor, invertHor.Switch);
            InvertVertRotPanel invertVert = Kit.Add<InvertVertRotPanel>(s);
            OnClick(invertVert, invertVert.Switch);
            VSyncToggle vSync = Kit.Add<VSyncToggle>(s);
            // The VSync toggle is wired directly, so unlike the OnClick controls it gets no
            // ButtonSound.
            vSync.GetComponent<Toggle>().onValueChanged.AddListener(vSync.SwitchVSyncState);
            BlurPanel blur = Kit.Add<BlurPanel>(s);
            OnClick(blur, blur.SwitchBlurEffect);
            FrameRateUnlock frameRate = Kit.Add<FrameRateUnlock>(s);
            OnClick(frameRate, frameRate.SwitchMaxFrameRate);
            DisplayFPSPanel fps = Kit.Add<DisplayFPSPanel>(s);
            // The FPS panel is created under the UI root, outside the settings window, and handed
            // to the control.
            Kit.Set(fps, "fpsPanel", Kit.Ui("FpsPanel", ui));
            OnClick(fps, fps.SwitchDisplayFPS);
            TrailVisibiliyPanel trail = Kit.Add<TrailVisibiliyPanel>(s);
            OnClick(trail, trail.SwitchTrailVisibility);
            TimerVisiblePanel timer = Kit.Add<TimerVisiblePanel>(s);
            OnClick(timer, timer.SwitchTimerVisible);
            MirroringUIPanel mirroring = Kit.Add<MirroringUIPanel>(s);
            OnClick(mirroring, mirroring.SwitchMirroringUI);
            ControlSchemeButton scheme = Kit.Add<ControlSchemeButton>(s);
            OnClick(scheme, scheme.OpenControlScheme);
            ClearSaveButton clear = Kit.Add<ClearSaveButton>(s);
            OnClick(clear, clear.ClearSave);
            Kit.Add<SettingsBackButton>(s);
            Kit.Add<BackToMenuButton>(s);

            Text title = Kit.Text(s, "Title");
            title.alignment = TextAnchor.MiddleCenter;
            Text resolution = Kit.Text(s, "Resolution", "Settings/ResolutionSetting");
            resolution.alignment = TextAnchor.MiddleLeft;
            foreach (Text text in new[] { title, resolution })
            {
                MirroringUIObject mirrored = text.gameObject.AddComponent<MirroringUIObject>();
                // The cast needs a RectTransform, which UI texts carry.
                mirrored.currentRectTransform = (RectTransform)text.transform;
                mirrored.text = text;
            }
            return settings;
        }

        /// <summary>The slider of a settings control (its own or its child's) with its range, its onValueChanged
        /// wired to the handler.</summary>
        static Slider OnSlide(Component control, UnityAction<float> handler, float min = 0f, float max = 1f)
        {
            // Looks on the control itself and then its children, inactive ones included; if no
            // slider is found, the next line throws.
            Slider slider = control.GetComponentInChildren<Slider>(true);
            slider.minValue = min;
            slider.maxValue = max;
            slider.onValueChanged.AddListener(handler);
            return slider;
        }

        /// <summary>The control's button (its own, or its child's) with its onClick wired to the handler and its click
        /// sound.</summary>
        static void OnClick(Component control, UnityAction handler)
        {
            // If neither the control nor its children has a button, one is added to the control
            // itself.
            Button button = control.GetComponentInChildren<Button>(true) ?? control.gameObject.AddComponent<Button>();
            Kit.Dress(button);
            button.onClick.AddListener(handler);
            // The check keeps one ButtonSound per button if OnClick runs for it again, though
            // listeners still stack.
            if (button.GetComponent<ButtonSound>() == null)
            {
                button.gameObject.AddComponent<ButtonSound>();
            }
        }

        /// <summary>Sets the term of the control's label (its localized child).</summary>
        static T Label<T>(T control, string term) where T : Component
        {
            // The first Localize on the control or its children, inactive ones included, receives
            // the term.
            control.GetComponentInChildren<Localize>(true).Term = term;
            return control;
        }
    }
}
