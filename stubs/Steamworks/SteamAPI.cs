// Stand-in for Steamworks.NET's SteamAPI, SteamUser, SteamFriends and CSteamID: one signed-in local user (STEAM_USER_NAME, default "Player"), no friends.
using System;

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
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { SteamAPI.Check(); return SteamAPI.UserName; }
	}
}
