/*
 * Opens this window when the network layer reports that the local player was kicked, after
 * clearing the match mode and the player's ready and room-skill properties. Escape or the back
 * action opens the room list window.
 */
using UnityEngine;

public class KickedFromRoomWindow : Window
{
    public static KickedFromRoomWindow Instance { get; private set; }

    protected override void OnInit()
    {
        // Guards against subscribing twice if OnInit runs again on the same instance.
        if (Instance == this) return;

        Instance = this;

        NetworkManager.KickPlayerEvent += OnKickPlayer;
    }

    private void OnDestroy()
    {
        NetworkManager.KickPlayerEvent -= OnKickPlayer;
    }

    private void OnKickPlayer(PhotonPlayer kickedPlayer)
    {
        // The event arrives for any kicked player, and only the local one reacts.
        if (PhotonNetwork.player == kickedPlayer)
        {
            ManagerBase<MatchSetupManager>.Instance.Mode = MatchSetupManager.GameMode.None;
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "READY_TO_START", null);
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "CURRENT_ROOM_SKILL", null);
            Open();
        }
    }

    public void BackToRoomListWindow()
    {
        RoomsListWindow.Instance.Open();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackToRoomListWindow();
        }
    }
}
