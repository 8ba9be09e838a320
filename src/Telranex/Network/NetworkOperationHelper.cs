using System;

namespace Telranex.Network
{
    /// <summary>
    /// PUN's callbacks that operations wait for, relayed by NetworkManager.
    /// </summary>
    public static class NetworkOperationHelper
    {
        public static event Action leftRoomEvent;
        public static event Action<PhotonPlayer> playerConnectedEvent;

        internal static void RaiseLeftRoom()
        {
            leftRoomEvent?.Invoke();
        }

        internal static void RaisePlayerConnected(PhotonPlayer player)
        {
            playerConnectedEvent?.Invoke(player);
        }
    }
}
