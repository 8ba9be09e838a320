using UnityEngine;


/// <summary>
/// Applies the VSync setting: at start, after a save load and when the VSync toggle is pressed.
/// </summary>
public class VSyncSetting : MonoBehaviour
{
    void Start()
    {
        Telranex.Input.PressVSyncEvent += OnPressVSync;
        SaveManager.LoadEndEvent += UpdateVSync;
        UpdateVSync();
    }

    void OnDestroy()
    {
        Telranex.Input.PressVSyncEvent -= OnPressVSync;
        SaveManager.LoadEndEvent -= UpdateVSync;
    }

    void OnPressVSync(bool vSync)
    {
        SettingsManager.Instance.vSync = vSync;
        UpdateVSync();
    }

    void UpdateVSync()
    {
        QualitySettings.vSyncCount = SettingsManager.Instance.vSync ? 1 : 0;
    }
}
