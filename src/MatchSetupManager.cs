using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Holds the game mode and takes the player where it is played: the offline campaign room, the
/// online campaign lobby or the room of a level in it, or the friends lobby. It also keeps the
/// settings a new friends room is created with.
/// </summary>
public class MatchSetupManager : ManagerBase<MatchSetupManager>
{
    [Flags]
    public enum GameMode
    {
        None = 0,
        OfflineCampaign = 1 << 0,
        OnlineCampaign = 1 << 1,
        Arena1x1 = 1 << 2,
        FriendsCampaign = 1 << 3,
        FriendsArena = 1 << 4,
        FriendsArenaBet = 1 << 5,
        CampaignMask = OfflineCampaign | OnlineCampaign | FriendsCampaign,
        ArenaMask = Arena1x1 | FriendsArena | FriendsArenaBet,
        FriendsMask = FriendsCampaign | FriendsArena | FriendsArenaBet
    }

    /// <summary>
    /// The mode a level scene started on its own plays in (see GameStarterFromLevel); the menu
    /// sets it before every match.
    /// </summary>
    [SerializeField]
    private GameMode mode = GameMode.OfflineCampaign;

    [SerializeField]
    private int maxNumberOfMatches = 10;

    [SerializeField]
    private string friendsLevelOption = "Level1";

    /// <summary>
    /// The mode of the next friends room; the room's master changes it with the room's mode.
    /// </summary>
    public GameMode friendsGameModeOption = GameMode.FriendsCampaign;

    public GameMode Mode
    {
        get { return mode; }
        set { mode = value; }
    }

    /// <summary>
    /// The campaign mode last chosen, which the campaign window joins again when it opens. It is
    /// set when a join starts, so the campaign window, given back by the waiting window while the
    /// join runs, does not switch back to the other mode.
    /// </summary>
    public GameMode AutoMatchmakingGameMode { get; private set; } = GameMode.OfflineCampaign;

    public string FriendsLevelOption => friendsLevelOption;

    /// <summary>
    /// The lowest allowed level a guest of the next friends room needs.
    /// </summary>
    public int FriendsGuestFilterOption { get; set; } = 1;

    public int MaxNumberOfMatches => maxNumberOfMatches;

    protected override void OnInit()
    {
    }

    /// <summary>
    /// Switches to offline mode and enters its local room, unless already in it.
    /// </summary>
    public void JoinOfflineCampaignRoom(Action<bool> onJoinRoomResult)
    {
        Mode = GameMode.OfflineCampaign;
        AutoMatchmakingGameMode = Mode;

        if (PhotonNetwork.offlineMode && PhotonNetwork.inRoom)
        {
            OnJoinCampaignEnd(GameMode.OfflineCampaign, true, onJoinRoomResult);
            return;
        }

        NetworkManager.Instance.SwitchMultiplayer(NetworkManager.MultiplayerMode.Offline, switched =>
        {
            if (!switched || PhotonNetwork.inRoom)
            {
                OnJoinCampaignEnd(GameMode.OfflineCampaign, switched, onJoinRoomResult);
                return;
            }

            NetworkManager.Instance.CreateRoom(null, new RoomOptions(), TypedLobby.Default,
                created => OnJoinCampaignEnd(GameMode.OfflineCampaign, created, onJoinRoomResult));
        });
    }

    /// <summary>
    /// Goes online into the "OnlineCampaign" lobby and, unless joinLobbyOnly, into a room of the
    /// level there: an open one of this game version with a free place, or a new one. A room this
    /// client is in is left first.
    /// </summary>
    public void JoinOnlineCampaignRoom(string sceneName, bool joinLobbyOnly, Action<bool> onSwitchMultiplayerResult, Action<bool> onJoinResult)
    {
        Mode = GameMode.OnlineCampaign;
        AutoMatchmakingGameMode = Mode;

        if (PhotonNetwork.inRoom && !PhotonNetwork.offlineMode)
        {
            NetworkManager.Instance.LeftRoom(left =>
            {
                if (left)
                {
                    JoinOnlineCampaignRoom(sceneName, joinLobbyOnly, onSwitchMultiplayerResult, onJoinResult);
                }
                else
                {
                    onJoinResult?.Invoke(false);
                }
            });
            return;
        }

        NetworkManager.Instance.SwitchMultiplayer(NetworkManager.MultiplayerMode.Online, switched =>
        {
            onSwitchMultiplayerResult?.Invoke(switched);

            if (!switched)
            {
                onJoinResult?.Invoke(false);
                return;
            }

            NetworkManager.Instance.JoinLobby(Telranex.LobbyName.OnlineCampaign, joined =>
            {
                if (!joined || joinLobbyOnly)
                {
                    OnJoinCampaignEnd(GameMode.OnlineCampaign, joined, onJoinResult);
                    return;
                }

                JoinOnlineCampaignLevelRoom(sceneName,
                    success => OnJoinCampaignEnd(GameMode.OnlineCampaign, success, onJoinResult));
            });
        });
    }

    private void JoinOnlineCampaignLevelRoom(string sceneName, Action<bool> onJoinResult)
    {
        RoomInfo levelRoom = PhotonNetwork.GetRoomList().FirstOrDefault(roomInfo =>
            roomInfo.IsOpen && roomInfo.PlayerCount < roomInfo.MaxPlayers &&
            NetworkManager.Instance.GetCustomProperty<string>(roomInfo, "C0") == sceneName &&
            NetworkManager.Instance.GetCustomProperty<int>(roomInfo, "C1") == GameConfigManager.Instance.GameConnectVersion);

        if (levelRoom != null)
        {
            NetworkManager.Instance.JoinRoom(levelRoom.Name, onJoinResult);
            return;
        }

        // C0 (the level) and C1 (the game version) are listed in the lobby, where the campaign
        // window counts the players of a level and checks the version.
        RoomOptions roomOptions = new RoomOptions()
        {
            MaxPlayers = NetworkManager.Instance.MaxPlayers,
            CustomRoomProperties = new Hashtable
            {
                { "C0", sceneName },
                { "C1", GameConfigManager.Instance.GameConnectVersion }
            },
            CustomRoomPropertiesForLobby = new[] { "C0", "C1" }
        };
        NetworkManager.Instance.CreateRoom(null, roomOptions, new TypedLobby(Telranex.LobbyName.OnlineCampaign, LobbyType.SqlLobby), onJoinResult);
    }

    private void OnJoinCampaignEnd(GameMode campaignMode, bool success, Action<bool> onJoinResult)
    {
        if (success)
        {
            AutoMatchmakingGameMode = campaignMode;
        }

        onJoinResult?.Invoke(success);
    }

    /// <summary>
    /// Goes online and into the "Friends" lobby, where the friends rooms are listed.
    /// </summary>
    public void JoinFriendsLobby(Action<bool> onSwitchMultiplayerResult = null, Action<bool> onJoinLobbyResult = null)
    {
        NetworkManager.Instance.SwitchMultiplayer(NetworkManager.MultiplayerMode.Online, switched =>
        {
            onSwitchMultiplayerResult?.Invoke(switched);

            if (switched)
            {
                NetworkManager.Instance.JoinLobby(Telranex.LobbyName.Friends, onJoinLobbyResult);
            }
            else
            {
                onJoinLobbyResult?.Invoke(false);
            }
        });
    }

    /// <summary>
    /// A four-digit id that none of the given rooms has.
    /// </summary>
    public int GenerateFriendsRoomId(List<RoomInfo> rooms)
    {
        int roomId;
        do
        {
            roomId = Random.Range(1000, 10000);
        }
        while (rooms.Any(roomInfo => NetworkManager.Instance.GetCustomProperty<int>(roomInfo, "ROOM_ID") == roomId));

        return roomId;
    }

    /// <summary>
    /// The shown room name: the typed name followed by "(ID n)", e.g. "Golf (ID 1234)". An id
    /// already in the typed text is not added twice.
    /// </summary>
    public string CreateFriendsRoomName(string roomName, int roomId)
    {
        string id = string.Format("(ID {0})", roomId);
        return (CutIdFromRoomNameInputField(roomName, id) + " " + id).Trim();
    }

    /// <summary>
    /// The typed room name without its "(ID n)" part, for editing.
    /// </summary>
    public string CutIdFromRoomNameInputField(string roomName, string id)
    {
        return (roomName ?? "").Replace(id, "").Trim();
    }
}
