// Stand-in for Photon PUN classic's PhotonPlayer (the local player; other clients cannot exist here).
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public readonly bool IsLocal;
	public string NickName = "";
	public string UserId;
	public Hashtable CustomProperties { get; internal set; }

	public PhotonPlayer(bool isLocal, int actorId, string nickName)
	{
		IsLocal = isLocal;
		ID = actorId;
		NickName = nickName ?? "";
		CustomProperties = new Hashtable();
	}
	public bool IsMasterClient { get { return PhotonNetwork.masterClient == this; } }

	// Merges the properties (null values remove keys) and sends OnPhotonPlayerPropertiesChanged(object[] { player, props }).
	public bool SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return false;
		CustomProperties.MergeProps(propertiesToSet);
		Hashtable changed = propertiesToSet.Copy();
		PhotonNetwork.Deliver(() => PhotonNetwork.SendToAll("OnPhotonPlayerPropertiesChanged", new object[] { this, changed }));
		return true;
	}
}
