using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

// Steam: the signed-in user (id and persona name) and the party lobby that friends join to play together.
// The lobby is Steam's: its owner publishes in its data the region and home team of the owner's room and the menu game type;
// its type says whether friends may join from their friends list. Steam's callbacks tell of members entering and leaving,
// and of an invitation the user accepted.
public class SystemSteam : Singleton<SystemSteam>
{
	public enum eLobbyState
	{
		None,
		Creating,
		Created,
		Joining,
		Joined
	}

	class Member
	{
		public string m_id;
		public string m_name;
	}

	// Off: the game runs without Steam (no persona name or party lobby)
	[SerializeField] private bool m_useSteam = true;

	public Action CallbackOnCreatedPartyLobby;
	public Action CallbackOnJoinedPartyLobby;
	public Action CallbackOnLeftPartyLobby;
	public Action CallbackOnPartySizeChanged;

	static bool m_initialized = false;

	static readonly string LOBBY_DATA_MENU_GAME_PUBLIC = "public";
	static readonly string LOBBY_DATA_REGION = "region";
	static readonly string LOBBY_DATA_HOME_TEAM = "hometeam";

	eLobbyState m_lobbyState = eLobbyState.None;
	CSteamID m_lobbyId;
	List<Member> m_members = new List<Member>();
	string m_ownerId = string.Empty;
	bool m_friendsCanJoin = true;
	bool m_dontAllowJoin = false;
	bool m_inviteOnCreated = false;

	Callback<LobbyCreated_t> m_lobbyCreated;
	Callback<LobbyEnter_t> m_lobbyEnter;
	Callback<LobbyChatUpdate_t> m_lobbyChatUpdate;
	Callback<GameLobbyJoinRequested_t> m_lobbyJoinRequested;

	//
	// User
	//
	public static bool Initialized
	{
		get { return m_initialized; }
	}

	// Steam runs this game: it shows its own overlay (achievements and invites)
	public static bool Enabled()
	{
		return m_initialized;
	}

	public static string GetSteamId()
	{
		return m_initialized ? SteamUser.GetSteamID().ToString() : string.Empty;
	}

	public static string GetPersonaName()
	{
		return m_initialized ? SteamFriends.GetPersonaName() : string.Empty;
	}

	//
	// Party lobby
	//
	public static eLobbyState GetLobbyState()
	{
		return m_instance != null ? m_instance.m_lobbyState : eLobbyState.None;
	}

	// Created when Steam answers, on a later frame (OnLobbyCreated); then CallbackOnCreatedPartyLobby
	public static void CreateLobby()
	{
		if (m_instance != null && m_instance.m_lobbyState == eLobbyState.None)
		{
			m_instance.m_lobbyState = eLobbyState.Creating;
			if (m_initialized)
			{
				SteamMatchmaking.CreateLobby(GetLobbyType(GetFriendsCanJoin()));
			}
		}
	}

	public static void CancelLobby()
	{
		if (m_instance != null)
		{
			m_instance.ClearLobby();
		}
	}

	public static void LeaveLobby()
	{
		if (m_instance != null)
		{
			m_instance.ClearLobby();
		}
	}

	// Steam's overlay opens its invite dialog for the lobby (one still being created: once it is)
	public static void InviteFriends()
	{
		if (GetLobbyState() == eLobbyState.Creating)
		{
			m_instance.m_inviteOnCreated = true;
		}
		else if (GetLobbyState() != eLobbyState.None)
		{
			SteamFriends.ActivateGameOverlayInviteDialog(m_instance.m_lobbyId);
		}
	}

	// Everyone in the lobby, this user included
	public static int GetLobbyPlayerCount()
	{
		return m_instance != null ? m_instance.m_members.Count : 0;
	}

	// The other members' Steam ids (this user left out)
	public static string[] GetLobbyPlayerIds()
	{
		if (m_instance == null)
		{
			return new string[0];
		}
		string self = GetSteamId();
		return m_instance.m_members.FindAll(item => item.m_id != self).ConvertAll(item => item.m_id).ToArray();
	}

	// The names listed under the leader: every member but the lobby owner
	public static List<string> GetLobbyMemberNames()
	{
		if (m_instance == null)
		{
			return new List<string>();
		}
		return m_instance.m_members.FindAll(item => item.m_id != m_instance.m_ownerId).ConvertAll(item => item.m_name);
	}

	public static string GetLobbyPlayerName(string steamId)
	{
		Member member = m_instance != null ? m_instance.m_members.Find(item => item.m_id == steamId) : null;
		return member != null ? member.m_name : string.Empty;
	}

	public static string GetHostPlayerName()
	{
		return m_instance != null ? GetLobbyPlayerName(m_instance.m_ownerId) : string.Empty;
	}

	public static bool GetFriendsCanJoin()
	{
		return m_instance == null || m_instance.m_friendsCanJoin;
	}

	public static void SetFriendsCanJoin(bool friendsCanJoin)
	{
		if (m_instance != null)
		{
			m_instance.m_friendsCanJoin = friendsCanJoin;
			if (m_instance.m_lobbyState == eLobbyState.Created)
			{
				SteamMatchmaking.SetLobbyType(m_instance.m_lobbyId, GetLobbyType(friendsCanJoin));
			}
		}
	}

	// Friends join from their friends list, or only by invitation
	static ELobbyType GetLobbyType(bool friendsCanJoin)
	{
		return friendsCanJoin ? ELobbyType.k_ELobbyTypeFriendsOnly : ELobbyType.k_ELobbyTypePrivate;
	}

	public static bool GetDontAllowJoin()
	{
		return m_instance != null && m_instance.m_dontAllowJoin;
	}

	public static void SetDontAllowJoin(bool dontAllowJoin)
	{
		if (m_instance != null)
		{
			m_instance.m_dontAllowJoin = dontAllowJoin;
		}
	}

	// The leader's menu game type (a member's menu follows it)
	public static bool GetMenuGamePublic()
	{
		return GetLobbyData(LOBBY_DATA_MENU_GAME_PUBLIC) == "1";
	}

	public static void SetMenuGamePublic(bool menuGamePublic)
	{
		SetLobbyData(LOBBY_DATA_MENU_GAME_PUBLIC, menuGamePublic ? "1" : "0");
	}

	// The leader's id once the leader has published its room's region (members join that room); empty before
	public static string GetPartyId()
	{
		if (GetLobbyState() != eLobbyState.Joined || string.IsNullOrEmpty(GetPartyRegion()))
		{
			return string.Empty;
		}
		return m_instance.m_ownerId;
	}

	public static string GetPartyRegion()
	{
		return GetLobbyData(LOBBY_DATA_REGION);
	}

	public static int GetPartyHomeTeam()
	{
		string homeTeam = GetLobbyData(LOBBY_DATA_HOME_TEAM);
		return string.IsNullOrEmpty(homeTeam) ? -1 : int.Parse(homeTeam);
	}

	// The leader publishes its room's region and home team for the members to follow
	public static void OnPartyHostJoinedRoom(string region, int homeTeam)
	{
		SetLobbyData(LOBBY_DATA_REGION, region);
		SetLobbyData(LOBBY_DATA_HOME_TEAM, homeTeam.ToString());
	}

	public static void OnPartyHostLeftRoom()
	{
		SetLobbyData(LOBBY_DATA_REGION, string.Empty);
		SetLobbyData(LOBBY_DATA_HOME_TEAM, string.Empty);
	}

	// The lobby owner's data (empty out of a lobby)
	static string GetLobbyData(string key)
	{
		eLobbyState state = GetLobbyState();
		return state == eLobbyState.Created || state == eLobbyState.Joined ? SteamMatchmaking.GetLobbyData(m_instance.m_lobbyId, key) : string.Empty;
	}

	// Only the owner sets it
	static void SetLobbyData(string key, string value)
	{
		if (GetLobbyState() == eLobbyState.Created)
		{
			SteamMatchmaking.SetLobbyData(m_instance.m_lobbyId, key, value);
		}
	}

	// The party quits its match: the leader's room is no longer there to follow
	public void OnPartyQuitMatch()
	{
		OnPartyHostLeftRoom();
	}

	//
	// MonoBehaviour
	//
	void Awake()
	{
		SetSingleton();
		if (m_instance == this && m_useSteam && !m_initialized)
		{
			m_initialized = SteamAPI.Init();
			if (!m_initialized)
			{
				Debug.LogWarning("Steam failed to initialise");
			}
			else
			{
				m_lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
				m_lobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
				m_lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
				m_lobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
			}
		}
	}

	void Update()
	{
		if (m_initialized)
		{
			SteamAPI.RunCallbacks();
		}
		else if (m_lobbyState == eLobbyState.Creating)
		{
			Debug.LogWarning("Steam: can't create a party lobby without Steam");
			LeaveParty();
		}
	}

	//
	// Steam's callbacks
	//
	// The lobby CreateLobby asked for (one cancelled since is left)
	void OnLobbyCreated(LobbyCreated_t param)
	{
		CSteamID lobbyId = new CSteamID(param.m_ulSteamIDLobby);
		if (m_lobbyState != eLobbyState.Creating)
		{
			SteamMatchmaking.LeaveLobby(lobbyId);
			return;
		}
		m_lobbyState = eLobbyState.Created;
		m_lobbyId = lobbyId;
		ReadMembers();
		if (CallbackOnCreatedPartyLobby != null)
		{
			CallbackOnCreatedPartyLobby();
		}
		if (CallbackOnPartySizeChanged != null)
		{
			CallbackOnPartySizeChanged();
		}
		if (m_inviteOnCreated)
		{
			m_inviteOnCreated = false;
			InviteFriends();
		}
	}

	// The user accepted a friend's invitation in the overlay: the user's own party lobby is left for the friend's
	void OnLobbyJoinRequested(GameLobbyJoinRequested_t param)
	{
		ClearLobby();
		m_lobbyState = eLobbyState.Joining;
		m_lobbyId = param.m_steamIDLobby;
		SteamMatchmaking.JoinLobby(m_lobbyId);
	}

	// Steam's answer to JoinLobby: a member of the friend's party, or none if the lobby has gone
	void OnLobbyEnter(LobbyEnter_t param)
	{
		if (m_lobbyState != eLobbyState.Joining || param.m_ulSteamIDLobby != m_lobbyId.m_SteamID)
		{
			return;
		}
		if (param.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
		{
			Debug.LogWarning("Steam: can't enter the party lobby (" + param.m_EChatRoomEnterResponse + ")");
			LeaveParty();
			return;
		}
		m_lobbyState = eLobbyState.Joined;
		ReadMembers();
		if (CallbackOnJoinedPartyLobby != null)
		{
			CallbackOnJoinedPartyLobby();
		}
	}

	// A member entered or left the lobby; if it was the leader of the party the user joined, the party ends
	void OnLobbyChatUpdate(LobbyChatUpdate_t param)
	{
		if ((m_lobbyState != eLobbyState.Created && m_lobbyState != eLobbyState.Joined) || param.m_ulSteamIDLobby != m_lobbyId.m_SteamID)
		{
			return;
		}
		string leaderId = m_ownerId;
		ReadMembers();
		if (m_lobbyState == eLobbyState.Joined && m_members.Find(item => item.m_id == leaderId) == null)
		{
			LeaveParty();
			return;
		}
		if (CallbackOnPartySizeChanged != null)
		{
			CallbackOnPartySizeChanged();
		}
	}

	void OnDestroy()
	{
		if (m_instance == this && m_initialized)
		{
			SteamAPI.Shutdown();
			m_initialized = false;
		}
	}

	// The lobby's owner and members, as Steam has them
	void ReadMembers()
	{
		m_ownerId = SteamMatchmaking.GetLobbyOwner(m_lobbyId).ToString();
		m_members.Clear();
		for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(m_lobbyId); ++i)
		{
			CSteamID memberId = SteamMatchmaking.GetLobbyMemberByIndex(m_lobbyId, i);
			m_members.Add(new Member() { m_id = memberId.ToString(), m_name = SteamFriends.GetFriendPersonaName(memberId) });
		}
	}

	// Out of the lobby, and the party ends for the user
	void LeaveParty()
	{
		ClearLobby();
		if (CallbackOnLeftPartyLobby != null)
		{
			CallbackOnLeftPartyLobby();
		}
	}

	// Leaves the lobby at Steam (one being created is left when Steam answers)
	void ClearLobby()
	{
		if (m_lobbyState > eLobbyState.Creating)
		{
			SteamMatchmaking.LeaveLobby(m_lobbyId);
		}
		m_lobbyState = eLobbyState.None;
		m_members.Clear();
		m_ownerId = string.Empty;
		m_dontAllowJoin = false;
		m_inviteOnCreated = false;
	}
}
