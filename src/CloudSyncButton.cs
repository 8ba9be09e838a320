/*
 * Starts a cloud save sync, signing the user in first if they are not authenticated.
 */
using Facebook.Unity;
using GoogleMobileAds.Api;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CloudSyncButton : MonoBehaviour
{
    public void CloudSync()
    {
        if (Social.localUser.authenticated)
        {
            ManagerBase<SaveManager>.Instance.CloudSync();
        }
        else
        {
            // The sync runs from this callback even when sign-in did not succeed.
            ManagerBase<SocialPlatformManager>.Instance.Authenticate(() =>
            {
                ManagerBase<SaveManager>.Instance.CloudSync();
            });
        }
    }
}
