/*
 * Reports success once the current Photon room holds its maximum player count, and failure if the
 * client is not in a room or leaves it. OnStart checks at once and otherwise waits on the helper's
 * join and leave events, which OnComplete unhooks.
 */
using System;

namespace Telranex.Network
{
    public class WaitForRoomFillOperation : NetworkOperation
    {
        protected override ID GetId()
        {
            return ID.WaitForRoomFill;
        }

        protected override Type GetStartArgsType()
        {
            return typeof(DefaultStartArgs);
        }

        protected override void OnStart(DefaultStartArgs args)
        {
            if (!PhotonNetwork.inRoom)
            {
                Complete(false);
                return;
            }

            // With MaxPlayers 4 and 4 players already present, this completes without subscribing
            // to any events.
            if (PhotonNetwork.room.PlayerCount == PhotonNetwork.room.MaxPlayers)
            {
                Complete(true);
                return;
            }

            NetworkOperationHelper.leftRoomEvent += OnLeftRoom;
            NetworkOperationHelper.playerConnectedEvent += OnPlayerConnected;
        }

        /// <summary>
        /// Removing a handler that was never added, as when OnStart completed early, does nothing.
        /// </summary>
        protected override void OnComplete()
        {
            NetworkOperationHelper.leftRoomEvent -= OnLeftRoom;
            NetworkOperationHelper.playerConnectedEvent -= OnPlayerConnected;
        }

        private void OnLeftRoom()
        {
            Complete(false);
        }

        private void OnPlayerConnected(PhotonPlayer newPlayer)
        {
            // Each join rechecks the count, so the operation keeps waiting until the room is full.
            if (PhotonNetwork.room.PlayerCount == PhotonNetwork.room.MaxPlayers)
            {
                Complete(true);
            }
        }
    }
}
