/*
 * Shows a connection-lost window when a match ends unexpectedly, or when the network drops while
 * the Menu scene is active. On a back action it sends the player to the window that fits the
 * current Photon room and lobby state. OnInit sets the static Instance and subscribes both
 * handlers, and OnDestroy removes them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConnectionLostWindow : Window
{
    public static ConnectionLostWindow Instance { get; private set; }

    protected override void OnInit()
    {
        // Returning early when this window is already the Instance keeps the two handlers from
        // being subscribed twice if OnInit runs again.
        if (Instance == this)
        {
            return;
        }
        
        Instance = this;

        MatchManager.unexpectedLeaveMatchEvent += OnUnexpectedLeaveMatch;
        NetworkManager.UnexpectedDisconnectEvent += OnUnexpectedDisconnect;
    }

    private void OnDestroy()
    {
        MatchManager.unexpectedLeaveMatchEvent -= OnUnexpectedLeaveMatch;
        NetworkManager.UnexpectedDisconnectEvent -= OnUnexpectedDisconnect;
    }

    private void OnUnexpectedLeaveMatch()
    {
        Open();
    }

    public void BackToMenu()
    {
        // The branches are tested in order. A joined online room opens the room window, and a
        // joined offline room opens the campaign window. The "Friends" lobby opens the rooms list,
        // and the "OnlineCampaign" lobby opens the campaign window. Any other state resets the
        // match mode to None and opens the main menu.
        if (PhotonNetwork.inRoom && PhotonNetwork.connectionStateDetailed == ClientState.Joined &&
            !PhotonNetwork.offlineMode)
        {
            RoomWindow.Instance.Open();
        }
        else if (PhotonNetwork.inRoom && PhotonNetwork.connectionStateDetailed == ClientState.Joined &&
                 PhotonNetwork.offlineMode)
        {
            CampaignWindow.Instance.Open();
        }
        else if (!PhotonNetwork.inRoom && PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby &&
                 PhotonNetwork.lobby.Name == "Friends")
        {
            RoomsListWindow.Instance.Open();
        }
        else if (!PhotonNetwork.inRoom && PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby &&
                 PhotonNetwork.lobby.Name == "OnlineCampaign")
        {
            CampaignWindow.Instance.Open();
        }
        else
        {
            ManagerBase<MatchSetupManager>.Instance.Mode = MatchSetupManager.GameMode.None;
            MenuWindow.Instance.Open();
        }
    }

    private void OnUnexpectedDisconnect()
    {
        // A disconnect in any other scene does not open this window.
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            Open();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackToMenu();
        }
    }
}
