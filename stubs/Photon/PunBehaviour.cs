// Stand-in for PUN's Photon.PunBehaviour: a MonoBehaviour whose virtual methods are the Photon callbacks, sent by message name.
using ExitGames.Client.Photon;

namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }

        public virtual void OnConnectedToMaster() { }

        public virtual void OnJoinedLobby() { }

        public virtual void OnReceivedRoomListUpdate() { }

        public virtual void OnCreatedRoom() { }

        public virtual void OnJoinedRoom() { }

        public virtual void OnLeftRoom() { }

        /// <param name="codeAndMsg">object[] { short error code, string message }</param>
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }

        /// <param name="codeAndMsg">object[] { short error code, string message }</param>
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }

        /// <param name="codeAndMsg">object[] { short error code, string message }</param>

        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }

        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }

        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }

        public virtual void OnDisconnectedFromPhoton() { }

        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }

        /// <param name="playerAndUpdatedProps">object[] { PhotonPlayer, Hashtable of the changed properties }</param>
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }

        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
    }
}
