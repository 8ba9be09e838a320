using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Telranex;
using Telranex.Network;
using UnityEngine;

/// <summary>
/// The game's layer over PUN. It switches between offline and online play, runs the lobby and room
/// calls as operations with a callback, and relays PUN's callbacks as static events. It also carries
/// the room chat and kicks, publishes the player's ping, and after a lost connection rejoins the
/// room while the room still keeps the player.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class NetworkManager : Photon.PunBehaviour
{
    public enum JoinRoomType
    {
        Join,
        Create,
        Rejoin,
        Reconnect
    }

    public enum LeftRoomType
    {
        Expected,
        Unexpected
    }

    public enum MultiplayerMode
    {
        Offline,
        Online
    }

    /// <summary>
    /// A call to PUN. The start call returns false when PUN refuses it at once; otherwise
    /// NetworkManager ends the operation from PUN's callbacks.
    /// </summary>
    private class PunOperation : NetworkOperation
    {
        private readonly ID id;
        private readonly Func<bool> start;

        public PunOperation(ID id, Func<bool> start)
        {
            this.id = id;
            this.start = start;
        }

        public void End(bool success)
        {
            Complete(success);
        }

        protected override ID GetId()
        {
            return id;
        }

        protected override Type GetStartArgsType()
        {
            return typeof(DefaultStartArgs);
        }

        protected override void OnStart(DefaultStartArgs args)
        {
            if (!start())
            {
                Complete(false);
            }
        }
    }

    /// <summary>
    /// Every game version uses the same Photon game version. Rooms carry the game's connect
    /// version ("C1"), so the room list can hide rooms of other versions and offer an update.
    /// </summary>
    private const string PhotonGameVersion = "1";

    /// <summary>
    /// The scene view ID of the PhotonView that carries the chat and kick RPCs.
    /// </summary>
    private const int ViewId = 1;

    private const float PingUpdateSec = 3f;

    private static NetworkManager instance;

    [SerializeField] private byte maxPlayers = 8;

    [SerializeField] private int playerTTL = 60;

    private readonly List<NetworkOperation> operations = new List<NetworkOperation>();

    /// <summary>
    /// The room this client is in, kept until the events of leaving it are raised.
    /// </summary>
    private Room curRoom;

    private bool roomCreated;
    private bool connectionFailed;
    private float reconnectEndTime;
    private float nextPingTime;

    public static event Action<JoinRoomType> JoinRoomEvent;
    public static event Action<LeftRoomType> LeftedRoomEvent;
    public static event Action<NetworkOperation.ID> StartOperationEvent;
    public static event Action<NetworkOperation.ID, bool> EndOperationEvent;
    public static event Action SwitchMultiplayerEvent;
    public static event Action ReceiveRoomListUpdateEvent;
    public static event Action<PhotonPlayer> MasterSwitchedEvent;
    public static event Action<PhotonPlayer> KickPlayerEvent;
    public static event Action UnexpectedDisconnectEvent;
    public static event Action<PhotonPlayer, string> ReceiveChatTextMessageEvent;
    public static event Action<PhotonPlayer, int> ReceiveChatStickerMessageEvent;
    public static event Action<Dictionary<string, string>> ReceiveChatSystemMessageEvent;
    public static event Action<PhotonPlayer> PlayerDisconnectEvent;
    public static event Action<PhotonPlayer> playerConnectEvent;
    public static event Action<PhotonPlayer, Hashtable> playerPropsUpdateEvent;
    public static event Action ReconnectStartEvent;
    public static event Action<bool> ReconnectEndEvent;
    public static event Action joinLobbyEvent;
    public static event Action leftLobbyEvent;
    public static event Action ServerOverloadedEvent;

    public static NetworkManager Instance
    {
        get
        {
            // Lazy lookup for callers that run before Awake.
            if (instance == null)
            {
                instance = FindObjectOfType<NetworkManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// The IDs of the running operations OR'd together; None when idle.
    /// </summary>
    public NetworkOperation.ID Operation
    {
        get
        {
            return operations.Aggregate(NetworkOperation.ID.None, (ids, operation) => ids | operation.Id);
        }
    }

    public MultiplayerMode CurMultiplayerMode { get; private set; }

    public byte MaxPlayers => maxPlayers;

    /// <summary>
    /// Seconds a room of a running match keeps a disconnected player.
    /// </summary>
    public int PlayerTTL => playerTTL;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        photonView.viewID = ViewId;
    }

    /// <summary>
    /// Publishes the ping as the "PING" player property every few seconds while online.
    /// </summary>
    private void Update()
    {
        if (PhotonNetwork.connected && !PhotonNetwork.offlineMode && Time.realtimeSinceStartup >= nextPingTime)
        {
            nextPingTime = Time.realtimeSinceStartup + PingUpdateSec;
            SetCustomProperty(PhotonNetwork.player, "PING", PhotonNetwork.GetPing());
        }
    }

    #region Operations

    /// <summary>
    /// Offline play uses PUN's offline mode. Online play connects to the region chosen in the
    /// settings, or to the best region when none is chosen.
    /// </summary>
    public void SwitchMultiplayer(MultiplayerMode mode, Action<bool> onEnd)
    {
        // PUN refuses the offline mode while connected, so an online client disconnects first.
        if (mode == MultiplayerMode.Offline && !PhotonNetwork.offlineMode &&
            PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            Disconnect(success => SwitchMultiplayer(mode, onEnd));
            return;
        }

        CurMultiplayerMode = mode;
        PhotonNetwork.offlineMode = mode == MultiplayerMode.Offline;
        // Leaving the offline mode drops an offline room without a PUN callback.
        OnRoomLost(LeftRoomType.Expected);
        SwitchMultiplayerEvent?.Invoke();

        if (mode == MultiplayerMode.Online)
        {
            Connect(onEnd);
        }
        else
        {
            onEnd?.Invoke(true);
        }
    }

    public void Disconnect(Action<bool> onEnd)
    {
        if (!PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            onEnd?.Invoke(true);
            return;
        }

        Run(NetworkOperation.ID.Disconnect, () =>
        {
            PhotonNetwork.Disconnect();
            return true;
        }, onEnd);
    }

    /// <summary>
    /// Joins the SQL lobby of that name, going online first when not connected.
    /// </summary>
    public void JoinLobby(string lobbyName, Action<bool> onEnd)
    {
        if (!PhotonNetwork.connected || PhotonNetwork.offlineMode || (Operation & NetworkOperation.ID.Connecting) != 0)
        {
            SwitchMultiplayer(MultiplayerMode.Online, success =>
            {
                if (success)
                {
                    JoinLobby(lobbyName, onEnd);
                }
                else
                {
                    onEnd?.Invoke(false);
                }
            });
            return;
        }

        Run(NetworkOperation.ID.JoinLobby, () => PhotonNetwork.JoinLobby(new TypedLobby(lobbyName, LobbyType.SqlLobby)), onEnd);
    }

    public void LeftLobby(Action<bool> onEnd)
    {
        Run(NetworkOperation.ID.LeaveLobby, PhotonNetwork.LeaveLobby, onEnd);
    }

    public void CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, Action<bool> onEnd)
    {
        Run(NetworkOperation.ID.CreateGame, () => PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby), onEnd);
    }

    public void JoinRoom(string roomName, Action<bool> onEnd)
    {
        Run(NetworkOperation.ID.JoinGame, () => PhotonNetwork.JoinRoom(roomName), onEnd);
    }

    /// <summary>
    /// Succeeds only while the room still keeps this player as an inactive member.
    /// </summary>
    public void ReJoinRoom(string roomName, Action<bool> onEnd)
    {
        Run(NetworkOperation.ID.RejoinGame, () => PhotonNetwork.ReJoinRoom(roomName), onEnd);
    }

    /// <summary>
    /// Online, the operation ends once the client is back on the master server (and in its lobby),
    /// so that the callback can join a lobby or a room at once.
    /// </summary>
    public void LeftRoom(Action<bool> onEnd)
    {
        Run(NetworkOperation.ID.LeaveRoom, PhotonNetwork.LeaveRoom, onEnd);
    }

    private void Connect(Action<bool> onEnd)
    {
        bool connecting = (Operation & NetworkOperation.ID.Connecting) != 0;
        if (PhotonNetwork.connected && !connecting)
        {
            onEnd?.Invoke(true);
            return;
        }

        // A request made while connecting waits for the running connection.
        CloudRegionCode region = ManagerBase<SettingsManager>.Instance.CurCloudRegion;
        Run(NetworkOperation.ID.Connecting, () => connecting || (region == CloudRegionCode.none
            ? PhotonNetwork.ConnectToBestCloudServer(PhotonGameVersion)
            : PhotonNetwork.ConnectToRegion(region, PhotonGameVersion)), onEnd);
    }

    private void Run(NetworkOperation.ID id, Func<bool> start, Action<bool> onEnd)
    {
        var operation = new PunOperation(id, start);
        operations.Add(operation);
        StartOperationEvent?.Invoke(id);
        operation.Start(new DefaultStartArgs(), success =>
        {
            // The caller's callback runs before the end is announced, so an operation it starts in
            // turn keeps the waiting screen up, and a window it opens is not covered again.
            operations.Remove(operation);
            onEnd?.Invoke(success);
            EndOperationEvent?.Invoke(id, success);
        });
    }

    private void End(NetworkOperation.ID mask, bool success)
    {
        foreach (var operation in operations.OfType<PunOperation>().Where(x => (x.Id & mask) != 0).ToList())
        {
            operation.End(success);
        }
    }

    /// <summary>
    /// Raises the events of leaving a room once the room this client was in is gone.
    /// </summary>
    private void OnRoomLost(LeftRoomType leftRoomType)
    {
        if (curRoom != null && !PhotonNetwork.inRoom)
        {
            curRoom = null;
            LeftedRoomEvent?.Invoke(leftRoomType);
            NetworkOperationHelper.RaiseLeftRoom();
        }
    }

    #endregion

    #region Kick and chat

    /// <summary>
    /// Called by the master: every client hears of the kick, the kicked client leaves the room, and
    /// the master closes its connection to the room.
    /// </summary>
    public void Kick(PhotonPlayer player)
    {
        photonView.RPC("ReceiveKick", PhotonTargets.All, player.ID);
        PhotonNetwork.CloseConnection(player);
    }

    public void SendChatTextMessage(string message)
    {
        photonView.RPC("ReceiveChatTextMessage", PhotonTargets.All, message);
    }

    public void SendChatStickerMessage(int stickerIndex)
    {
        photonView.RPC("ReceiveChatStickerMessage", PhotonTargets.All, stickerIndex);
    }

    public void SendChatSystemMessage(Dictionary<string, string> message)
    {
        photonView.RPC("ReceiveChatSystemMessage", PhotonTargets.All, message);
    }

    [PunRPC]
    private void ReceiveKick(int playerId)
    {
        PhotonPlayer player = PhotonPlayer.Find(playerId);
        KickPlayerEvent?.Invoke(player);
        if (player == PhotonNetwork.player)
        {
            LeftRoom(null);
        }
    }

    [PunRPC]
    private void ReceiveChatTextMessage(string message, PhotonMessageInfo info)
    {
        ReceiveChatTextMessageEvent?.Invoke(info.sender, message);
    }

    [PunRPC]
    private void ReceiveChatStickerMessage(int stickerIndex, PhotonMessageInfo info)
    {
        ReceiveChatStickerMessageEvent?.Invoke(info.sender, stickerIndex);
    }

    [PunRPC]
    private void ReceiveChatSystemMessage(Dictionary<string, string> message)
    {
        ReceiveChatSystemMessageEvent?.Invoke(message);
    }

    #endregion

    #region Custom properties

    /// <summary>
    /// A null value removes the property.
    /// </summary>
    public void SetCustomProperty(PhotonPlayer player, string key, object value)
    {
        player.SetCustomProperty(key, value);
    }

    /// <summary>
    /// A null value removes the property.
    /// </summary>
    public void SetCustomProperty(Room room, string key, object value)
    {
        room.SetCustomProperty(key, value);
    }

    public void SetCustomProperties(PhotonPlayer player, Hashtable properties)
    {
        player.SetCustomProperties(properties);
    }

    /// <summary>
    /// The default of T when the room has no such property.
    /// </summary>
    public T GetCustomProperty<T>(RoomInfo room, string key)
    {
        return ContainsCustomProperty(room, key) ? (T)room.CustomProperties[key] : default(T);
    }

    public bool ContainsCustomProperty(RoomInfo room, string key)
    {
        return room.CustomProperties.ContainsKey(key);
    }

    /// <summary>
    /// The name the players gave the room, else its Photon name.
    /// </summary>
    public string GetDisplayedRoomName(RoomInfo room)
    {
        return ContainsCustomProperty(room, "ROOM_NAME") ? GetCustomProperty<string>(room, "ROOM_NAME") : room.Name;
    }

    public void SetDisplayedRoomName(string roomName)
    {
        SetCustomProperty(PhotonNetwork.room, "ROOM_NAME", roomName);
    }

    /// <summary>
    /// The room password as the lobby sees it in "ROOM_PASS": a PBKDF2 hash salted with the room's id,
    /// never the text, which only the room's own "ROOM_PASS_TEXT" holds.
    /// </summary>
    public string HashRoomPass(int roomId, string pass)
    {
        using (var kdf = new System.Security.Cryptography.Rfc2898DeriveBytes(pass, System.Text.Encoding.UTF8.GetBytes("ROOM_PASS" + roomId), 10000, System.Security.Cryptography.HashAlgorithmName.SHA256))
        {
            return Convert.ToBase64String(kdf.GetBytes(32));
        }
    }

    #endregion

    #region PUN callbacks

    public override void OnConnectedToMaster()
    {
        End(NetworkOperation.ID.Connecting | NetworkOperation.ID.LeaveRoom, true);
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        End(NetworkOperation.ID.Connecting, false);
    }

    public override void OnPhotonMaxCccuReached()
    {
        ServerOverloadedEvent?.Invoke();
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        connectionFailed = true;
        UnexpectedDisconnectEvent?.Invoke();
    }

    /// <summary>
    /// After a lost connection in a room that keeps disconnected players, the client reconnects
    /// and rejoins, trying again until the room would have dropped it.
    /// </summary>
    public override void OnDisconnectedFromPhoton()
    {
        Room lostRoom = curRoom;
        bool unexpected = connectionFailed;
        bool requested = (Operation & NetworkOperation.ID.Disconnect) != 0;
        connectionFailed = false;

        OnRoomLost(unexpected ? LeftRoomType.Unexpected : LeftRoomType.Expected);
        End(~(NetworkOperation.ID.Disconnect | NetworkOperation.ID.Reconnect), false);
        End(NetworkOperation.ID.Disconnect, true);

        if ((Operation & NetworkOperation.ID.Reconnect) != 0)
        {
            if (requested || Time.realtimeSinceStartup >= reconnectEndTime || !PhotonNetwork.ReconnectAndRejoin())
            {
                End(NetworkOperation.ID.Reconnect, false);
            }
        }
        else if (unexpected && lostRoom != null && lostRoom.PlayerTtl > 0)
        {
            reconnectEndTime = Time.realtimeSinceStartup + lostRoom.PlayerTtl / 1000f;
            ReconnectStartEvent?.Invoke();
            Run(NetworkOperation.ID.Reconnect, PhotonNetwork.ReconnectAndRejoin, success => ReconnectEndEvent?.Invoke(success));
        }
    }

    public override void OnJoinedLobby()
    {
        joinLobbyEvent?.Invoke();
        End(NetworkOperation.ID.Connecting | NetworkOperation.ID.JoinLobby | NetworkOperation.ID.LeaveRoom, true);
    }

    public override void OnLeftLobby()
    {
        leftLobbyEvent?.Invoke();
        End(NetworkOperation.ID.LeaveLobby, true);
    }

    public override void OnReceivedRoomListUpdate()
    {
        ReceiveRoomListUpdateEvent?.Invoke();
    }

    public override void OnCreatedRoom()
    {
        roomCreated = true;
    }

    public override void OnJoinedRoom()
    {
        curRoom = PhotonNetwork.room;
        JoinRoomType joinType = (Operation & NetworkOperation.ID.Reconnect) != 0 ? JoinRoomType.Reconnect
            : (Operation & NetworkOperation.ID.RejoinGame) != 0 ? JoinRoomType.Rejoin
            : roomCreated ? JoinRoomType.Create
            : JoinRoomType.Join;
        roomCreated = false;

        JoinRoomEvent?.Invoke(joinType);
        End(NetworkOperation.ID.JoinOrCreateOperationMask | NetworkOperation.ID.Reconnect, true);
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        End(NetworkOperation.ID.CreateGame, false);
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        End(NetworkOperation.ID.JoinGame | NetworkOperation.ID.RejoinGame | NetworkOperation.ID.Reconnect, false);
    }

    /// <summary>
    /// Online, the client still returns to the master server, where the leave operation ends.
    /// </summary>
    public override void OnLeftRoom()
    {
        OnRoomLost(LeftRoomType.Expected);
        if (PhotonNetwork.offlineMode)
        {
            End(NetworkOperation.ID.LeaveRoom, true);
        }
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        MasterSwitchedEvent?.Invoke(newMasterClient);
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        playerConnectEvent?.Invoke(newPlayer);
        NetworkOperationHelper.RaisePlayerConnected(newPlayer);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        PlayerDisconnectEvent?.Invoke(otherPlayer);
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        playerPropsUpdateEvent?.Invoke((PhotonPlayer)playerAndUpdatedProps[0], (Hashtable)playerAndUpdatedProps[1]);
    }

    #endregion
}
