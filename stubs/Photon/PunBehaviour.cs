// Stand-in for Photon PUN classic's Photon.MonoBehaviour, Photon.PunBehaviour (virtual callbacks), PhotonLagSimulationGui and the hidden PhotonHandler.
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}

	// PhotonNetwork sends these by name to every MonoBehaviour; overrides are what gets called.
	public class PunBehaviour : Photon.MonoBehaviour
	{
		public virtual void OnConnectedToPhoton() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnLeftLobby() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
		public virtual void OnReceivedRoomListUpdate() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnPhotonMaxCccuReached() { }
		public virtual void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
		public virtual void OnUpdatedFriendList() { }
		public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
		public virtual void OnWebRpcResponse(object response) { }
		public virtual void OnOwnershipRequest(object[] viewAndPlayer) { }
		public virtual void OnLobbyStatisticsUpdate() { }
	}
}

// The lag simulation overlay: only its visibility is kept (nothing is drawn, no lag is simulated).
public class PhotonLagSimulationGui : MonoBehaviour
{
	public Rect WindowRect = new Rect(0, 100, 120, 100);
	public int WindowId = 101;
	public bool Visible = true;
}

// Hidden DontDestroyOnLoad object made by PhotonNetwork: delivers the server's queued answers on the next frame.
public class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.RunPending();
	}
}
