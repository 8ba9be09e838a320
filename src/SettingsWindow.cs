/*
 * Settings window singleton whose back action saves settings locally and then reopens prevWindow.
 */
using Telranex;
using UnityEngine;

public class SettingsWindow : Window
{
    public static SettingsWindow Instance
    {
        get;
        private set;
    }
    [HideInInspector]
    public Window prevWindow;

    protected override void OnInit()
    {
        if (Instance == this)
            return;

        Instance = this;
    }

    public void OpenPrevWindow()
    {
        // prevWindow must already be assigned by whoever opened this window.
        ManagerBase<SaveManager>.Instance.SaveLocal();
        prevWindow.Open();
    }
}
