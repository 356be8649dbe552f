// Online play on the in-process Photon stand-in and the Steam stand-in (issue 12): one test a job, the net rules grouped.
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
	public class NetTests
	{
		/// <summary>
		/// Runs command lines through the example program; their output is thrown away.
		/// </summary>
		static void Run(params string[] lines)
		{
			foreach (string line in lines)
				Example.Program.Run(line, TextWriter.Null);
		}

		/// <summary>
		/// Queues a click, steps once and requires the click to be used, so a button that was not
		/// drawn fails here.
		/// </summary>
		static void Click(string button)
		{
			GUI.PendingClicks.Add(button);
			Engine.Step(1);
			Assert.DoesNotContain(button, GUI.PendingClicks);
		}

		static string Scene { get { return SceneManager.GetActiveScene().name; } }

		// Boots to the main menu past the intro
		static void Menu()
		{
			Game.Boot();
			Run("press escape", "frames 10");
		}

		// Main menu: Type (Offline -> Private hosts a party; -> Public), then Play
		static void PlayOnline(bool isPublic)
		{
			Menu();
			// Down moves to Type, and Enter changes Offline to Private, which hosts a party.
			Run("press down", "press enter", "frames 2");
			if (isPublic)
				Run("press enter", "frames 2");
			Run("press up", "press enter", "frames 5");
		}

		[Fact]
		public void Party_HostShowsPartyOfOne_InviteWithoutFriends_AllowJoin_Leave()
		{
			Menu();
			var party = Object.FindObjectOfType<MenuParty>();               // the party panel, shown with the main menu
			Assert.NotNull(party);
			Run("press down", "press enter", "frames 2");                  // Type: Offline -> Private hosts the party
			Assert.Equal(SystemNet.ePartyState.Host, Systems.Net.PartyState);
			Assert.Equal(SystemSteam.eLobbyState.Created, SystemSteam.GetLobbyState());
			Assert.Equal(1, Systems.Net.GetPartySize());
			Assert.Equal("Main", Object.FindObjectOfType<MenuMain>().GetComponent<StateMachine>().GetStateName());
			// The party of one in MenuParty's shown texts: the leader, Invite, the leave button, no member lines
			var texts = party.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).Where(t => t != "").OrderBy(t => t);
			Assert.Equal(new[] { "CANCEL", "Invite Friends", "Player (Leader)" }, texts);
			Assert.Empty(SystemSteam.GetLobbyMemberNames());
			Run("press tab", "frames 2");                                  // invite: Steam's dialog, nobody to invite
			Assert.Contains("Steam overlay: invite friends to lobby " + Example.Util.Get(Systems.Steam, "m_lobbyId") + " (friends of Player: none)", Game.Log);

			Systems.Net.SetPartyAllowJoin(false);                           // Options "Party Join" item
			Assert.False(SystemSteam.GetFriendsCanJoin());

			Run("press delete", "frames 2");                               // leave
			Assert.Equal(SystemNet.ePartyState.None, Systems.Net.PartyState);
			Assert.Equal(SystemSteam.eLobbyState.None, SystemSteam.GetLobbyState());
			// Leaving puts Photon back offline, still in a room.
			Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
		}

		// Boots to the main menu, the user's Steam friends Ann and Bob (the test clears them when done)
		static void MenuWithFriends()
		{
			// Set before the boot and cleared in finally, so other tests start with no friends.
			System.Environment.SetEnvironmentVariable("STEAM_FRIENDS", "Ann,Bob");
			Menu();
		}

		static string[] PartyTexts()
		{
			return Object.FindObjectOfType<MenuParty>().GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).Where(t => t != "").OrderBy(t => t).ToArray();
		}

		[Fact]
		public void Party_AFriendJoinsTheUsersParty_InviteOnlyByTheDialog_TheRoomExpectsThem()
		{
			MenuWithFriends();
			try
			{
				Systems.Net.SetPartyAllowJoin(false);                       // Options: Invite Only
				Run("press down", "press enter", "frames 2");              // Type: Private hosts the party, no invite dialog
				Run("steam join Bob");
				// With invite only, a join without an invitation is refused and the party stays at
				// one.
				Assert.Contains("Steam: Bob can't join Player's lobby: it is invitation only", Game.Log);
				Assert.Equal(1, Systems.Net.GetPartySize());
				Run("press tab", "steam join Bob");                        // the dialog invites the friends it lists
				Assert.Equal(2, Systems.Net.GetPartySize());
				Assert.Equal(new[] { "Bob", "CANCEL", "Invite Friends", "Player (Leader)" }, PartyTexts());

				Run("press up", "press enter", "frames 5");                // Play: the private room, sized and expecting the party
				// Single: Bob is the only other lobby member.
				string bob = SystemSteam.GetLobbyPlayerIds().Single();
				// Each friend id is followed by ", ".
				Assert.Contains("Creating room for party.  Friend ids: " + bob + ", ", Game.Log);
				// One friend id + 2 = 3; a party of one gives 0 + 2 = 2, as in the private match
				// below.
				Assert.Equal(3, PhotonNetwork.room.MaxPlayers);
				Assert.True(Systems.Net.GetWaitingForPartyToJoin());
				Run("steam leave Bob");
				Assert.Equal(1, Systems.Net.GetPartySize());
				// Once the friend leaves, the room no longer waits for the party.
				Assert.False(Systems.Net.GetWaitingForPartyToJoin());
			}
			finally { System.Environment.SetEnvironmentVariable("STEAM_FRIENDS", null); }
		}

		[Fact]
		public void Party_TheUserJoinsAFriendsParty_WaitsForTheLeader_LeavesOrIsLeft()
		{
			MenuWithFriends();
			try
			{
				Run("steam invite Bob");                                   // accepted in the overlay
				Assert.Equal(SystemNet.ePartyState.Member, Systems.Net.PartyState);
				Assert.Equal(SystemSteam.eLobbyState.Joined, SystemSteam.GetLobbyState());
				Assert.Equal(new[] { "Bob (Leader)", "Invite Friends", "LEAVE", "Player" }, PartyTexts());
				Run("frames 2");
				Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text == "Waiting for party leader");
				Assert.Equal("", SystemSteam.GetPartyId());                 // Bob's game publishes no room: nothing to join yet
				Assert.Equal(SystemNet.eRoomState.None, Systems.Net.RoomState);

				// A member leaves with backspace; the host above left with delete.
				Run("press backspace", "frames 2");                        // the user leaves
				Assert.Equal(SystemNet.ePartyState.None, Systems.Net.PartyState);
				Assert.Equal(SystemSteam.eLobbyState.None, SystemSteam.GetLobbyState());

				Run("steam invite Bob");
				Assert.Equal(SystemNet.ePartyState.Member, Systems.Net.PartyState);
				Run("steam leave Bob");                                    // the leader leaves: the party ends
				Assert.Equal(SystemNet.ePartyState.None, Systems.Net.PartyState);
				Assert.Equal(SystemSteam.eLobbyState.None, SystemSteam.GetLobbyState());
				// A name not listed in STEAM_FRIENDS can't join, and this is logged.
				Run("steam join Zed");
				Assert.Contains("Steam: Zed is not a friend of Player (STEAM_FRIENDS)", Game.Log);
			}
			finally { System.Environment.SetEnvironmentVariable("STEAM_FRIENDS", null); }
		}

		[Fact]
		public void PrivateMatch_PartyHostCreatesHiddenRoom_AndLoadsLobby()
		{
			PlayOnline(false);
			Assert.Equal("SceneLobby", Scene);
			Assert.True(Systems.Net.IsOnline && !Systems.Net.IsPublic);
			Assert.False(PhotonNetwork.room.IsVisible);
			Assert.Equal(2, PhotonNetwork.room.MaxPlayers);                // the party's ids (none but the host's) + 2
			// "IP" is false for a private room and true for a public one.
			Assert.Equal(false, PhotonNetwork.room.CustomProperties["IP"]);
			Assert.Equal(-1, Systems.Net.GetHomeTeam());
		}

		[Fact]
		public void PublicMatch_LobbyAsMaster_ArenaThroughLoadLevel_QuitReturnsToMenuOffline()
		{
			PlayOnline(true);
			Assert.Equal("SceneLobby", Scene);
			Assert.True(Systems.Net.IsPublic && PhotonNetwork.room.IsVisible);
			Assert.Equal(true, PhotonNetwork.room.CustomProperties["IP"]);
			Run("press up", "frames 30");                                    // a player joins: a net id, the home team
			Assert.Equal(SystemLobby.eReadyState.SearchingForOpponent, Systems.Lobby.GetReadyState());

			// An opponent would hide the room and ready up; the master then starts the match
			Systems.Match.StartMatch(0);
			Engine.Step(5);
			Assert.Equal(Example.Prefabs.ARENA_SCENES[0], Scene);
			Assert.Equal(SystemMatch.eState.Paused, Systems.Match.GetMatchState());   // the intro; the master runs the clock
			Assert.Equal(240f, Systems.Match.GetTimeLimit());                // public matches are timed by Constants
			Hashtable props = PhotonNetwork.room.CustomProperties;
			Assert.Equal((byte)eMatchMode.Timed, props["MM"]);
			Assert.True(props["MV"] is byte && props["MP0"] is int[] && props["MP1"] is int[]);

			// Escape pauses; Down, Down, Enter picks Quit, which asks whether to forfeit.
			Run("press escape", "frames 5", "press down", "press down", "press enter", "frames 30");  // Pause, Quit: forfeit?
			Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text == "FORFEIT THE MATCH?");
			Run("press enter", "frames 2");
			Assert.Equal("SceneMenuMain", Scene);
			Assert.True(PhotonNetwork.offlineMode && Systems.Net.RoomState == SystemNet.eRoomState.None);
			Assert.Equal(SystemNet.ePartyState.Host, Systems.Net.PartyState);   // the party stays
		}

		[Fact]
		public void Region_OptionReachesConnection()
		{
			Menu();
			Systems.OptionsData.PreferredRegion = CloudRegionCode.usw;       // what Options' Region item sets
			Run("press down", "press enter", "frames 2", "press enter", "frames 2", "press up", "press enter", "frames 5");  // Public
			Assert.Equal(CloudRegionCode.us, PhotonNetwork.CloudRegion);   // public games: usw and cae play in us
			Systems.Net.Disconnect();
			Systems.OptionsData.PreferredRegion = CloudRegionCode.jp;
			// When matchmaking starts directly, jp is kept as it is.
			Systems.Net.StartMatchmakingPublic();
			Engine.Step(3);
			Assert.Equal(CloudRegionCode.jp, PhotonNetwork.CloudRegion);
		}

		[Fact]
		public void PhotonTestMenu_ButtonsRun()
		{
			Game.Boot();
			Run("load SceneTestRobin", "frames 1");
			var menu = Object.FindObjectOfType<MenuPhotonTest>();
			Click("Play Offline");
			Engine.Step(1);
			Assert.Equal("SceneTestRobin", Scene);
			// Unity's == reports a destroyed object as null, so the MenuPhotonTest found before
			// the reload is gone.
			Assert.True(menu == null);                                     // the scene was loaded again

			Click("Play Online");
			Engine.Step(3);
			Assert.True(Systems.Net.IsOnline);
			Assert.Contains("Ready", GUI.Drawn);
			menu = Object.FindObjectOfType<MenuPhotonTest>();
			Click("Ready");
			Engine.Step(1);
			// After Ready the menu is gone, but the client stays online.
			Assert.True(menu == null && Systems.Net.IsOnline);
			Click("Cancel");
			Engine.Step(1);
			Assert.True(PhotonNetwork.offlineMode);
			Assert.Equal(SystemNet.eRoomState.None, Systems.Net.RoomState);
			Assert.Contains("Play Online", GUI.Drawn);
		}

		// The net rules: player id hand-out by the master, home teams, decoding of the match-state sync
		[Fact]
		public void Rules_PlayerIds_HomeTeam_MatchSync()
		{
			PlayOnline(true);

			// Home team: the master draws 0 or 1 and publishes it as "HT" = (team == 1); joiners take the other one
			int home = Systems.Net.GetHomeTeam();
			Assert.InRange(home, 0, 1);
			// "HT" holds a bool that is true only for team 1.
			Assert.Equal(home == 1, PhotonNetwork.player.CustomProperties["HT"]);

			// Player ids: a player joining on this client asks the master (here: itself) for an id; the master hands out ids from
			// NET_ID_START + 1, the owner re-keys its player (network id = its actor) and puts it in the home team
			Run("press up");                                                 // joins in the lobby
			PlayerData local = SystemPlayers.GetPlayers().Single();
			// The local player has id 1073741824 and network id 1, and is in the home team.
			Assert.Equal(new[] { 1073741824, 1, home }, new[] { local.GetId(), local.GetNetworkId(), local.GetTeamId() });
			Assert.True(local.GetLocal());
			// A request for network id 2 comes from another client; the master hands out the next
			// id.
			Systems.Net.SendGlobalEvent(eNetEvent.RequestPlayerId, ReceiverGroup.MasterClient, 0, 2);       // another client's player
			// The next id is one above the local player's.
			PlayerData remote = SystemPlayers.GetPlayer(1073741825);
			Assert.Equal(2, remote.GetNetworkId());
			Assert.False(remote.GetLocal());

			// Match-state sync: (float timer, byte state, byte goals0, byte goals1) as the master sends it
			Systems.Net.SendGlobalEventViaServer(eNetEvent.MatchSync, PhotonNetwork.player, 12.5f, (byte)SystemMatch.eState.InProgress, (byte)2, (byte)1);
			Engine.Step(1);
			Assert.Equal(12.5f, Systems.Match.GetMatchTimer());
			Assert.Equal(SystemMatch.eState.InProgress, Systems.Match.GetMatchState());
			Assert.Equal(new[] { 2, 1 }, Systems.Match.GetGoals());
			Systems.Net.SendGlobalEventViaServer(eNetEvent.MatchSync, PhotonNetwork.player, 30f, (byte)SystemMatch.eState.Complete, (byte)2, (byte)3);
			Engine.Step(1);
			// With 2 goals to 3, TeamB wins.
			Assert.Equal(SystemMatch.eResult.TeamB, Systems.Match.GetResult());
		}
	}
}
