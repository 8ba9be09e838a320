/*
 * Opens the platform achievements screen, signing the user in first when needed. After a fresh
 * sign-in it runs a cloud save sync and only then shows the screen, checking authentication again
 * at each step.
 */
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AchievementsButton : MonoBehaviour
{
    public void OpenAchievementsUI()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            // The sign-in callback runs whatever the outcome, so authentication is tested again
            // before syncing and again before showing.
            ManagerBase<SocialPlatformManager>.Instance.Authenticate(() =>
            {
                if (Social.localUser.authenticated)
                {
                    ManagerBase<SaveManager>.Instance.CloudSync(() =>
                    {
                        if (Social.localUser.authenticated)
                        {
                            Social.ShowAchievementsUI();
                        }
                    });
                }
            });
        }
    }
}
