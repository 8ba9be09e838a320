// Stand-in for PUN classic's enums: client and connection states, cloud regions, lobby types, RPC targets, disconnect causes.
public enum ClientState
{
    PeerCreated,
    ConnectingToNameServer,
    ConnectedToNameServer,
    ConnectingToMasterserver,
    Authenticating,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Leaving,
    Disconnecting,
    Disconnected
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting
}

public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    ru = 11,
    rue = 12,
    none = 4
}

public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    AllViaServer = 5,
    AllBufferedViaServer
}

public enum DisconnectCause
{
    /// <summary>
    /// These causes are numbered 0 to 2 here; PUN classic has more causes, valued by Photon status
    /// codes.
    /// </summary>
    DisconnectByServerTimeout,
    DisconnectByClientTimeout,
    DisconnectByServerLogic
}
