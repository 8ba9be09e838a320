using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the roles in the room. A client plays, or observes a friends match that was already
/// running when it joined, until that match ends. In a room each client publishes its own role as
/// the "IS_PLAYER" player property (true while playing, absent while observing).
/// </summary>
public class RoleManager : ManagerBase<RoleManager>
{
    public enum PlayerRole
    {
        Playing,
        Observing
    }

    public static event Action<PlayerRole> ChangePlayerRoleEvent;
    public static event Action updateClientsListEvent;

    /// <summary>
    /// The local player's role.
    /// </summary>
    public PlayerRole CurPlayerRole { get; private set; }

    /// <summary>
    /// Everyone in the room, inactive clients included; empty outside a room.
    /// </summary>
    public List<PhotonPlayer> Clients => PhotonNetwork.inRoom ? PhotonNetwork.playerList.ToList() : new List<PhotonPlayer>();

    /// <summary>
    /// The clients that play.
    /// </summary>
    public IEnumerable<PhotonPlayer> Players => Clients.Where(IsPlayer);

    public bool IsPlayer(PhotonPlayer player)
    {
        return player.CustomProperties.ContainsKey("IS_PLAYER");
    }

    protected override void OnInit()
    {
        NetworkManager.JoinRoomEvent += OnJoinRoom;
        NetworkManager.LeftedRoomEvent += OnLeftedRoom;
        NetworkManager.playerConnectEvent += OnPlayerConnect;
        NetworkManager.PlayerDisconnectEvent += OnPlayerDisconnect;
        MatchManager.ChangeStateEvent += OnMatchManagerChangeState;
    }

    private void OnDestroy()
    {
        NetworkManager.JoinRoomEvent -= OnJoinRoom;
        NetworkManager.LeftedRoomEvent -= OnLeftedRoom;
        NetworkManager.playerConnectEvent -= OnPlayerConnect;
        NetworkManager.PlayerDisconnectEvent -= OnPlayerDisconnect;
        MatchManager.ChangeStateEvent -= OnMatchManagerChangeState;
    }

    private void OnJoinRoom(NetworkManager.JoinRoomType joinType)
    {
        if (joinType == NetworkManager.JoinRoomType.Rejoin || joinType == NetworkManager.JoinRoomType.Reconnect)
        {
            // The room kept this client's role while it was away.
            SetRole(IsPlayer(PhotonNetwork.player) ? PlayerRole.Playing : PlayerRole.Observing);
        }
        else
        {
            // Offline, in the campaign and in a friends room before its match, the player plays.
            bool friendsMatchRunning = joinType == NetworkManager.JoinRoomType.Join &&
                NetworkManager.Instance.ContainsCustomProperty(PhotonNetwork.room, "GAME_STARTED") &&
                (NetworkManager.Instance.GetCustomProperty<MatchSetupManager.GameMode>(PhotonNetwork.room, "GAME_MODE") & MatchSetupManager.GameMode.FriendsMask) != 0;
            SetRole(friendsMatchRunning ? PlayerRole.Observing : PlayerRole.Playing);
        }

        updateClientsListEvent?.Invoke();
    }

    private void OnLeftedRoom(NetworkManager.LeftRoomType leftRoomType)
    {
        // After a lost connection the role is kept for the reconnect. Otherwise the property is
        // dropped, so that the next room does not see the player in an old role before it decides.
        if (leftRoomType == NetworkManager.LeftRoomType.Expected)
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_PLAYER", null);
            ChangeRole(PlayerRole.Playing);
        }

        updateClientsListEvent?.Invoke();
    }

    private void OnPlayerConnect(PhotonPlayer player)
    {
        updateClientsListEvent?.Invoke();
    }

    private void OnPlayerDisconnect(PhotonPlayer player)
    {
        updateClientsListEvent?.Invoke();
    }

    /// <summary>
    /// An observer plays from the end of the match it watched: between matches or back in the room.
    /// </summary>
    private void OnMatchManagerChangeState(MatchManager.State prevState, MatchManager.State curState)
    {
        if (CurPlayerRole == PlayerRole.Observing &&
            (curState == MatchManager.State.NextMatchAttempt || curState == MatchManager.State.InMenu))
        {
            SetRole(PlayerRole.Playing);
        }
    }

    private void SetRole(PlayerRole role)
    {
        if (IsPlayer(PhotonNetwork.player) != (role == PlayerRole.Playing))
        {
            NetworkManager.Instance.SetCustomProperty(PhotonNetwork.player, "IS_PLAYER", role == PlayerRole.Playing ? (object)true : null);
        }

        ChangeRole(role);
    }

    private void ChangeRole(PlayerRole role)
    {
        if (CurPlayerRole != role)
        {
            CurPlayerRole = role;
            ChangePlayerRoleEvent?.Invoke(role);
        }
    }
}
