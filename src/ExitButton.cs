/*
 * Button handler that quits the application.
 */
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExitButton : MonoBehaviour
{
    public void Exit()
    {
        Application.Quit();
    }
}
