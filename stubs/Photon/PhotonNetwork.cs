// Stand-in for PUN classic's PhotonNetwork: this process as one client of the in-memory PhotonCloud; results arrive on a later frame as callbacks to every MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using CloudRoom = PhotonCloud.CloudRoom;
using Member = PhotonCloud.Member;

public static class PhotonNetwork
{
    static readonly List<(int frame, Action action)> queue = new List<(int, Action)>();
    static readonly List<RoomInfo> roomList = new List<RoomInfo>();
    static readonly List<GameObject> instantiated = new List<GameObject>();
    static readonly string userId = PhotonCloud.NewUserId();
    static ClientState state = ClientState.PeerCreated;
    static bool offline, linkUp, everConnected, inLobby, listUpdateQueued;
    static CloudRegionCode region = CloudRegionCode.none;
    static string lastRoomName;
    static int lastViewId;
    static TypedLobby currentLobby = TypedLobby.Default;
    static Room currentRoom;
    internal static CloudRegionCode lastRegion = CloudRegionCode.none;
    internal static Member LocalMember;
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, "");
    public static bool autoJoinLobby { get; set; } = true;
    public static bool isMessageQueueRunning { get; set; } = true;
    public static bool connected => offline || linkUp;

    public static ConnectionState connectionState =>
        offline ? ConnectionState.Connected
        : state == ClientState.Disconnecting ? ConnectionState.Disconnecting
        : linkUp ? ConnectionState.Connected
        : state == ClientState.ConnectingToNameServer || state == ClientState.ConnectingToMasterserver ? ConnectionState.Connecting
        : ConnectionState.Disconnected;

    public static ClientState connectionStateDetailed =>
        offline ? (currentRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster) : state;

    public static bool offlineMode
    {
        get => offline;
        set
        {
            if (value && connected && !offline)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
            }
            else if (value != offline)
            {
                LeaveRoomLocally();
                offline = value;
                if (value)
                {
                    Send("OnConnectedToMaster");
                }
            }
        }
    }

    public static string playerName
    {
        get => player.NickName;
        set => player.NickName = value;
    }

    public static bool isMasterClient => offline || currentRoom != null && currentRoom.MasterClientId == player.ID;
    public static PhotonPlayer masterClient => offline ? player : currentRoom == null ? null : PhotonPlayer.Find(currentRoom.MasterClientId);
    public static bool inRoom => connectionStateDetailed == ClientState.Joined;
    public static bool insideLobby => !offline && inLobby;
    public static TypedLobby lobby => currentLobby;
    public static Room room => currentRoom;
    public static PhotonPlayer[] playerList => currentRoom?.players.ToArray() ?? new PhotonPlayer[0];
    public static PhotonPlayer[] otherPlayers => playerList.Where(p => !p.IsLocal).ToArray();
    public static int countOfPlayersInRooms => linkUp ? PhotonCloud.InRegion(region).Sum(r => r.members.Count(m => !m.IsInactive)) : 0;

    // The cloud's clock: an unsigned 32-bit millisecond timestamp from a fixed start, the same for every client, in seconds.
    public static double time =>
        offline ? Time.time : everConnected ? (uint)(1000000L + (long)(Time.realtimeSinceStartupAsDouble * 1000.0)) / 1000.0 : 0.0;

    public static int GetPing() => PhotonCloud.Ping;
    public static RoomInfo[] GetRoomList() => insideLobby ? roomList.ToArray() : new RoomInfo[0];

    /// <summary>
    /// Does nothing here; PUN classic sends its queued outgoing operations to the server at once.
    /// </summary>
    public static void SendOutgoingCommands()
    {
    }

    // ---- connection: one step per frame (link, then authentication on the master server) ----

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) => Connect(region, false, null);
    /// <summary>
    /// Both connect calls ignore gameVersion, which in PUN classic keeps clients of different
    /// versions apart. No regions are pinged: the best region is the stored preference, or eu if
    /// none is stored.
    /// </summary>
    public static bool ConnectToBestCloudServer(string gameVersion) => Connect(CloudRegionCode.none, true, null);
    public static bool Reconnect() => lastRegion != CloudRegionCode.none && Connect(lastRegion, false, null);

    public static bool ReconnectAndRejoin() =>
        lastRegion != CloudRegionCode.none && lastRoomName != null && Connect(lastRegion, false, () => Rejoin(lastRoomName, true));

    static bool Connect(CloudRegionCode target, bool best, Action onMaster)
    {
        if (offline)
        {
            Debug.LogWarning("Connecting disabled the offline mode. No longer offline.");
            offlineMode = false;
        }
        if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
        {
            Debug.LogWarning("Connect failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        state = best ? ClientState.ConnectingToNameServer : ClientState.ConnectingToMasterserver;
        Later(() =>
        {
            linkUp = everConnected = true;
            Send("OnConnectedToPhoton");
            if (best && PhotonHandler.BestRegionCodeInPreferences == CloudRegionCode.none)
            {
                PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.eu;
            }
            target = best ? PhotonHandler.BestRegionCodeInPreferences : target;
            state = ClientState.Authenticating;
            Later(() =>
            {
                if (PhotonCloud.MaxCcuReached)
                {
                    linkUp = false;
                    state = ClientState.Disconnected;
                    Send("OnPhotonMaxCccuReached");
                    Send("OnDisconnectedFromPhoton");
                    return;
                }
                region = lastRegion = target;
                (onMaster ?? ToMaster)();
            });
        });
        return true;
    }

    // On the master server PUN joins the current lobby if autoJoinLobby, else sends OnConnectedToMaster.
    static void ToMaster()
    {
        state = ClientState.ConnectedToMaster;
        if (autoJoinLobby)
        {
            JoinLobbyNow(currentLobby);
        }
        else
        {
            Send("OnConnectedToMaster");
        }
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offlineMode = false;
            state = ClientState.Disconnected;
            Send("OnDisconnectedFromPhoton");
        }
        else if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
        {
            state = ClientState.Disconnecting;
            Later(() => GoDisconnected(null));
        }
    }

    // The server loses this client at once (PhotonCloud.DropConnection); the client notices on the next frame.
    internal static void Drop(DisconnectCause cause)
    {
        if (!offline && linkUp)
        {
            if (LocalMember != null)
            {
                PhotonCloud.Leave(LocalMember, true);
            }
            Later(() => GoDisconnected(cause));
        }
    }

    // In a room, a disconnect leaves this client inactive for PlayerTtl (gone at once if 0); events still pending are dropped.
    static void GoDisconnected(DisconnectCause? cause)
    {
        queue.Clear();
        if (LocalMember != null)
        {
            PhotonCloud.Leave(LocalMember, true);
        }
        LeaveRoomLocally();
        inLobby = linkUp = listUpdateQueued = false;
        roomList.Clear();
        region = CloudRegionCode.none;
        state = ClientState.Disconnected;
        if (cause != null)
        {
            Send("OnConnectionFail", cause.Value);
        }
        Send("OnDisconnectedFromPhoton");
    }

    // The kicked client disconnects, so it stays inactive for PlayerTtl as any disconnected client.
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        Member member = isMasterClient ? currentRoom?.cloud?.members.FirstOrDefault(m => m.ActorId == kickPlayer?.ID && !m.IsThisClient) : null;
        if (member == null)
        {
            Debug.LogError("CloseConnection: Only the masterclient can kick another player of the room.");
            return false;
        }
        // The member is taken out of the cloud room at once; PUN classic instead sends the target
        // client an event that makes it disconnect.
        PhotonCloud.Leave(member, true);
        return true;
    }

    // ---- lobbies ----

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (offline || state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby)
        {
            return false;
        }
        TypedLobby target = currentLobby = typedLobby ?? TypedLobby.Default;
        Later(() =>
        {
            if (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby)
            {
                JoinLobbyNow(target);
            }
        });
        return true;
    }

    static void JoinLobbyNow(TypedLobby target)
    {
        currentLobby = target;
        inLobby = true;
        state = ClientState.JoinedLobby;
        roomList.Clear();
        RefreshRoomList();
        Send("OnJoinedLobby");
        Send("OnReceivedRoomListUpdate");
    }

    public static bool LeaveLobby()
    {
        if (!insideLobby || state != ClientState.JoinedLobby)
        {
            return false;
        }
        Later(() =>
        {
            if (inLobby && state == ClientState.JoinedLobby)
            {
                inLobby = false;
                roomList.Clear();
                state = ClientState.ConnectedToMaster;
                Send("OnLeftLobby");
            }
        });
        return true;
    }

    internal static void QueueRoomListUpdate()
    {
        if (!listUpdateQueued)
        {
            listUpdateQueued = true;
            Later(() =>
            {
                listUpdateQueued = false;
                if (inLobby)
                {
                    RefreshRoomList();
                    Send("OnReceivedRoomListUpdate");
                }
            });
        }
    }

    // The cached list keeps its RoomInfo objects; a room gone from the lobby is marked removedFromList and dropped.
    static void RefreshRoomList()
    {
        List<CloudRoom> listed = PhotonCloud.Listed(region, currentLobby).ToList();
        foreach (RoomInfo gone in roomList.Where(i => listed.All(r => r.Name != i.Name)).ToArray())
        {
            gone.removedFromList = true;
            roomList.Remove(gone);
        }
        foreach (CloudRoom r in listed)
        {
            RoomInfo info = roomList.FirstOrDefault(i => i.Name == r.Name);
            if (info == null)
            {
                roomList.Add(info = new RoomInfo(r.Name));
            }
            (info.maxPlayers, info.isOpen, info.isVisible, info.listedPlayerCount) = (r.MaxPlayers, r.IsOpen, r.IsVisible, r.members.Count);
            info.CustomProperties.Clear();
            PhotonCloud.Merge(info.CustomProperties, PhotonCloud.LobbyProperties(r));
        }
    }

    // ---- rooms: Joining at once, the result on the next frame (on failure back on the master server or in the lobby) ----

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        RoomOptions options = Snapshot(roomOptions);
        TypedLobby target = typedLobby ?? (inLobby ? currentLobby : TypedLobby.Default);
        return offline ? EnterOfflineRoom(roomName ?? PhotonCloud.NewRoomName(), options)
            : Operation("CreateRoom", join => Create(roomName ?? PhotonCloud.NewRoomName(), options, target, join));
    }

    public static bool JoinRoom(string roomName) =>
        offline ? EnterOfflineRoom(roomName, new RoomOptions())
        : Operation("JoinRoom", join => Join(PhotonCloud.Find(region, roomName), join, "OnPhotonJoinRoomFailed"));

    public static bool ReJoinRoom(string roomName) => !offline && Operation("ReJoinRoom", join => Rejoin(roomName, false));

    public static bool LeaveRoom()
    {
        if (offline && currentRoom != null)
        {
            LeaveRoomLocally();
            Send("OnLeftRoom");
            return true;
        }
        if (offline || state != ClientState.Joined)
        {
            Debug.LogWarning("LeaveRoom() failed: not in a room. Current state: " + connectionStateDetailed);
            return false;
        }
        state = ClientState.Leaving;
        Later(() =>
        {
            if (LocalMember != null)
            {
                PhotonCloud.Leave(LocalMember, false);
            }
            LeaveRoomLocally();
            state = ClientState.ConnectingToMasterserver;
            Send("OnLeftRoom");
            Later(ToMaster);
        });
        return true;
    }

    static bool OnMaster(string operation)
    {
        bool ready = state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby;
        if (!ready)
        {
            Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        }
        return ready;
    }

    static bool Operation(string name, Action<(string nick, Hashtable props)> run)
    {
        if (!OnMaster(name))
        {
            return false;
        }
        ClientState before = state;
        state = ClientState.Joining;
        var join = (player.NickName, new Hashtable(player.CustomProperties));
        Later(() =>
        {
            state = before;
            run(join);
        });
        return true;
    }

    static void Create(string name, RoomOptions options, TypedLobby target, (string nick, Hashtable props) join)
    {
        if (PhotonCloud.Find(region, name) != null)
        {
            Fail("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist.");
        }
        else
        {
            Enter(PhotonCloud.AddMember(PhotonCloud.NewRoom(region, name, options, target), join.nick, userId, join.props, true), true);
        }
    }

    static void Join(CloudRoom target, (string nick, Hashtable props) join, string failCallback)
    {
        (int code, string message) = PhotonCloud.CanJoin(target, userId);
        if (code != 0)
        {
            Fail(failCallback, code, message);
        }
        else
        {
            Enter(PhotonCloud.AddMember(target, join.nick, userId, join.props, true), false);
        }
    }

    // Only while this user is still an inactive member of the room (within its PlayerTtl); after ReconnectAndRejoin a failure goes to the master.
    static void Rejoin(string roomName, bool afterReconnect)
    {
        CloudRoom target = PhotonCloud.Find(region, roomName);
        Member member = target?.members.FirstOrDefault(m => m.IsThisClient && m.UserId == userId && m.IsInactive);
        if (member != null)
        {
            PhotonCloud.Activated(member);
            Enter(member, false);
            return;
        }
        if (target == null)
        {
            Fail("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
        }
        else
        {
            Fail("OnPhotonJoinRoomFailed", 32748, "This user is no inactive member of the room: can't rejoin.");
        }
        if (afterReconnect)
        {
            ToMaster();
        }
    }

    static void Fail(string callback, int code, string message)
    {
        Debug.LogWarning(callback + ": " + code + " " + message);
        Send(callback, new object[] { (short)code, message });
    }

    // This client is in the room: a copy of its state and players, then OnCreatedRoom (if created) and OnJoinedRoom.
    static void Enter(Member member, bool created)
    {
        CloudRoom cloudRoom = member.Room;
        currentRoom = new Room(cloudRoom.Name, cloudRoom.Options(), cloudRoom) { MasterClientId = cloudRoom.MasterClientId };
        player.ID = member.ActorId;
        player.CustomProperties.Clear();
        PhotonCloud.Merge(player.CustomProperties, member.props);
        currentRoom.players.AddRange(cloudRoom.members.Select(m =>
            m == member ? player : new PhotonPlayer(false, m.ActorId, m.NickName, new Hashtable(m.props)) { IsInactive = m.IsInactive }));
        LocalMember = member;
        lastRoomName = cloudRoom.Name;
        lastViewId = 0;
        inLobby = false;
        roomList.Clear();
        state = ClientState.Joined;
        if (created)
        {
            Send("OnCreatedRoom");
        }
        Send("OnJoinedRoom");
    }

    // Offline rooms exist only here and are entered at once, as PUN does.
    static bool EnterOfflineRoom(string name, RoomOptions options)
    {
        if (currentRoom != null)
        {
            Debug.LogError("In offline mode you still have to leave a room to enter another.");
            return false;
        }
        currentRoom = new Room(name, options, null) { MasterClientId = 1 };
        player.ID = 1;
        currentRoom.players.Add(player);
        lastViewId = 0;
        Send("OnCreatedRoom");
        Send("OnJoinedRoom");
        return true;
    }

    // Leaving a room destroys the networked objects this client instantiated (CleanupCacheOnLeave); the player keeps its properties.
    static void LeaveRoomLocally()
    {
        if (currentRoom?.cleanupCacheOnLeave == true)
        {
            instantiated.Where(go => go != null).ToList().ForEach(UnityEngine.Object.Destroy);
        }
        instantiated.Clear();
        prefabNames.Clear();
        currentRoom = null;
        LocalMember = null;
        player.ID = -1;
    }

    static RoomOptions Snapshot(RoomOptions o) => o == null ? new RoomOptions() : new RoomOptions
    {
        MaxPlayers = o.MaxPlayers,
        IsVisible = o.IsVisible,
        IsOpen = o.IsOpen,
        PlayerTtl = o.PlayerTtl,
        EmptyRoomTtl = o.EmptyRoomTtl,
        CleanupCacheOnLeave = o.CleanupCacheOnLeave,
        CustomRoomProperties = o.CustomRoomProperties == null ? null : new Hashtable(o.CustomRoomProperties),
        CustomRoomPropertiesForLobby = o.CustomRoomPropertiesForLobby?.ToArray()
    };

    // ---- events from the other clients of the room (each checks that this client is still in that room) ----

    static PhotonPlayer PlayerIn(CloudRoom from, int id) => currentRoom?.cloud == from ? currentRoom.players.FirstOrDefault(p => p.ID == id) : null;

    internal static void OnPlayerJoined(CloudRoom from, int id, string nickName, Hashtable props, int masterId)
    {
        if (currentRoom?.cloud == from)
        {
            var joined = new PhotonPlayer(false, id, nickName, props);
            currentRoom.players.Add(joined);
            SwitchMaster(masterId);
            Send("OnPhotonPlayerConnected", joined);
        }
    }

    // The new master is known before the leaving player is dropped, so OnMasterClientSwitched comes first.
    internal static void OnPlayerLeft(CloudRoom from, int id, bool becameInactive, int masterId)
    {
        PhotonPlayer left = PlayerIn(from, id);
        if (left != null)
        {
            SwitchMaster(masterId);
            left.IsInactive = becameInactive;
            if (!becameInactive)
            {
                currentRoom.players.Remove(left);
            }
            Send(becameInactive ? "OnPhotonPlayerActivityChanged" : "OnPhotonPlayerDisconnected", left);
        }
    }

    static void SwitchMaster(int masterId)
    {
        if (currentRoom.MasterClientId != masterId)
        {
            currentRoom.MasterClientId = masterId;
            PhotonPlayer master = PhotonPlayer.Find(masterId);
            if (master != null)
            {
                Send("OnMasterClientSwitched", master);
            }
        }
    }

    internal static void OnPlayerProps(CloudRoom from, int id, Hashtable props)
    {
        PhotonPlayer target = PlayerIn(from, id);
        if (target != null)
        {
            PhotonCloud.Merge(target.CustomProperties, props);
            Send("OnPhotonPlayerPropertiesChanged", new object[] { target, props });
        }
    }

    internal static void OnRoomProps(CloudRoom from, Hashtable props)
    {
        if (currentRoom?.cloud == from)
        {
            PhotonCloud.Merge(currentRoom.CustomProperties, props);
            Send("OnPhotonCustomRoomPropertiesChanged", props);
        }
    }

    internal static void OnRemoteRpc(CloudRoom from, int senderId, int viewId, string methodName, object[] parameters)
    {
        PhotonView view = currentRoom?.cloud != from ? null : UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewId);
        if (view != null)
        {
            view.ExecuteRpc(methodName, parameters, new PhotonMessageInfo(PhotonPlayer.Find(senderId), time, view));
        }
        else if (currentRoom?.cloud == from)
        {
            Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!");
        }
    }

    // ---- networked objects and levels ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        // group is unused here; PUN classic puts the new object's views in that interest group.
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        PhotonView[] views = prefab == null ? new PhotonView[0] : prefab.GetComponentsInChildren<PhotonView>(true);
        if (!connected || currentRoom == null || views.Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + (views.Length == 0
                ? ". Verify the Prefab is in a Resources folder and has a PhotonView."
                : ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed));
            return null;
        }
        // The prefab's views carry the new IDs while it is copied, so the copy's Awake already sees its viewID and owner.
        int[] saved = views.Select(v => v.viewID).ToArray();
        foreach (PhotonView view in views)
        {
            view.viewID = player.ID * 1000 + ++lastViewId;
        }
        try
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            instantiated.Add(go);
            prefabNames[go] = prefabName;
            ToOthers(null, new PhotonCloud.Message("Instantiate", views[0].viewID, prefabName, null));
            return go;
        }
        finally
        {
            for (int i = 0; i < views.Length; i++)
            {
                views[i].viewID = saved[i];
            }
        }
    }

    public static void Destroy(PhotonView targetView) => Destroy(targetView == null ? null : targetView.gameObject);

    public static void Destroy(GameObject targetGo)
    {
        PhotonView view = targetGo == null ? null : targetGo.GetComponent<PhotonView>();
        if (view == null || currentRoom != null && !view.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject " + targetGo + ": it has no PhotonView, or this client is neither its owner nor the master client.");
            return;
        }
        instantiated.Remove(targetGo);
        ToOthers(null, new PhotonCloud.Message("Destroy", view.viewID, targetGo.name, null));
        UnityEngine.Object.Destroy(targetGo);
    }

    static readonly Dictionary<GameObject, string> prefabNames = new Dictionary<GameObject, string>();

    // The room's cache: a client that joins gets the instantiations of this client's objects that still exist.
    internal static void SendCache(Member joined)
    {
        if (currentRoom?.cloud == joined.Room)
        {
            foreach (GameObject go in instantiated.Where(go => go != null && prefabNames.ContainsKey(go)))
            {
                joined.inbox.Add(new PhotonCloud.Message("Instantiate", go.GetComponent<PhotonView>().viewID, prefabNames[go], null));
            }
        }
    }

    // Another client's networked object: this client's copy, its views numbered as that client numbered them.
    internal static void OnRemoteInstantiate(CloudRoom from, string prefabName, int viewId, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = currentRoom?.cloud == from ? Resources.Load<GameObject>(prefabName) : null;
        if (prefab == null)
        {
            return;
        }
        PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>(true);
        int[] saved = views.Select(v => v.viewID).ToArray();
        for (int i = 0; i < views.Length; i++)
        {
            views[i].viewID = viewId + i;
        }
        try
        {
            UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < views.Length; i++)
            {
                views[i].viewID = saved[i];
            }
        }
    }

    internal static void OnRemoteSerialize(CloudRoom from, int viewId, object[] data)
    {
        PhotonView view = currentRoom?.cloud != from ? null : UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewId);
        if (view != null)
        {
            var stream = new PhotonStream(false, data);
            var info = new PhotonMessageInfo(PhotonPlayer.Find(viewId / 1000), time, view);
            foreach (IPunObservable observed in view.GetComponents<UnityEngine.MonoBehaviour>().OfType<IPunObservable>())
            {
                observed.OnPhotonSerializeView(stream, info);
            }
        }
    }

    // In an online room, the other active clients (or only the one with that actor ID) receive the message.
    internal static void ToOthers(int? actorId, PhotonCloud.Message message)
    {
        foreach (Member m in currentRoom?.cloud?.members.Where(m => !m.IsThisClient && !m.IsInactive && (actorId == null || m.ActorId == actorId)) ?? new Member[0])
        {
            m.inbox.Add(message);
        }
    }

    // PUN's send rate of OnPhotonSerializeView (10 a second): the views of this client write their observed components'
    // state for the other clients of an online room.
    static float nextSerialize;

    internal static void SerializeViews()
    {
        if (Time.time < nextSerialize || currentRoom?.cloud == null || !currentRoom.cloud.members.Any(m => !m.IsThisClient && !m.IsInactive))
        {
            return;
        }
        // The rate is fixed here; there is no sendRateOnSerialize to change it, as PUN classic
        // has.
        nextSerialize = Time.time + 0.1f;
        foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>().Where(v => v.viewID > 0 && v.isMine))
        {
            var stream = new PhotonStream(true, null);
            var info = new PhotonMessageInfo(player, time, view);
            // Every IPunObservable on the view's GameObject is called, not only the components in
            // the view's ObservedComponents list, as in PUN classic.
            foreach (IPunObservable observed in view.GetComponents<UnityEngine.MonoBehaviour>().OfType<IPunObservable>())
            {
                observed.OnPhotonSerializeView(stream, info);
            }
            if (stream.Count > 0)
            {
                ToOthers(null, new PhotonCloud.Message("Serialize", view.viewID, view.name, stream.ToArray()));
            }
        }
    }

    public static void DestroyAll()
    {
        if (!isMasterClient)
        {
            Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
            return;
        }
        // Only the objects this client instantiated are destroyed, and no message goes to the
        // other clients; PUN classic's DestroyAll removes every networked object in the room for
        // all clients.
        instantiated.Where(go => go != null).ToList().ForEach(UnityEngine.Object.Destroy);
        instantiated.Clear();
        prefabNames.Clear();
    }

    /// <summary>
    /// Only loads the scene. PUN classic also pauses the message queue and, with
    /// automaticallySyncScene, sets the level for the other clients.
    /// </summary>
    public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

    // ---- the queue of results and events, run by PhotonHandler on a later frame ----

    internal static void Later(Action action)
    {
        PhotonHandler.Ensure();
        queue.Add((Time.frameCount, action));
    }

    internal static void Dispatch()
    {
        while (isMessageQueueRunning && queue.Count > 0 && queue[0].frame < Time.frameCount)
        {
            Action action = queue[0].action;
            queue.RemoveAt(0);
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal static void Send(string method) => EngineLoop.Broadcast(method);

    internal static void Send(string method, object argument) => EngineLoop.Broadcast(method, new[] { argument });
}
