// Stand-in for the Photon cloud servers (not PUN API): regions, lobbies, rooms and members in memory, plus stand-in-only calls for tests and the host to act as other clients.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonCloud
{
    static readonly List<CloudRoom> rooms = new List<CloudRoom>();
    static int nextUser = 1, nextRoom;

    /// <summary>Stand-in only: the round-trip time in ms that PhotonNetwork.GetPing() reports.</summary>
    public static int Ping { get; set; } = 40;

    /// <summary>Stand-in only: true makes connection attempts fail on the concurrent-user limit (OnPhotonMaxCccuReached).</summary>
    public static bool MaxCcuReached { get; set; }

    /// <summary>Stand-in only: the region the calls without a region act in: the one this client is or was last connected to, else eu.</summary>
    public static CloudRegionCode Region => PhotonNetwork.lastRegion == CloudRegionCode.none ? CloudRegionCode.eu : PhotonNetwork.lastRegion;

    /// <summary>Stand-in only: the room with that name in a region (default: Region), or null.</summary>
    public static CloudRoom FindRoom(string name, CloudRegionCode region = CloudRegionCode.none)
    {
        region = region == CloudRegionCode.none ? Region : region;
        return rooms.FirstOrDefault(r => r.Region == region && r.Name == name);
    }

    /// <summary>Stand-in only: another client creates a room in a lobby of a region (default: Region) and stays in it as its master; returns that client, or null if the name is taken.</summary>
    public static Member CreateRoom(string roomName, RoomOptions options, TypedLobby lobby, string nickName, CloudRegionCode region = CloudRegionCode.none)
    {
        region = region == CloudRegionCode.none ? Region : region;
        if (rooms.Any(r => r.Region == region && r.Name == roomName))
        {
            return null;
        }
        CloudRoom room = NewRoom(region, roomName, options ?? new RoomOptions(), lobby ?? TypedLobby.Default);
        return AddMember(room, nickName, NewUserId(), null, false);
    }

    /// <summary>Stand-in only: another client joins a room by name (in Region); this client, if in the room, gets OnPhotonPlayerConnected. Returns null if it can't join.</summary>
    public static Member JoinRoom(string roomName, string nickName, Hashtable properties = null)
    {
        CloudRoom room = FindRoom(roomName);
        string userId = NewUserId();
        return CanJoin(room, userId).code == 0 ? AddMember(room, nickName, userId, properties, false) : null;
    }

    /// <summary>Stand-in only: this client's connection drops; in a room it stays an inactive member for PlayerTtl. OnConnectionFail and OnDisconnectedFromPhoton follow on the next frame.</summary>
    public static void DropConnection(DisconnectCause cause = DisconnectCause.DisconnectByClientTimeout) => PhotonNetwork.Drop(cause);

    /// <summary>Stand-in only: a room on the cloud, as a test inspects it (members include this client and inactive ones).</summary>
    public sealed class CloudRoom(CloudRegionCode region, string name, TypedLobby lobby)
    {
        internal readonly List<Member> members = new List<Member>();
        internal int nextActorId = 1;
        internal float emptySince = -1f;
        internal bool cleanupCacheOnLeave;

        public CloudRegionCode Region { get; } = region;
        public string Name { get; } = name;
        public TypedLobby Lobby { get; } = lobby;
        public byte MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; }
        public bool IsVisible { get; internal set; }
        public int PlayerTtl { get; internal set; }
        public int EmptyRoomTtl { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public string[] PropertiesListedInLobby { get; internal set; }
        public int MasterClientId { get; internal set; }
        public bool IsRemoved { get; internal set; }
        public IReadOnlyList<Member> Members => members;

        internal RoomOptions Options() => new RoomOptions
        {
            MaxPlayers = MaxPlayers,
            IsOpen = IsOpen,
            IsVisible = IsVisible,
            PlayerTtl = PlayerTtl,
            EmptyRoomTtl = EmptyRoomTtl,
            CleanupCacheOnLeave = cleanupCacheOnLeave,
            CustomRoomProperties = CustomProperties,
            CustomRoomPropertiesForLobby = PropertiesListedInLobby
        };

        internal bool SetProperties(Hashtable props, Hashtable expected, bool notifyThisClient)
        {
            if (IsRemoved || !Matches(CustomProperties, expected))
            {
                return false;
            }
            Merge(CustomProperties, props);
            if (notifyThisClient)
            {
                Notify(this, () => PhotonNetwork.OnRoomProps(this, props));
            }
            RoomChanged(this);
            return true;
        }
    }

    /// <summary>Stand-in only: a client in a cloud room; for another client, the calls a test makes to act as that device.</summary>
    public sealed class Member(CloudRoom room, int actorId, string nickName, string userId, bool isThisClient)
    {
        internal readonly Hashtable props = new Hashtable();
        internal readonly List<Message> inbox = new List<Message>();
        internal float inactiveSince;

        /// <summary>Stand-in only: what this other client received from this client while in the room, oldest first.</summary>
        public IReadOnlyList<Message> Received => inbox;

        public CloudRoom Room { get; } = room;
        public int ActorId { get; } = actorId;
        public string NickName { get; internal set; } = nickName;
        public string UserId { get; } = userId;
        public bool IsThisClient { get; } = isThisClient;
        public bool IsInactive { get; internal set; }
        public Hashtable CustomProperties => props;

        /// <summary>Stand-in only: this other client sets its own custom properties; this client gets OnPhotonPlayerPropertiesChanged. False if refused.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
        {
            if (!Acting() || !Matches(props, expectedValues))
            {
                return false;
            }
            var changed = new Hashtable(propertiesToSet);
            Merge(props, changed);
            Notify(Room, () => PhotonNetwork.OnPlayerProps(Room, ActorId, changed));
            return true;
        }

        /// <summary>Stand-in only: this other client sets custom room properties; this client gets OnPhotonCustomRoomPropertiesChanged. False if refused.</summary>
        public bool SetRoomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null) =>
            Acting() && Room.SetProperties(new Hashtable(propertiesToSet), expectedValues, true);

        /// <summary>Stand-in only: this other client leaves the room (OnPhotonPlayerDisconnected here, and a master switch if it was master).</summary>
        public void Leave()
        {
            if (Acting() || IsInactive && !IsThisClient)
            {
                PhotonCloud.Leave(this, false);
            }
        }

        /// <summary>Stand-in only: this other client calls an RPC on the view with that ID; it runs here on the next frame if the target includes this client.</summary>
        public void SendRpc(int viewId, string methodName, PhotonTargets target, params object[] parameters)
        {
            bool toThisClient = target != PhotonTargets.MasterClient ||
                Room.members.Any(m => m.IsThisClient && !m.IsInactive && m.ActorId == Room.MasterClientId);
            if (Acting() && toThisClient)
            {
                Notify(Room, () => PhotonNetwork.OnRemoteRpc(Room, ActorId, viewId, methodName, parameters ?? new object[0]));
            }
        }

        /// <summary>Stand-in only: this other client instantiates a networked prefab (from Resources); this client makes its copy,
        /// owned by that client, on the next frame. Returns the copy's view ID.</summary>
        public int Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            int viewId = ActorId * 1000 + lastViewId + 1;
            lastViewId += Resources.Load<GameObject>(prefabName)?.GetComponentsInChildren<PhotonView>(true).Length ?? 1;
            if (Acting())
            {
                Notify(Room, () => PhotonNetwork.OnRemoteInstantiate(Room, prefabName, viewId, position, rotation));
            }
            return viewId;
        }

        /// <summary>Stand-in only: this other client's view sends what its observed components wrote; this client's copy reads it
        /// on the next frame.</summary>
        public void Serialize(int viewId, params object[] data)
        {
            if (Acting())
            {
                Notify(Room, () => PhotonNetwork.OnRemoteSerialize(Room, viewId, data));
            }
        }

        int lastViewId;

        bool Acting()
        {
            if (IsThisClient)
            {
                throw new InvalidOperationException("This member is this client: use PhotonNetwork's calls instead.");
            }
            return !IsInactive && Room.members.Contains(this);
        }
    }

    /// <summary>Stand-in only: a message this client sent to another: "Instantiate" (Name: the prefab), "Destroy", "Rpc" (Name: the
    /// method, Data: its arguments) or "Serialize" (Data: what the view's observed components wrote).</summary>
    public sealed record Message(string Kind, int ViewId, string Name, object[] Data);

    // ---- the server side of PhotonNetwork's operations ----

    internal static float Now => Time.realtimeSinceStartup;
    internal static string NewUserId() => "user" + nextUser++;
    internal static string NewRoomName() => new Guid(++nextRoom, 0, 0, new byte[8]).ToString();
    internal static CloudRoom Find(CloudRegionCode region, string name) => rooms.FirstOrDefault(r => r.Region == region && r.Name == name);

    internal static CloudRoom NewRoom(CloudRegionCode region, string name, RoomOptions options, TypedLobby lobby)
    {
        var room = new CloudRoom(region, name, lobby)
        {
            MaxPlayers = options.MaxPlayers,
            IsOpen = options.IsOpen,
            IsVisible = options.IsVisible,
            PlayerTtl = options.PlayerTtl,
            EmptyRoomTtl = options.EmptyRoomTtl,
            cleanupCacheOnLeave = options.CleanupCacheOnLeave,
            PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0]
        };
        Merge(room.CustomProperties, options.CustomRoomProperties);
        rooms.Add(room);
        PhotonHandler.Ensure();
        return room;
    }

    // Photon's error codes: GameDoesNotExist, JoinFailedFoundInactiveJoiner, JoinFailedFoundActiveJoiner, GameClosed, GameFull.
    internal static (int code, string message) CanJoin(CloudRoom room, string userId)
    {
        Member same = room?.members.FirstOrDefault(m => m.UserId == userId);
        return room == null ? (32758, "Game does not exist")
            : same != null ? (same.IsInactive ? 32749 : 32746, same.IsInactive ? "Found inactive UserId: rejoin instead." : "Already joined")
            : !room.IsOpen ? (32764, "Game closed")
            : room.MaxPlayers > 0 && room.members.Count >= room.MaxPlayers ? (32765, "Game full")
            : (0, null);
    }

    internal static CloudRoom RandomRoom(CloudRegionCode region, TypedLobby lobby, Hashtable expected, byte maxPlayers) =>
        Listed(region, lobby).FirstOrDefault(r => r.IsOpen && (r.MaxPlayers == 0 || r.members.Count < r.MaxPlayers) &&
            (maxPlayers == 0 || r.MaxPlayers == maxPlayers) && Matches(LobbyProperties(r), expected));

    internal static IEnumerable<CloudRoom> Listed(CloudRegionCode region, TypedLobby lobby) =>
        rooms.Where(r => r.Region == region && r.Lobby.SameAs(lobby) && r.IsVisible);

    internal static IEnumerable<CloudRoom> InRegion(CloudRegionCode region) => rooms.Where(r => r.Region == region);

    internal static Hashtable LobbyProperties(CloudRoom room) =>
        new Hashtable(room.CustomProperties.Where(p => room.PropertiesListedInLobby.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value));

    internal static Member AddMember(CloudRoom room, string nickName, string userId, Hashtable properties, bool thisClient)
    {
        var member = new Member(room, room.nextActorId++, nickName, userId, thisClient);
        Merge(member.props, properties);
        room.members.Add(member);
        Activated(member);
        if (!thisClient)
        {
            PhotonNetwork.SendCache(member);
            int master = room.MasterClientId;
            var snapshot = new Hashtable(member.props);
            Notify(room, () => PhotonNetwork.OnPlayerJoined(room, member.ActorId, nickName, snapshot, master));
        }
        return member;
    }

    // A member (new or back from inactive) is active: the room is not empty, and it is master if no active member is.
    internal static void Activated(Member member)
    {
        CloudRoom room = member.Room;
        member.IsInactive = false;
        room.emptySince = -1f;
        if (!room.members.Any(m => m.ActorId == room.MasterClientId && !m.IsInactive))
        {
            room.MasterClientId = member.ActorId;
        }
        RoomChanged(room);
    }

    internal static void Leave(Member member, bool becomeInactive)
    {
        CloudRoom room = member.Room;
        if (!room.members.Contains(member) || becomeInactive && member.IsInactive)
        {
            return;
        }
        becomeInactive &= room.PlayerTtl != 0;
        if (becomeInactive)
        {
            member.IsInactive = true;
            member.inactiveSince = Now;
        }
        else
        {
            room.members.Remove(member);
        }
        if (room.MasterClientId == member.ActorId)
        {
            room.MasterClientId = room.members.Where(m => !m.IsInactive).Select(m => m.ActorId).DefaultIfEmpty(0).Min();
        }
        if (room.emptySince < 0f && room.members.All(m => m.IsInactive))
        {
            room.emptySince = Now;
        }
        if (!member.IsThisClient)
        {
            int master = room.MasterClientId;
            Notify(room, () => PhotonNetwork.OnPlayerLeft(room, member.ActorId, becomeInactive, master));
        }
        CheckRemoval(room);
        RoomChanged(room);
    }

    // Called every frame by PhotonHandler: inactive members past PlayerTtl leave, empty rooms past EmptyRoomTtl close.
    internal static void Tick()
    {
        foreach (CloudRoom room in rooms.ToArray())
        {
            foreach (Member m in room.members.Where(m => m.IsInactive && room.PlayerTtl > 0 && Now - m.inactiveSince >= room.PlayerTtl / 1000f).ToArray())
            {
                Leave(m, false);
            }
            CheckRemoval(room);
        }
    }

    static void CheckRemoval(CloudRoom room)
    {
        if (!room.IsRemoved && room.emptySince >= 0f && Now - room.emptySince >= room.EmptyRoomTtl / 1000f)
        {
            room.IsRemoved = true;
            rooms.Remove(room);
            RoomChanged(room);
        }
    }

    // Room lists: this client, if in the room's lobby, gets an update on the next frame.
    internal static void RoomChanged(CloudRoom room)
    {
        if (PhotonNetwork.insideLobby && PhotonNetwork.lastRegion == room.Region && PhotonNetwork.lobby.SameAs(room.Lobby))
        {
            PhotonNetwork.QueueRoomListUpdate();
        }
    }

    // An event of the room reaches this client on the next frame, if this client is in the room.
    static void Notify(CloudRoom room, Action action)
    {
        if (PhotonNetwork.room?.cloud == room)
        {
            PhotonNetwork.Later(action);
        }
    }

    internal static bool Matches(Hashtable props, Hashtable expected) =>
        expected == null || expected.All(e => props.ContainsKey(e.Key) ? Equals(props[e.Key], e.Value) : e.Value == null);

    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (KeyValuePair<object, object> change in changes ?? new Hashtable())
        {
            if (change.Value == null)
            {
                target.Remove(change.Key);
            }
            else
            {
                target[change.Key] = change.Value;
            }
        }
    }
}
