// Issue 7: input, local players joining, and the lobby up to the match start (SceneLobby and the MenuJoin screen).
using System.Collections.Generic;
using System.Linq;
using Example;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
	/// <summary>
	/// Each test boots the game afresh, then drives it with simulated keys and pad controls,
	/// stepping the engine before it reads scenes, players and UI text.
	/// </summary>
	public class LobbyTests
	{
		/// <summary>
		/// The step after LoadScene lets the lobby's objects load before a test reads them, such as
		/// its Status text.
		/// </summary>
		static void OpenLobby()
		{
			Game.Boot();
			SceneManager.LoadScene("SceneLobby");
			Engine.Step(1);
		}

		// Puts a player's avatar on the floor at x, as a hand in the editor would
		static void Place(PlayerData player, float x)
		{
			GameObject go = player.GetGameObject();
			// The transform and the Rigidbody2D are both set so the drawn position and the physics
			// body agree; one step then lets physics run from there.
			go.transform.position = new Vector3(x, LobbyScene.FLOOR_TOP, 0f);
			go.GetComponent<Rigidbody2D>().position = new Vector2(x, LobbyScene.FLOOR_TOP);
			Engine.Step(1);
		}

		[Fact]
		public void Input_KeyboardSetsAtStart_PadSetWhenActive_MenuInputFromPlayerThenDeviceThenKeyboard()
		{
			Game.Boot();
			Game.EmptyScene();
			// This list is held and read again after the pad joins: it grows from four to five
			// entries in place, so it is not a copy.
			List<PlayerInput> inputs = SystemInput.GetPlayerInputs();
			Assert.Equal(new[] { eInputDevice.KeyboardPrimary, eInputDevice.KeyboardB, eInputDevice.KeyboardC, eInputDevice.KeyboardD },
				inputs.Select(i => i.GetDeviceId()));

			// No player, no pad: the primary keyboard
			Input.SetKey(KeyCode.Return, true);
			Engine.Step(1);
			Assert.True(SystemInput.GetMenuInputDown(eInputButton.MenuOk, out PlayerInput from));
			// Assert.Same checks that it is the very same input object, not only one with the same
			// device id.
			Assert.Same(SystemInput.GetPrimaryKeyboardPlayerInput(), from);
			Input.SetKey(KeyCode.Return, false);
			Engine.Step(1);

			// A pad in use gets its own set, and its presses come from it
			var pad = new InputDevice("Pad");
			InputManager.AttachDevice(pad);
			pad.SetControl(InputControlType.Action1, 1f);
			Engine.Step(1);
			Assert.Equal(5, inputs.Count);
			Assert.Same(pad, inputs[4].Device);
			Assert.Equal((eInputDevice)0, inputs[4].GetDeviceId());
			Assert.True(SystemInput.GetMenuInputDown(eInputButton.MenuOk, out from));
			Assert.Same(inputs[4], from);
			pad.SetControl(InputControlType.Action1, 0f);
			Engine.Step(1);

			// An assigned player's press comes first
			Input.SetKey(KeyCode.W, true);
			Engine.Step(1);
			// Called directly while W is down, so the W keyboard's set (KeyboardB, as the last
			// assert shows) gets a player.
			Systems.Players.UpdateAssignPlayersOnButtonPress();
			Input.SetKey(KeyCode.W, false);
			Engine.Step(1);
			Input.SetKey(KeyCode.A, true);
			// LeftArrow on the primary keyboard is held in the same frame as A, so the result
			// shows that the assigned player's set wins over the primary keyboard.
			Input.SetKey(KeyCode.LeftArrow, true);
			Engine.Step(1);
			Assert.True(SystemInput.GetMenuInputDown(eInputButton.Left, out from));
			Assert.Equal(eInputDevice.KeyboardB, from.GetDeviceId());
		}

		[Fact]
		public void Join_JumpOnAFreeKeyboard_AddsAPlayerWhoSpawnsWithRandomParts_TheLobbyKnowsTheGuiCamera()
		{
			OpenLobby();
			Assert.Contains("JUMP</color> TO JOIN", Arena.Text("Status"));
			Assert.Same(Systems.Gui.GetCanvas().worldCamera, SystemLobby.GetCameraGUI());  // the GUI's camera, not the game camera

			Game.Press(KeyCode.UpArrow);
			Game.Press(KeyCode.UpArrow); // now P1's own jump: no second player
			// W joins P2 on KeyboardB; the thirty steps let both avatars spawn before they are
			// inspected.
			Game.Press(KeyCode.W);
			Engine.Step(30);

			List<PlayerData> players = SystemPlayers.GetPlayers();
			Assert.Equal(new[] { "P1", "P2" }, players.Select(p => p.GetName()));
			Assert.Equal(new[] { eInputDevice.KeyboardPrimary, eInputDevice.KeyboardB }, players.Select(p => p.GetInput().GetDeviceId()));
			Constants c = Constants.Get;
			foreach (PlayerData p in players)
			{
				Player avatar = p.GetGameObject().GetComponent<Player>();
				Assert.Same(p, avatar.GetData());
				Assert.True(avatar.GetComponent<PhotonView>().viewID > 0);
				List<PlayerPartData> parts = p.GetPlayerParts();
				Assert.Equal(6, parts.Count);
				// Part i must come from the i-th catalogue: body, head, legs, arms, hat, belt, in
				// that order.
				for (int i = 0; i < 6; ++i)
					Assert.Contains(parts[i], new[] { c.m_playerBodies, c.m_playerHeads, c.m_playerLegs, c.m_playerArms, c.m_playerHats, c.m_playerBelts }[i]);
				Assert.InRange(p.GetPlayerScale(), 0.89f, 1.12f);
			}
			Assert.Equal(2, Object.FindObjectsOfType<Player>().Length);
			Assert.Contains("CHOOSE</color> YOUR", Arena.Text("Status"));

			// the parts follow their attach nodes as an animation frame moves them, the first node (the body's) too
			Transform visuals = players[0].GetGameObject().transform.Find("Visuals");
			var nodes = visuals.GetComponent<PowerTools.SpriteAnimNodes>();
			nodes.SetPosition(0, new Vector2(0.1f, 0.3f));
			Engine.Step(1);
			foreach (PlayerPartData part in players[0].GetPlayerParts())
				if (part.m_node >= 0)
					Assert.Equal(nodes.GetPosition(part.m_node), visuals.Find(part.m_name).position);
		}

		[Fact]
		public void Walk_IntoTeamZone_SetsTeam_PartsZoneChangesParts_CrusherRemovesPlayer()
		{
			OpenLobby();
			Game.Press(KeyCode.UpArrow);
			Engine.Step(40);
			PlayerData p1 = SystemPlayers.GetPlayers()[0];
			GameObject avatar = p1.GetGameObject();

			// From 2.5 units right of the team A zone, 20 frames of LeftArrow must bring the
			// avatar to less than 1 unit right of it while it stays within half a unit of the
			// floor, and that joins team 0.
			Place(p1, LobbyScene.TEAM_A_POS.x + 2.5f);
			Arena.Hold(KeyCode.LeftArrow, 20);
			Assert.True(avatar.transform.position.x < LobbyScene.TEAM_A_POS.x + 1f);
			Assert.True(Mathf.Abs(avatar.transform.position.y - LobbyScene.FLOOR_TOP) < 0.5f);
			Assert.Equal(0, p1.GetTeamId());

			Place(p1, LobbyScene.PARTS_POS.x + 2.5f);
			// The scale is read before the walk, so a different value afterwards shows that the
			// parts zone rerolled the look; the part count stays six.
			float scale = p1.GetPlayerScale();
			Arena.Hold(KeyCode.LeftArrow, 20);
			Assert.NotEqual(scale, p1.GetPlayerScale());
			Assert.Equal(6, p1.GetPlayerParts().Count);

			Place(p1, LobbyScene.CRUSHER_POS.x - 2.5f);
			Arena.Hold(KeyCode.RightArrow, 20);
			Engine.Step(15);
			Assert.Empty(SystemPlayers.GetPlayers());
			// A destroyed GameObject is still a live C# reference; only UnityEngine.Object's ==
			// reports it as null, hence this form rather than Assert.Null.
			Assert.True(avatar == null);
		}

		[Fact]
		public void Ready_LeverStartsCountdown_WipeThenWheelsArenaLoads()
		{
			OpenLobby();
			Game.Press(KeyCode.UpArrow);
			Game.Press(KeyCode.W);
			Engine.Step(40);
			PlayerData p1 = SystemPlayers.GetPlayers()[0], p2 = SystemPlayers.GetPlayers()[1];
			p1.SetTeamId(0);
			p2.SetTeamId(1);
			Engine.Step(2);
			Assert.Contains("READY UP", Arena.Text("Status"));

			// Lever C turns the wheel 90 degrees a second: 80 frames point it at the second arena
			Place(p1, LobbyScene.WHEEL_LEVER_C_POS.x);
			Game.Press(KeyCode.DownArrow);
			Engine.Step(78);
			Game.Press(KeyCode.DownArrow);
			// At 60 frames a second, 80 frames are 4/3 s, so 120 degrees; the range allows 20
			// either way.
			Assert.InRange(GameObject.Find("ArenaWheel").transform.eulerAngles.z, 100f, 140f);

			// The ready lever starts the countdown
			Place(p1, LobbyScene.READY_LEVER_POS.x);
			Engine.Step(10); // the player lets go of lever C's handle
			Game.Press(KeyCode.DownArrow);
			Engine.Step(1);
			Assert.Equal(SystemLobby.eReadyState.ReadyTimer, Systems.Lobby.GetReadyState());
			Assert.Equal("3", Arena.Text("Countdown"));
			Engine.Step(120);
			Assert.Equal("1", Arena.Text("Countdown"));
			Engine.Step(65);
			// After 65 more steps the countdown is over: the Ready text reads STARTING MATCH and
			// the GUI has a Wipe item.
			Assert.Equal("STARTING\nMATCH", Arena.Text("Ready"));
			Assert.True(Systems.Gui.HasItem("Wipe"));
			Engine.Step(45);
			// Index 1 is loaded because the wheel was turned to the second arena above.
			Assert.Equal(Prefabs.ARENA_SCENES[1], SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void MenuJoin_JoinTeamReadyArenaList_StartsTheMatch()
		{
			Game.Boot();
			SceneManager.LoadScene("SceneMenuJoin");
			Engine.Step(2);
			Assert.Equal("Press JUMP to join", Arena.Text("Status"));

			// UpArrow and W together join two players, on the primary keyboard and on KeyboardB.
			Game.Press(KeyCode.UpArrow, KeyCode.W);
			// LeftArrow puts P1 on team 0 and D puts P2 on team 1, as the next assert reads.
			Game.Press(KeyCode.LeftArrow, KeyCode.D);
			List<PlayerData> players = SystemPlayers.GetPlayers();
			Assert.Equal(new[] { 0, 1 }, players.Select(p => p.GetTeamId()));
			Assert.All(players, p => Assert.False(p.GetReady()));
			Assert.Equal("Choose your teams", Arena.Text("Status"));

			Game.Press(KeyCode.UpArrow, KeyCode.W);
			Assert.All(players, p => Assert.True(p.GetReady()));
			Assert.Equal("Ready...", Arena.Text("Status"));
			Engine.Step(50);
			Assert.Equal("Play a random arena", Arena.Text("Status"));
			Assert.Equal(new[] { "Random", "Docks", "Factory" },
				GameObject.Find("Arenas").GetComponentsInChildren<ListMenuItem>().Select(i => i.GetComponentInChildren<UnityEngine.UI.Text>().text));

			// DownArrow moves from Random to Docks and Return picks it, so ARENA_SCENES[0] is the
			// Docks scene.
			Game.Press(KeyCode.DownArrow, KeyCode.Return);
			Engine.Step(1);
			Assert.Equal(Prefabs.ARENA_SCENES[0], SceneManager.GetActiveScene().name);
		}
	}
}
