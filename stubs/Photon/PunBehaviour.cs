// Stand-in for Photon PUN classic's Photon.MonoBehaviour, Photon.PunBehaviour (virtual callbacks), PhotonLagSimulationGui and the hidden PhotonHandler.
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}

	// PhotonNetwork sends these by name to every MonoBehaviour; overrides are what gets called.
	public class PunBehaviour : Photon.MonoBehaviour
	{
		/// <summary>
		/// Unlike PUN's, there is no virtual OnJoinedLobby or OnLeftRoom here, so subclasses
		/// declare them without override.
		/// </summary>
		public virtual void OnConnectedToPhoton() { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnPhotonMaxCccuReached() { }
		public virtual void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
	}
}

// The lag simulation overlay: only its visibility is kept (nothing is drawn, no lag is simulated).
public class PhotonLagSimulationGui : MonoBehaviour
{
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
