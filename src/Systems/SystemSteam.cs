using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

// Steam: the signed-in user (id and persona name) and the party lobby that friends join to play together.
// The lobby is kept here: its members, owner and the data its owner publishes (region and home team of the
// owner's room, menu game type, whether members may join).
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

	eLobbyState m_lobbyState = eLobbyState.None;
	List<Member> m_members = new List<Member>();
	string m_ownerId = string.Empty;
	bool m_friendsCanJoin = true;
	bool m_dontAllowJoin = false;
	bool m_menuGamePublic = false;
	string m_partyRegion = string.Empty;
	int m_partyHomeTeam = -1;
	bool m_inviteOnCreated = false;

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

	// Created at the start of the next frame, as Steam answers; then CallbackOnCreatedPartyLobby
	public static void CreateLobby()
	{
		if (m_instance != null && m_instance.m_lobbyState == eLobbyState.None)
		{
			m_instance.m_lobbyState = eLobbyState.Creating;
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
			SteamFriends.ActivateGameOverlayInviteDialog(new CSteamID(ulong.Parse(m_instance.m_ownerId)));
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
		}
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

	public static bool GetMenuGamePublic()
	{
		return m_instance != null && m_instance.m_menuGamePublic;
	}

	public static void SetMenuGamePublic(bool menuGamePublic)
	{
		if (m_instance != null)
		{
			m_instance.m_menuGamePublic = menuGamePublic;
		}
	}

	// The leader's id once the leader has published its room's region (members join that room); empty before
	public static string GetPartyId()
	{
		if (m_instance == null || m_instance.m_lobbyState != eLobbyState.Joined || string.IsNullOrEmpty(m_instance.m_partyRegion))
		{
			return string.Empty;
		}
		return m_instance.m_ownerId;
	}

	public static string GetPartyRegion()
	{
		return m_instance != null ? m_instance.m_partyRegion : string.Empty;
	}

	public static int GetPartyHomeTeam()
	{
		return m_instance != null ? m_instance.m_partyHomeTeam : -1;
	}

	// The leader publishes its room's region and home team for the members to follow
	public static void OnPartyHostJoinedRoom(string region, int homeTeam)
	{
		if (m_instance != null && m_instance.m_lobbyState == eLobbyState.Created)
		{
			m_instance.m_partyRegion = region;
			m_instance.m_partyHomeTeam = homeTeam;
		}
	}

	public static void OnPartyHostLeftRoom()
	{
		if (m_instance != null && m_instance.m_lobbyState == eLobbyState.Created)
		{
			m_instance.m_partyRegion = string.Empty;
			m_instance.m_partyHomeTeam = -1;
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
		}
	}

	void Update()
	{
		if (m_lobbyState == eLobbyState.Creating)
		{
			if (!m_initialized)
			{
				Debug.LogWarning("Steam: can't create a party lobby without Steam");
				ClearLobby();
				if (CallbackOnLeftPartyLobby != null)
				{
					CallbackOnLeftPartyLobby();
				}
				return;
			}
			m_lobbyState = eLobbyState.Created;
			m_ownerId = GetSteamId();
			m_members.Add(new Member() { m_id = m_ownerId, m_name = GetPersonaName() });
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
	}

	void OnDestroy()
	{
		if (m_instance == this && m_initialized)
		{
			SteamAPI.Shutdown();
			m_initialized = false;
		}
	}

	void ClearLobby()
	{
		m_lobbyState = eLobbyState.None;
		m_members.Clear();
		m_ownerId = string.Empty;
		m_partyRegion = string.Empty;
		m_partyHomeTeam = -1;
		m_dontAllowJoin = false;
		m_inviteOnCreated = false;
	}
}
