/*
 * Button handler that opens the shared authors window instance.
 */
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AuthorsButton : MonoBehaviour
{
    public void OpenAuthorsWindow()
    {
        AuthorsWindow.Instance.Open();
    }
}
