using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static SettingsWindow BuildSettings(Transform ui)
        {
            SettingsWindow settings = Kit.Add<SettingsWindow>(ui, active: false);
            Transform s = settings.transform;
            Kit.Add<SoundsSlider>(s);
            Kit.Add<MusicSlider>(s);
            Kit.Add<ParticlesSlider>(s).gameObject.AddComponent<Slider>();
            Kit.Add<AimSensitivitySlider>(s);
            Kit.Add<SensPowSlider>(s);
            Kit.Add<TimeScaleSlider>(s).gameObject.AddComponent<Slider>();
            Kit.Add<FieldOfViewPanel>(s);
            Kit.Add<InvertHorRotPanel>(s);
            Kit.Add<InvertVertRotPanel>(s);
            Kit.Add<VSyncToggle>(s).gameObject.AddComponent<Toggle>();
            Kit.Add<BlurPanel>(s);
            Kit.Add<FrameRateUnlock>(s);
            Kit.Add<DisplayFPSPanel>(s);
            Kit.Add<TrailVisibiliyPanel>(s);
            Kit.Add<TimerVisiblePanel>(s);
            Kit.Add<MirroringUIPanel>(s);
            Kit.Add<ControlSchemeButton>(s);
            Kit.Add<ClearSaveButton>(s);
            Kit.Add<SettingsBackButton>(s);

            return settings;
        }
    }
}
