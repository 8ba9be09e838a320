/*
 * Leaves the current match when the main menu button is pressed, choosing by game mode whether to
 * also leave the network room. In NextMatchAttempt it also saves to the cloud once leaving
 * finishes, if the save manager reports it is time. In any other match state the press does
 * nothing.
 */
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuButton : MonoBehaviour
{
    public void OnPressMainMenu()
    {
        if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.Playing)
        {
            LeaveMatch(null);
        }
        else if (ManagerBase<MatchManager>.Instance.MyState == MatchManager.State.NextMatchAttempt)
        {
            LeaveMatch(() =>
            {
                if (ManagerBase<SaveManager>.Instance.IsTimeToCloudSave())
                {
                    ManagerBase<SaveManager>.Instance.SaveToCloud();
                }
            });
        }
    }

    private void LeaveMatch(System.Action endCallback)
    {
        // Only OfflineCampaign stays in the room; every other mode, OnlineCampaign included,
        // leaves it.
        if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OnlineCampaign)
        {
            ManagerBase<MatchManager>.Instance.LeaveMatch(MatchManager.LeaveMatchType.WithLeftRoom, endCallback);
        }
        else if (ManagerBase<MatchSetupManager>.Instance.Mode == MatchSetupManager.GameMode.OfflineCampaign)
        {
            ManagerBase<MatchManager>.Instance.LeaveMatch(MatchManager.LeaveMatchType.StayInRoom, endCallback);
        }
        else
        {
            ManagerBase<MatchManager>.Instance.LeaveMatch(MatchManager.LeaveMatchType.WithLeftRoom, endCallback);
        }
    }
}
