// Stand-in for PUN classic's Photon.PunBehaviour: a MonoBehaviour with its cached photonView and every PUN callback as an empty virtual method.
using System;
using ExitGames.Client.Photon;

namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        [NonSerialized] PhotonView viewCache;

        public PhotonView photonView => viewCache != null ? viewCache : viewCache = GetComponent<PhotonView>();

        /// <summary>
        /// Only part of PUN's callbacks are declared. Ones such as OnPhotonRandomJoinFailed,
        /// OnPhotonInstantiate and OnOwnershipRequest have no virtual to override here.
        /// </summary>
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnPhotonMaxCccuReached() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
    }
}
