// Stand-in for PUN classic's RoomInfo, Room, RoomOptions and TypedLobby: rooms as the lobby lists them and the room this client is in.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class RoomInfo
{
    internal byte maxPlayers;
    internal bool isOpen = true, isVisible = true;
    internal int listedPlayerCount;
    internal RoomInfo(string name) => Name = name;
    public string Name { get; }
    public int PlayerCount => CountPlayers();
    public byte MaxPlayers => maxPlayers;
    public bool IsOpen => isOpen;
    public bool IsVisible => isVisible;
    public bool removedFromList { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    internal virtual int CountPlayers() => listedPlayerCount;
}

public class Room : RoomInfo
{
    internal readonly PhotonCloud.CloudRoom cloud;
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly bool cleanupCacheOnLeave;
    int playerTtl, emptyRoomTtl;

    internal Room(string name, RoomOptions options, PhotonCloud.CloudRoom cloud) : base(name)
    {
        this.cloud = cloud;
        maxPlayers = options.MaxPlayers;
        isOpen = options.IsOpen;
        isVisible = options.IsVisible;
        playerTtl = options.PlayerTtl;
        emptyRoomTtl = options.EmptyRoomTtl;
        cleanupCacheOnLeave = options.CleanupCacheOnLeave;
        PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        PhotonCloud.Merge(CustomProperties, options.CustomRoomProperties);
    }

    internal override int CountPlayers() => players.Count;

    public new int MaxPlayers
    {
        get => maxPlayers;
        set
        {
            // Out-of-range values are clamped to 0..255 silently; PUN logs a warning when it caps
            // MaxPlayers at 255.
            maxPlayers = (byte)UnityEngine.Mathf.Clamp(value, 0, 255);
            Publish(r => r.MaxPlayers = maxPlayers);
        }
    }

    public new bool IsOpen
    {
        get => isOpen;
        set
        {
            isOpen = value;
            Publish(r => r.IsOpen = value);
        }
    }

    public new bool IsVisible
    {
        get => isVisible;
        set
        {
            isVisible = value;
            Publish(r => r.IsVisible = value);
        }
    }

    public int PlayerTtl
    {
        get => playerTtl;
        set
        {
            playerTtl = value;
            Publish(r => r.PlayerTtl = value);
        }
    }

    public int EmptyRoomTtl
    {
        get => emptyRoomTtl;
        set
        {
            emptyRoomTtl = value;
            Publish(r => r.EmptyRoomTtl = value);
        }
    }

    public int MasterClientId { get; internal set; }
    public string[] PropertiesListedInLobby { get; internal set; }

    // A null value removes the key. Without expected values the change applies at once (callback included); with them, on the next frame if they match.
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
    {
        if (propertiesToSet == null || PhotonNetwork.room != this)
        {
            return;
        }
        var props = new Hashtable(propertiesToSet);
        if (cloud == null || expectedValues == null || expectedValues.Count == 0)
        {
            if (cloud == null && !PhotonCloud.Matches(CustomProperties, expectedValues))
            {
                return;
            }
            PhotonCloud.Merge(CustomProperties, props);
            if (cloud != null)
            {
                cloud.SetProperties(props, null, false);
            }
            PhotonNetwork.Send("OnPhotonCustomRoomPropertiesChanged", props);
            return;
        }
        var expected = new Hashtable(expectedValues);
        PhotonNetwork.Later(() =>
        {
            if (cloud.SetProperties(props, expected, false))
            {
                PhotonNetwork.OnRoomProps(cloud, props);
            }
            else
            {
                UnityEngine.Debug.LogWarning("SetCustomProperties of room '" + Name + "' refused: an expected value does not match.");
            }
        });
    }

    // A change of a well-known room property goes to the server; the other clients' copies are not modelled.
    void Publish(System.Action<PhotonCloud.CloudRoom> apply)
    {
        if (PhotonNetwork.room != this)
        {
            UnityEngine.Debug.LogWarning("Can't set a property of room '" + Name + "': this client is not in it.");
        }
        else if (cloud != null)
        {
            apply(cloud);
            PhotonCloud.RoomChanged(cloud);
        }
    }
}

public class RoomOptions
{
    public byte MaxPlayers { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsOpen { get; set; } = true;
    public int PlayerTtl { get; set; }
    public int EmptyRoomTtl { get; set; }
    /// <summary>
    /// This is a fixed default of true, whereas PUN takes the default from
    /// PhotonNetwork.autoCleanUpPlayerObjects.
    /// </summary>
    public bool CleanupCacheOnLeave { get; set; } = true;
    public Hashtable CustomRoomProperties { get; set; }
    public string[] CustomRoomPropertiesForLobby { get; set; } = new string[0];
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public TypedLobby()
    {
        Name = "";
    }

    public TypedLobby(string name, LobbyType type)
    {
        Name = name ?? "";
        Type = type;
    }

    public string Name { get; set; }
    public LobbyType Type { get; set; }
    internal bool SameAs(TypedLobby other) => other != null && other.Name == Name && other.Type == Type;
}
