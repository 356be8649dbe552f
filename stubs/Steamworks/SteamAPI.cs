// Stand-in for Steamworks.NET's SteamAPI, SteamUser, SteamFriends and CSteamID: one signed-in local user (STEAM_USER_NAME, default "Player"), no friends;
// the overlay's invite dialog is printed.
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
			UnityEngine.Engine.OnReset += () => s_initialized = false;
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
	}

	public static class SteamFriends
	{
		// The signed-in user's friends: this user has none
		static readonly List<string> s_friendNames = new List<string>();

		public static string GetPersonaName() { SteamAPI.Check(); return SteamAPI.UserName; }

		// The overlay's dialog to invite friends into the lobby: it lists the user's friends
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			Console.WriteLine("Steam overlay: invite friends to lobby " + steamIDLobby + " (friends of " + SteamAPI.UserName + ": "
				+ (s_friendNames.Count > 0 ? string.Join(", ", s_friendNames) : "none") + ")");
		}
	}
}
