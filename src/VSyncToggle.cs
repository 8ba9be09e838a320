/*
 * Initializes a Toggle from the vSync setting and forwards each toggle change to the input vSync
 * event instead of writing the setting itself.
 */
using Telranex;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class VSyncToggle : MonoBehaviour, IInitializableUI
{
    Toggle myToggle;

    public void OnInitializeUI()
    {
        myToggle = GetComponent<Toggle>();
        myToggle.isOn = ManagerBase<SettingsManager>.Instance.vSync;
    }

    public void SwitchVSyncState(bool vSync)
    {
        Telranex.Input.FirePressVSyncEvent(vSync);
    }
}
