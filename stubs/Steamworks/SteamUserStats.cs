// Stand-in for Steamworks.NET's SteamUserStats: the signed-in user's achievements and stats, kept by StoreStats in
// UserStats.txt in the cloud folder ("achievement NAME" and "stat NAME VALUE" lines). Steam's overlay shows each new unlock and the progress the game indicates: printed here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Steamworks
{
	public static class SteamUserStats
	{
		// Set since the last StoreStats: the stored line by its key ("achievement NAME" or "stat NAME")
		static readonly Dictionary<string, string> s_changed = new Dictionary<string, string>();

		static SteamUserStats()
		{
			UnityEngine.Engine.OnReset += s_changed.Clear;
		}

		public static bool SetAchievement(string pchName)
		{
			SteamAPI.Check();
			s_changed["achievement " + pchName] = "achievement " + pchName;
			return true;
		}

		public static bool SetStat(string pchName, float fData)
		{
			SteamAPI.Check();
			s_changed["stat " + pchName] = "stat " + pchName + " " + fData.ToString(CultureInfo.InvariantCulture);
			return true;
		}

		// Steam's overlay shows an achievement's progress: printed
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			SteamAPI.Check();
			Console.WriteLine("Steam overlay: achievement progress " + pchName + " " + nCurProgress + "/" + nMaxProgress);
			return true;
		}

		// Sends what was set to the user's stored stats; an achievement not stored before pops up on the overlay
		public static bool StoreStats()
		{
			SteamAPI.Check();
			string path = Path.Combine(SteamRemoteStorage.CloudFolder, "UserStats.txt");
			var stored = new Dictionary<string, string>();
			foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
				stored[line.StartsWith("stat ") ? line.Substring(0, line.LastIndexOf(' ')) : line] = line;
			foreach (KeyValuePair<string, string> change in s_changed)
			{
				if (!stored.ContainsKey(change.Key) && change.Key.StartsWith("achievement "))
					Console.WriteLine("Steam overlay: achievement unlocked " + change.Key.Substring("achievement ".Length));
				stored[change.Key] = change.Value;
			}
			s_changed.Clear();
			File.WriteAllLines(path, stored.Values);
			return true;
		}
	}
}
