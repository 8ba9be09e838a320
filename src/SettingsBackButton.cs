/*
 * Returns from settings to the main menu window in the "Menu" scene, and to the pause menu
 * otherwise.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class SettingsBackButton : MonoBehaviour
{
	public void Back()
    {
        if (SceneManager.GetActiveScene().name == "Menu")
            MenuWindow.Instance.Open();
        else
            PauseMenuWindow.Instance.Open();
    }
}
