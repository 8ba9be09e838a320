/*
 * Handles the back action, whether it comes from a UI call or the Escape key. It first closes
 * settings if they are open, then cancels the bet, leaves the match, lobby or room, and opens the
 * menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BackToMenuButton : MonoBehaviour
{
    public void Back()
    {
        if (SettingsWindow.Instance.IsOpened)
        {
            SettingsWindow.Instance.OpenPrevWindow();
            return;
        }
        MoneyManager.Instance.CancelBet();
        // When the master client is alone in the room, Photon sends queued outgoing commands
        // immediately, before the match or room is left.
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && PhotonNetwork.room.PlayerCount == 1)
            PhotonNetwork.SendOutgoingCommands();
        // Outside the Menu scene the match is left. Inside it, the lobby or room is left first and
        // the menu opens from the callback, whatever the success value.
        if (SceneManager.GetActiveScene().name != "Menu")
            MatchManager.Instance.LeaveMatch(MatchManager.LeaveMatchType.WithLeftRoom, null);
        else if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby)
            NetworkManager.Instance.LeftLobby(
                (success) =>
                {
                    MenuWindow.Instance.Open();
                }
            );
        else if (PhotonNetwork.connectionStateDetailed == ClientState.Joined &&
            PhotonNetwork.connectionStateDetailed != ClientState.Leaving)
            NetworkManager.Instance.LeftRoom((success) =>
            {
                MenuWindow.Instance.Open();
            });
        else
            MenuWindow.Instance.Open();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Back();
    }
}
