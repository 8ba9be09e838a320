/*
 * Opens the platform leaderboard screen, signing the user in first when needed. After a fresh
 * sign-in it syncs cloud saves and only then shows the screen, checking authentication again at
 * each step.
 */
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LeaderboardButton : MonoBehaviour
{
    public void OpenLeaderboardUI()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            // The sign-in callback runs whatever the outcome, hence the repeated authentication
            // checks.
            ManagerBase<SocialPlatformManager>.Instance.Authenticate(() =>
            {
                if (Social.localUser.authenticated)
                {
                    ManagerBase<SaveManager>.Instance.CloudSync(() =>
                    {
                        if (Social.localUser.authenticated)
                        {
                            Social.ShowLeaderboardUI();
                        }
                    });
                }
            });
        }
    }
}
