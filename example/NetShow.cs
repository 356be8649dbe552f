// `show` extras for online play: the Photon connection and room, the Steam party (the players' network ids: LobbyScene.ShowPlayers' lines), and the
// Photon test menu's IMGUI texts.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Example
{
	public static class NetShow
	{
		public static void Write(TextWriter o)
		{
			SystemNet net = SystemNet.Get;
			// With no SystemNet nothing is written, not even the party line, which does not itself
			// depend on Photon.
			if (net == null)
				return;

			// The checks run in this order: offline mode wins over connected, connected over
			// connecting, and anything left is disconnected.
			string connection = PhotonNetwork.offlineMode ? "offline" : PhotonNetwork.connected ? "online" : PhotonNetwork.connecting ? "connecting" : "disconnected";
			string line = "net: " + connection + ", room state " + net.RoomState;
			// Region and ping are only added for a real online connection, not in offline mode.
			if (!PhotonNetwork.offlineMode && PhotonNetwork.connected)
				line += ", region " + PhotonNetwork.CloudRegion + ", ping " + PhotonNetwork.GetPing();
			o.WriteLine(line);

			Room room = PhotonNetwork.room;
			// The room line and one line per Photon player appear only while inside a room.
			if (room != null)
			{
				PhotonPlayer master = PhotonNetwork.masterClient;
				o.WriteLine("room '" + room.Name + "': " + (net.IsPublic ? "public" : "private") + ", " + (room.IsVisible ? "visible" : "hidden")
					+ ", " + (room.IsOpen ? "open" : "closed") + ", players " + room.PlayerCount + "/" + room.MaxPlayers
					+ ", master " + (master == null ? "none" : "#" + master.ID + (master.IsLocal ? " (local)" : ""))
					+ ", home team " + net.GetHomeTeam() + Props(room.CustomProperties));
				foreach (PhotonPlayer p in PhotonNetwork.playerList)
					o.WriteLine("photon player #" + p.ID + (p.IsLocal ? " (local)" : "") + (p.IsMasterClient ? " (master)" : "") + " '" + p.NickName + "'" + Props(p.CustomProperties));
			}

			List<string> members = SystemSteam.GetLobbyMemberNames();
			// Leader and members are left out while the Steam lobby state is None. Members appear
			// only when the name list is non-empty.
			o.WriteLine("party: " + net.PartyState + ", lobby " + SystemSteam.GetLobbyState() + ", size " + net.GetPartySize()
				+ (SystemSteam.GetLobbyState() == SystemSteam.eLobbyState.None ? "" : ", leader " + SystemSteam.GetHostPlayerName()
					+ (members.Count > 0 ? ", members " + string.Join(", ", members) : ""))
				+ ", friends can join " + (net.GetPartyAllowJoin() ? "yes" : "no"));

			// The IMGUI texts are written only while a MenuPhotonTest object exists; GUI.Drawn's
			// entries are joined with " | ".
			if (UnityEngine.Object.FindObjectOfType<MenuPhotonTest>() != null)
				o.WriteLine("imgui: " + string.Join(" | ", GUI.Drawn));
		}

		/// <summary>
		/// Returns an empty string for null or empty properties, so the caller's line gets nothing
		/// appended. Entries are sorted ordinally so the order never depends on the hashtable's,
		/// e.g. b=2 and a=1 give ", props a=1 b=2".
		/// </summary>
		static string Props(ExitGames.Client.Photon.Hashtable props)
		{
			if (props == null || props.Count == 0)
				return "";
			var items = new List<string>();
			foreach (var pair in props)
				items.Add(pair.Key + "=" + Value(pair.Value));
			items.Sort(StringComparer.Ordinal);
			return ", props " + string.Join(" ", items);
		}

		/// <summary>
		/// Arrays are printed element by element in brackets, e.g. an int array of 1 and 2 gives
		/// "[1,2]". Every value goes through the invariant culture, so numbers print the same under
		/// any locale.
		/// </summary>
		static string Value(object value)
		{
			if (value is Array array)
			{
				var items = new List<string>();
				foreach (object item in array)
					items.Add(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
				return "[" + string.Join(",", items) + "]";
			}
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
