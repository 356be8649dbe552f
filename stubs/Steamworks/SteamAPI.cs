// Stand-in for Steamworks.NET's SteamAPI, SteamUser, SteamFriends and SteamMatchmaking: one signed-in local user (STEAM_USER_NAME, default "Player"), no friends, lobbies kept in-process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal static bool s_initialized;
		internal static readonly List<SteamCallbackBase> s_listeners = new List<SteamCallbackBase>();
		static readonly List<KeyValuePair<object, ulong>> s_posted = new List<KeyValuePair<object, ulong>>();
		static ulong s_lastCall;

		static SteamAPI()
		{
			Engine.OnReset += () =>
			{
				s_initialized = false;
				s_listeners.Clear();
				s_posted.Clear();
				SteamMatchmaking.s_lobbies.Clear();
			};
		}

		public static bool Init()
		{
			s_initialized = true;
			return true;
		}

		public static bool IsSteamRunning() { return s_initialized; }
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

		public static void Shutdown()
		{
			s_initialized = false;
			s_posted.Clear();
		}

		// Delivers the results posted since the last call to the registered Callback<T> / CallResult<T>.
		public static void RunCallbacks()
		{
			if (!s_initialized) return;
			var due = s_posted.ToArray();
			s_posted.Clear();
			foreach (var item in due)
			{
				foreach (SteamCallbackBase listener in s_listeners.ToArray()) listener.Dispatch(item.Key, item.Value);
			}
		}

		internal static SteamAPICall_t Post(object data)
		{
			ulong call = ++s_lastCall;
			s_posted.Add(new KeyValuePair<object, ulong>(data, call));
			return new SteamAPICall_t(call);
		}

		internal static void Check()
		{
			if (!s_initialized) throw new InvalidOperationException("Steamworks is not initialized.");
		}

		internal static string UserName
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
				return string.IsNullOrEmpty(name) ? "Player" : name;
			}
		}

		// The user's id: an individual-account SteamID whose account number comes from the user name.
		internal static CSteamID UserId
		{
			get
			{
				uint account = 2166136261;
				foreach (char c in UserName) account = (account ^ c) * 16777619;
				return new CSteamID(76561197960265728UL + (account & 0x7FFFFFFF));
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { SteamAPI.Check(); return SteamAPI.UserId; }
		public static bool BLoggedOn() { SteamAPI.Check(); return true; }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { SteamAPI.Check(); return SteamAPI.UserName; }
		public static EPersonaState GetPersonaState() { SteamAPI.Check(); return EPersonaState.k_EPersonaStateOnline; }
		public static int GetFriendCount(EFriendFlags iFriendFlags) { SteamAPI.Check(); return 0; }

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
		{
			SteamAPI.Check();
			return CSteamID.Nil;  // no friends: every index is out of range
		}

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			SteamAPI.Check();
			return steamIDFriend == SteamAPI.UserId ? SteamAPI.UserName : "[unknown]";
		}

		// The overlay lists friends to invite; with no friends there is nobody to pick, so no invite is ever sent.
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { SteamAPI.Check(); }
		public static void ActivateGameOverlay(string pchDialog) { SteamAPI.Check(); }
		public static bool SetRichPresence(string pchKey, string pchValue) { SteamAPI.Check(); return true; }
	}

	public static class SteamMatchmaking
	{
		internal class Lobby
		{
			public ulong Id;
			public ELobbyType Type;
			public int MaxMembers;
			public bool Joinable = true;
			public ulong Owner;
			public readonly List<ulong> Members = new List<ulong>();
			public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
			public readonly Dictionary<string, string> MemberData = new Dictionary<string, string>();
		}

		internal static readonly List<Lobby> s_lobbies = new List<Lobby>();
		static ulong s_lastLobby = 109775241000000000UL;

		static Lobby Find(CSteamID id) { return s_lobbies.Find(l => l.Id == id.m_SteamID); }

		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			SteamAPI.Check();
			Lobby lobby = new Lobby { Id = ++s_lastLobby, Type = eLobbyType, MaxMembers = cMaxMembers, Owner = SteamAPI.UserId.m_SteamID };
			lobby.Members.Add(lobby.Owner);
			s_lobbies.Add(lobby);
			SteamAPICall_t call = SteamAPI.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id });
			SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.Id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
			return call;
		}

		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			ulong me = SteamAPI.UserId.m_SteamID;
			EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
			if (lobby == null) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
			else if (!lobby.Members.Contains(me) && !lobby.Joinable) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
			else if (!lobby.Members.Contains(me) && lobby.MaxMembers > 0 && lobby.Members.Count >= lobby.MaxMembers) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
			else if (!lobby.Members.Contains(me)) lobby.Members.Add(me);
			return SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
		}

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null) return;
			lobby.Members.Remove(SteamAPI.UserId.m_SteamID);
			if (lobby.Members.Count == 0) s_lobbies.Remove(lobby);
			else if (lobby.Owner == SteamAPI.UserId.m_SteamID) lobby.Owner = lobby.Members[0];
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return lobby == null ? 0 : lobby.Members.Count;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return (lobby == null || iMember < 0 || iMember >= lobby.Members.Count) ? CSteamID.Nil : new CSteamID(lobby.Members[iMember]);
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return lobby == null ? CSteamID.Nil : new CSteamID(lobby.Owner);
		}

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null || lobby.Owner != SteamAPI.UserId.m_SteamID) return false;
			lobby.Data[pchKey] = pchValue ?? "";
			SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.Id, m_ulSteamIDMember = lobby.Id, m_bSuccess = 1 });
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			string value;
			return (lobby != null && lobby.Data.TryGetValue(pchKey, out value)) ? value : "";
		}

		public static bool DeleteLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return lobby != null && lobby.Owner == SteamAPI.UserId.m_SteamID && lobby.Data.Remove(pchKey);
		}

		public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null) return;
			lobby.MemberData[pchKey] = pchValue ?? "";
			SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.Id, m_ulSteamIDMember = SteamAPI.UserId.m_SteamID, m_bSuccess = 1 });
		}

		public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			string value;
			return (lobby != null && steamIDUser == SteamAPI.UserId && lobby.MemberData.TryGetValue(pchKey, out value)) ? value : "";
		}

		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null || lobby.Owner != SteamAPI.UserId.m_SteamID) return false;
			lobby.Joinable = bLobbyJoinable;
			return true;
		}

		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null || lobby.Owner != SteamAPI.UserId.m_SteamID) return false;
			lobby.Type = eLobbyType;
			return true;
		}

		public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null || lobby.Owner != SteamAPI.UserId.m_SteamID) return false;
			lobby.MaxMembers = cMaxMembers;
			return true;
		}

		public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return lobby == null ? 0 : lobby.MaxMembers;
		}

		// Only friends can be invited, and the user has none: the invite fails.
		public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
		{
			SteamAPI.Check();
			return false;
		}
	}
}
