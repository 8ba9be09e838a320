/*
 * Opens settings, recording the pause menu as the window to return to if it is open, and the main
 * menu otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SettingsButton : MonoBehaviour
{
	public void OpenSettings()
    {
        if (PauseMenuWindow.Instance.IsOpened)
            SettingsWindow.Instance.prevWindow = PauseMenuWindow.Instance;
        else
            SettingsWindow.Instance.prevWindow = MenuWindow.Instance;
		SettingsWindow.Instance.Open();
    }
}
