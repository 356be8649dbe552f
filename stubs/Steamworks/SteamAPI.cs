// Stand-in for Steamworks.NET's SteamAPI, SteamUser, SteamFriends, CSteamID and Callback: one signed-in local user (STEAM_USER_NAME, default "Player")
// and the friends named in STEAM_FRIENDS (separated by commas); the overlay's invite dialog is printed. Callbacks posted in one frame are handed on
// by RunCallbacks in a later one, as Steam's answers arrive.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public static class SteamAPI
	{
		static bool s_initialized;

		static SteamAPI()
		{
			UnityEngine.Engine.OnReset += () => { s_initialized = false; s_posted.Clear(); };
		}

		// Signs in the local user; the other Steam calls throw until this is done (as Steamworks.NET does).
		public static bool Init()
		{
			s_initialized = true;
			return true;
		}

		public static void Shutdown()
		{
			s_initialized = false;
		}

		// Hands each callback posted before this frame to its registered handlers
		public static void RunCallbacks()
		{
			Check();
			List<Action> due = s_posted.FindAll(item => item.Key < UnityEngine.Time.frameCount).ConvertAll(item => item.Value);
			s_posted.RemoveAll(item => item.Key < UnityEngine.Time.frameCount);
			due.ForEach(call => call());
		}

		// Posted callbacks: the frame each was posted in, and its hand-on
		static readonly List<KeyValuePair<int, Action>> s_posted = new List<KeyValuePair<int, Action>>();

		internal static void Post<T>(T param)
		{
			s_posted.Add(new KeyValuePair<int, Action>(UnityEngine.Time.frameCount, () => Callback<T>.s_handlers.ForEach(handler => handler(param))));
		}

		internal static void Check()
		{
			if (!s_initialized) throw new InvalidOperationException("SteamAPI.Init has not succeeded");
		}

		internal static string UserName
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
				return string.IsNullOrEmpty(name) ? "Player" : name;
			}
		}

		internal static List<string> FriendNames
		{
			get { return new List<string>((Environment.GetEnvironmentVariable("STEAM_FRIENDS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)); }
		}

		internal static CSteamID UserId { get { return IdOf(UserName); } }

		// A user's id: an individual-account SteamID whose account number comes from the name
		internal static CSteamID IdOf(string name)
		{
			uint account = 2166136261;
			foreach (char c in name) account = (account ^ c) * 16777619;
			return new CSteamID(76561197960265728UL + (account & 0x7FFFFFFF));
		}
	}

	// Steamworks.NET's callback registration: each T posted is handed to func in a later frame's SteamAPI.RunCallbacks
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		internal static readonly List<DispatchDelegate> s_handlers = new List<DispatchDelegate>();

		static Callback()
		{
			UnityEngine.Engine.OnReset += s_handlers.Clear;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			s_handlers.Add(func);
			return new Callback<T>();
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { SteamAPI.Check(); return SteamAPI.UserId; }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { SteamAPI.Check(); return SteamAPI.UserName; }

		// The user's or a friend's name (a lobby's members are these)
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			SteamAPI.Check();
			List<string> names = SteamAPI.FriendNames;
			names.Add(SteamAPI.UserName);
			return names.Find(name => SteamAPI.IdOf(name).m_SteamID == steamIDFriend.m_SteamID) ?? string.Empty;
		}

		// The overlay's dialog to invite friends into the lobby: it lists the user's friends, and invites them
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			List<string> friends = SteamAPI.FriendNames;
			friends.ForEach(name => SteamMatchmaking.Invite(steamIDLobby, SteamAPI.IdOf(name)));
			Console.WriteLine("Steam overlay: invite friends to lobby " + steamIDLobby + " (friends of " + SteamAPI.UserName + ": "
				+ (friends.Count > 0 ? string.Join(", ", friends) : "none") + ")");
		}
	}
}
