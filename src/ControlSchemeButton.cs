/*
 * Opens the control scheme window, first recording the settings window as the one it returns to.
 */
using UnityEngine;

public class ControlSchemeButton : MonoBehaviour
{
	public void OpenControlScheme()
    {
        ControlSchemeWindow.Instance.prevWindow = SettingsWindow.Instance;
        ControlSchemeWindow.Instance.Open();
    }
}
