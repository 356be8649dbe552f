// Stand-in for Photon PUN classic's RoomInfo, Room, RoomOptions, TypedLobby, RaiseEventOptions, FriendInfo, AuthenticationValues, ServerSettings.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
	public string Name { get; internal set; }
	public bool IsOpen = true;
	public bool IsVisible = true;
	public Hashtable CustomProperties { get; internal set; }
}

public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> m_players = new List<PhotonPlayer>();
	internal int m_masterClientId;
	internal int m_nextActorId = 1;
	internal string[] m_expectedUsers = new string[0];
	internal readonly List<object[]> m_eventCache = new List<object[]>();  // { eventCode, content, senderId }
	public int MaxPlayers;  // 0: no limit

	/// <summary>
	/// Only MaxPlayers and IsVisible are taken from the options in this stub, while Photon's server
	/// also applies the rest, such as PlayerTtl.
	/// </summary>
	internal Room(string name, RoomOptions options)
	{
		Name = name;
		CustomProperties = new Hashtable();
		if (options != null)
		{
			MaxPlayers = options.MaxPlayers;
			IsVisible = options.IsVisible;
		}
	}

	public int PlayerCount { get { return m_players.Count; } }

	// Free slots for a user: expected users that are not in the room yet keep a slot reserved (except the user's own).
	internal bool HasSlotFor(string userId)
	{
		if (MaxPlayers <= 0) return true;
		int reserved = 0;
		foreach (string id in m_expectedUsers)
		{
			if (id != userId && !m_players.Exists(p => p.UserId == id)) reserved++;
		}
		return m_players.Count + reserved < MaxPlayers;
	}

	/// <summary>
	/// Merges locally and delivers the callback, with none of the expected-value check or web
	/// forwarding that Photon's overload accepts.
	/// </summary>
	public bool SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return false;
		CustomProperties.MergeProps(propertiesToSet);
		Hashtable changed = propertiesToSet.Copy();
		PhotonNetwork.Deliver(() => PhotonNetwork.SendToAll("OnPhotonCustomRoomPropertiesChanged", changed));
		return true;
	}

	public void SetExpectedUsers(string[] expectedUsers)
	{
		m_expectedUsers = expectedUsers == null ? new string[0] : (string[])expectedUsers.Clone();
	}

	public void ClearExpectedUsers()
	{
		m_expectedUsers = new string[0];
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public bool IsVisible = true;
	public bool PublishUserId;
	public int PlayerTtl;
}

public class TypedLobby
{
}

public class RaiseEventOptions
{
	public static readonly RaiseEventOptions Default = new RaiseEventOptions();
	public EventCaching CachingOption;
	public int[] TargetActors;
	public ReceiverGroup Receivers;
}

public class FriendInfo
{
	public string UserId { get; internal set; }
	public bool IsOnline { get; internal set; }
	public string Room { get; internal set; }
	public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

public class AuthenticationValues
{
	public string UserId;
	public AuthenticationValues(string userId) { UserId = userId; }
}

// PhotonServerSettings asset: the region used by ConnectUsingSettings (none = best region by ping).
public class ServerSettings
{
	public CloudRegionCode PreferredRegion = CloudRegionCode.none;
}
