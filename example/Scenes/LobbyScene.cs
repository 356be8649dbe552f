// Builder of SceneLobby: what SystemLobby, GuiLobby, CameraLobby, LobbyBall and the player prefab look up:
// the floor, the spawn pipe's points, the team zones, the parts zone and the crusher, the level levers
// (LevelA readies up, LevelC/LevelD turn the arena wheel), the arena wheel, the lobby ball, the camera and the texts.
using System.IO;
using UnityEngine;

namespace Example
{
	public static class LobbyScene
	{
		/// <summary>
		/// Floor box: centre y = FLOOR_TOP - 1 and height 2, so its top is at FLOOR_TOP; width 2 *
		/// 20 = 40 spans x -20..20.
		/// </summary>
		public const float FLOOR_TOP = 0f;
		public const float FLOOR_HALF_WIDTH = 20f;
		/// <summary>
		/// The zones are 3 high and centred at y 1.5, so their bottoms rest on the floor top (1.5 -
		/// 1.5 = 0).
		/// </summary>
		public static readonly Vector2 TEAM_A_POS = new Vector2(-9f, 1.5f);
		public static readonly Vector2 TEAM_B_POS = new Vector2(9f, 1.5f);
		public static readonly Vector2 PARTS_POS = new Vector2(-14f, 1.5f);
		public static readonly Vector2 CRUSHER_POS = new Vector2(14f, 1.5f);
		/// <summary>
		/// The levers are 1.5 high and centred at y 0.75, so they also stand on the floor top.
		/// </summary>
		public static readonly Vector2 READY_LEVER_POS = new Vector2(0f, 0.75f);
		public static readonly Vector2 WHEEL_LEVER_C_POS = new Vector2(-5f, 0.75f);
		public static readonly Vector2 WHEEL_LEVER_D_POS = new Vector2(-3.5f, 0.75f);
		public static readonly Vector2 WHEEL_POS = new Vector2(-4f, 6f);
		public const float WHEEL_SPEED = 90f;   // degrees a second while LevelC (forward) or LevelD (back) is on

		public static void Build()
		{
			// Floor: the Environment layer is one of the layers players stand on (Constants.LAYER_PLAYER_COLLIDE)
			var floor = Util.Make("Floor", null);
			floor.layer = (int)eLayers.Environment;
			floor.transform.position = new Vector3(0f, FLOOR_TOP - 1f, 0f);
			floor.AddComponent<BoxCollider2D>().size = new Vector2(2f * FLOOR_HALF_WIDTH, 2f);
			floor.AddComponent<SpriteRenderer>().sprite = Util.Sprite("LobbyFloor");

			// Zones the players walk into
			var teamA = Zone("TeamA", Constants.TAG_LOBBY_TEAMA, TEAM_A_POS, new Vector2(2f, 3f));
			var teamB = Zone("TeamB", Constants.TAG_LOBBY_TEAMB, TEAM_B_POS, new Vector2(2f, 3f));
			Zone("Parts", Constants.TAG_LOBBY_PARTS, PARTS_POS, new Vector2(2f, 3f));
			var crusher = Zone("Crusher", Constants.TAG_LOBBY_DISCONNECT, CRUSHER_POS, new Vector2(2f, 3f)).AddComponent<PowerTools.SpriteAnim>();
			// In team order, matching m_teamSelectObjects below: A, then B.
			var teamAnims = new[] { teamA.AddComponent<Animator>(), teamB.AddComponent<Animator>() };

			// Level levers: a LevelControls with its Controls as children
			var levelControls = Util.Make("LevelControls", null);
			Lever(levelControls.transform, eControl.LevelA, READY_LEVER_POS);
			Lever(levelControls.transform, eControl.LevelC, WHEEL_LEVER_C_POS);
			Lever(levelControls.transform, eControl.LevelD, WHEEL_LEVER_D_POS);
			// AddComponent on an active object runs Awake at once, so the three levers are already
			// children when LevelControls wakes.
			var controls = levelControls.AddComponent<LevelControls>();

			// Arena wheel: its angle picks the arena (sector 0 is "random"); LevelC/LevelD turn it
			var wheel = Util.Make("ArenaWheel", null);
			wheel.transform.position = WHEEL_POS;
			wheel.AddComponent<SpriteRenderer>().sprite = Util.Sprite("ArenaWheel");
			// The control fields are bit masks with one bit per eControl: LevelC turns the wheel
			// forward, LevelD back.
			Util.Add<MovingPartRotate>(wheel, "m_levelControls", controls, "m_speed", WHEEL_SPEED,
				"m_controlPositive", 1 << (int)eControl.LevelC, "m_controlNegative", 1 << (int)eControl.LevelD);

			// Lobby ball: a body with a no-bounce trigger the players kick, and the visual LobbyBall moves
			var ball = Util.Make("LobbyBall", null);
			ball.transform.position = new Vector3(6f, 3f, 0f);
			ball.AddComponent<Rigidbody2D>();
			ball.AddComponent<CircleCollider2D>().radius = 0.4f;
			var noBounce = Util.Make("BallNoBounce", ball.transform);
			var noBounceCollider = noBounce.AddComponent<CircleCollider2D>();
			noBounceCollider.isTrigger = true;
			// The trigger's radius is 0.1 larger than the solid collider's 0.4, so a player
			// reaches the trigger before the body.
			noBounceCollider.radius = 0.5f;
			var ballVisual = Util.Make("Visual", ball.transform);
			ballVisual.AddComponent<SpriteRenderer>().sprite = Util.Sprite("LobbyBall");
			ballVisual.AddComponent<LobbyBall>();

			// Camera: the game camera (players' name tags, the crusher's shake) kept wide by CameraLobby
			var camGo = Util.Make("CameraLobby", null);
			// z -10 puts the camera in front of the sprites at z 0. Size 10 equals CameraGame's
			// m_orthographicSizeMin.
			camGo.transform.position = new Vector3(0f, 4f, -10f);
			var cam = camGo.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 10f;
			camGo.AddComponent<ScreenShake2D>();
			Util.Add<CameraGame>(camGo, "m_orthographicSizeMin", 10f, "m_offset", 4f);
			// The minimum width is the floor's full 40 units.
			Util.Add<CameraLobby>(camGo, "m_minWidth", 2f * FLOOR_HALF_WIDTH);

			// The lobby texts
			var canvasGo = Util.MakeUI("CanvasLobby", null);
			Util.Add<Canvas>(canvasGo).worldCamera = cam;
			var gui = Util.MakeUI("GuiLobby", canvasGo.transform);
			Util.Add<GuiLobby>(gui,
				"m_textStatus", Util.Text("Status", gui.transform, ""),
				"m_textCountdown", Util.Text("Countdown", gui.transform, ""),
				"m_textReady", Util.Text("Ready", gui.transform, ""));

			// The lobby system, with its states and the spawn pipe's points
			var lobby = Util.Make("SystemLobby", null);
			lobby.AddComponent<PhotonView>();
			Ui.States(lobby, ("Start", null), ("EndWait", null), ("End", null));
			Util.Add<SystemLobby>(lobby,
				"m_prefabPlayer", PlayerPrefab.Create(),
				"m_playerSpawnPositionMin", new Vector2(-0.5f, 7f),
				"m_playerSpawnPositionMax", new Vector2(0.5f, 7f),
				"m_arenaSelectWheel", wheel.transform,
				"m_teamSelectObjects", new[] { teamA, teamB },
				"m_teamSelectAnims", teamAnims,
				"m_crusher", crusher,
				"m_animCrusher", Util.Anim("Crusher", 0.5f));
		}

		// A trigger zone with a tag
		static GameObject Zone(string name, string tag, Vector2 position, Vector2 size)
		{
			var go = Util.Make(name, null);
			go.tag = tag;
			go.transform.position = position;
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = size;
			go.AddComponent<SpriteRenderer>().sprite = Util.Sprite(name);
			return go;
		}

		// A lever players switch with ButtonB while standing in its trigger
		static Control Lever(Transform parent, eControl control, Vector2 position)
		{
			var go = Util.Make(control.ToString(), parent);
			go.tag = Constants.TAG_CONTROL;
			go.transform.position = position;
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(1f, 1.5f);
			// The sprite names come from the enum name, e.g. "LevelAOff" and "LevelAOn".
			Sprite off = Util.Sprite(control + "Off");
			go.AddComponent<SpriteRenderer>().sprite = off;
			return Util.Add<Control>(go, "m_control", control, "m_spriteOff", off, "m_spriteOn", Util.Sprite(control + "On"),
				"m_linkedControls", new Control[0]);
		}

		// `show` extra: the players (any scene)
		public static void ShowPlayers(TextWriter o)
		{
			if (!Singleton<SystemPlayers>.GetValid())
				return;
			foreach (PlayerData p in SystemPlayers.GetPlayers())
			{
				GameObject go = p.GetGameObject();
				o.WriteLine("player " + p.GetName() + ": id " + p.GetId()
					+ "  network id " + p.GetNetworkId() + (p.GetLocal() ? " local" : " remote") + (p.GetAssigned() ? "" : " unassigned")
					+ "  input " + (p.GetInput() != null ? p.GetInput().GetDeviceId().ToString() : "net")
					+ "  team " + (p.GetTeamId() < 0 ? "none" : p.GetTeamId() + " (" + p.GetTeam().m_name + ")")
					+ "  ready " + (p.GetReady() ? "yes" : "no")
					+ (go != null ? "  pos " + Program.Pos(go.transform.position) : "")
					+ "  parts " + string.Join(",", p.GetPlayerParts().ConvertAll(part => part.m_name)));
			}
			if (Systems.Lobby != null)
			{
				LevelControls controls = SystemLobby.GetLevelControls();
				o.WriteLine("lobby: " + Systems.Lobby.GetReadyState()
					+ "  levers A " + OnOff(controls, eControl.LevelA) + " C " + OnOff(controls, eControl.LevelC) + " D " + OnOff(controls, eControl.LevelD)
					+ "  wheel " + Program.F(((Transform)Util.Get(Systems.Lobby, "m_arenaSelectWheel")).eulerAngles.z)
					+ "  arena id " + Util.Get(Systems.Lobby, "m_arenaId"));   // (set when the lobby ends, from the wheel; -1: random)
			}
		}

		static string OnOff(LevelControls controls, eControl control)
		{
			// With no LevelControls every lever reads "off".
			return controls != null && controls.GetControlVisuallyOn(control) ? "on" : "off";
		}
	}
}
