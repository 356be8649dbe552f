// Stand-in for Steamworks.NET's SteamMatchmaking (the lobbies a party meets in, with their callbacks) and, as SteamFriendClient, the Steam
// clients of the user's friends, which the host drives (a stand-in API: a friend's own client is not in this process). The lobbies are kept
// here: members (the first is the owner; when the owner leaves the next one is), the data the owner sets, the type and who was invited.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public enum ELobbyType
	{
		k_ELobbyTypePrivate = 0,     // by invitation only
		k_ELobbyTypeFriendsOnly = 1, // members' friends join from their friends list
	}

	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1,
		k_EChatRoomEnterResponseDoesntExist = 2,
	}

	public struct LobbyCreated_t { public ulong m_ulSteamIDLobby; }
	public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
	public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; }
	public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }

	public static class SteamMatchmaking
	{
		internal class Lobby
		{
			public ulong m_id;
			public ELobbyType m_type;
			public List<ulong> m_members = new List<ulong>();
			public List<ulong> m_invited = new List<ulong>();
			public Dictionary<string, string> m_data = new Dictionary<string, string>();
		}

		internal static readonly List<Lobby> s_lobbies = new List<Lobby>();
		static ulong s_lastId = 0x0186000000000000UL; // lobby ids: a chat room's SteamID with the lobby flags

		static SteamMatchmaking()
		{
			UnityEngine.Engine.OnReset += s_lobbies.Clear;
		}

		internal static ulong User { get { return SteamAPI.UserId.m_SteamID; } }

		// Answered by LobbyCreated_t
		public static void CreateLobby(ELobbyType eLobbyType)
		{
			SteamAPI.Check();
			SteamAPI.Post(new LobbyCreated_t { m_ulSteamIDLobby = NewLobby(User, eLobbyType).m_id });
		}

		// Answered by LobbyEnter_t
		public static void JoinLobby(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby != null)
			{
				Enter(lobby, User);
			}
			SteamAPI.Post(new LobbyEnter_t
			{
				m_ulSteamIDLobby = steamIDLobby.m_SteamID,
				m_EChatRoomEnterResponse = (uint)(lobby != null ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess : EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist)
			});
		}

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			if (lobby != null)
			{
				Remove(lobby, User);
			}
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return new CSteamID(lobby != null ? lobby.m_members[0] : 0);
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			return lobby != null ? lobby.m_members.Count : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			SteamAPI.Check();
			return new CSteamID(Find(steamIDLobby).m_members[iMember]);
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			SteamAPI.Check();
			Lobby lobby = Find(steamIDLobby);
			string value;
			return lobby != null && lobby.m_data.TryGetValue(pchKey, out value) ? value : string.Empty;
		}

		// The owner's only
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			SteamAPI.Check();
			Lobby lobby = Owned(steamIDLobby);
			if (lobby != null)
			{
				lobby.m_data[pchKey] = pchValue;
			}
			return lobby != null;
		}

		// The owner's only
		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
		{
			SteamAPI.Check();
			Lobby lobby = Owned(steamIDLobby);
			if (lobby != null)
			{
				lobby.m_type = eLobbyType;
			}
			return lobby != null;
		}

		// The overlay's invite dialog invites a friend
		internal static void Invite(CSteamID steamIDLobby, CSteamID friend)
		{
			Lobby lobby = Find(steamIDLobby);
			if (lobby != null)
			{
				lobby.m_invited.Add(friend.m_SteamID);
			}
		}

		static Lobby Find(CSteamID steamIDLobby)
		{
			return s_lobbies.Find(item => item.m_id == steamIDLobby.m_SteamID);
		}

		static Lobby Owned(CSteamID steamIDLobby)
		{
			Lobby lobby = Find(steamIDLobby);
			return lobby != null && lobby.m_members[0] == User ? lobby : null;
		}

		internal static Lobby NewLobby(ulong owner, ELobbyType type)
		{
			var lobby = new Lobby { m_id = ++s_lastId, m_type = type };
			lobby.m_members.Add(owner);
			s_lobbies.Add(lobby);
			return lobby;
		}

		// The user hears of another member entering or leaving a lobby the user is in (on a later frame)
		internal static void Enter(Lobby lobby, ulong member)
		{
			lobby.m_members.Add(member);
			if (member != User && lobby.m_members.Contains(User))
			{
				SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby.m_id });
			}
		}

		internal static void Remove(Lobby lobby, ulong member)
		{
			lobby.m_members.Remove(member);
			if (lobby.m_members.Count == 0)
			{
				s_lobbies.Remove(lobby);
			}
			else if (lobby.m_members.Contains(User))
			{
				SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby.m_id });
			}
		}
	}

	// A friend's own Steam client, as the host drives it: each call says what the friend does. A friend is in one lobby at a time.
	public static class SteamFriendClient
	{
		// NAME enters the user's lobby from the friends list: one open to friends, or one that NAME was invited to
		public static void Join(string name)
		{
			ulong friend = Friend(name);
			if (friend == 0)
			{
				return;
			}
			SteamMatchmaking.Lobby lobby = SteamMatchmaking.s_lobbies.Find(item => item.m_members.Contains(SteamMatchmaking.User));
			if (lobby == null)
			{
				Console.WriteLine("Steam: " + name + " finds no lobby of " + SteamAPI.UserName + "'s to join");
			}
			else if (lobby.m_type == ELobbyType.k_ELobbyTypePrivate && !lobby.m_invited.Contains(friend))
			{
				Console.WriteLine("Steam: " + name + " can't join " + SteamAPI.UserName + "'s lobby: it is invitation only");
			}
			else
			{
				LeaveAll(friend);
				SteamMatchmaking.Enter(lobby, friend);
			}
		}

		// NAME, in a lobby of NAME's own, invites the user, and the user accepts in the overlay
		public static void Invite(string name)
		{
			ulong friend = Friend(name);
			if (friend != 0)
			{
				LeaveAll(friend);
				SteamMatchmaking.Lobby lobby = SteamMatchmaking.NewLobby(friend, ELobbyType.k_ELobbyTypeFriendsOnly);
				Console.WriteLine("Steam overlay: " + name + " invites " + SteamAPI.UserName + " to lobby " + lobby.m_id + ": accepted");
				SteamAPI.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby.m_id) });
			}
		}

		// NAME leaves the lobby that NAME is in
		public static void Leave(string name)
		{
			ulong friend = Friend(name);
			if (friend != 0 && !LeaveAll(friend))
			{
				Console.WriteLine("Steam: " + name + " is in no lobby");
			}
		}

		static ulong Friend(string name)
		{
			if (!SteamAPI.FriendNames.Contains(name))
			{
				Console.WriteLine("Steam: " + name + " is not a friend of " + SteamAPI.UserName + " (STEAM_FRIENDS)");
				return 0;
			}
			return SteamAPI.IdOf(name).m_SteamID;
		}

		static bool LeaveAll(ulong friend)
		{
			List<SteamMatchmaking.Lobby> lobbies = SteamMatchmaking.s_lobbies.FindAll(item => item.m_members.Contains(friend));
			lobbies.ForEach(lobby => SteamMatchmaking.Remove(lobby, friend));
			return lobbies.Count > 0;
		}
	}
}
