// Builder of the arena scenes (Prefabs.ARENA_SCENES): what SystemGame, Mech, Player, Ball, GoalTrigger, GuiGame,
// CameraGame and the level objects look up. One flat arena by the sea, one with a raised middle and the level
// objects that only arenas have (LevelControls board with a springboard and a fan, pipe, jet, parallax, random
// animation). Layout: the ground's top is y = 0; team 0's mech on the left, team 0's goal (where it scores) at +x.
// The stand-in physics has no collision response, so the mechs, their wheels and the ball are kept up by scene
// data (gravityScale 0, some drag on the mechs): the ball rests touching the ground, the mechs stand on their wheels.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class ArenaScene
	{
		/// <summary>
		/// Mech spawn positions: team 0's at x -25, team 1's at +25, both at y 5.
		/// </summary>
		public const float MECH_X = 25f;
		public const float MECH_Y = 5f;
		/// <summary>
		/// Goal positions: team 0 scores at x +45, team 1 at -45, both at y 15.
		/// </summary>
		public const float GOAL_X = 45f;
		public const float GOAL_Y = 15f;

		public static void Build(string sceneName)
		{
			// Only the second ARENA_SCENES name builds the factory arena; any other name builds
			// the flat one.
			bool factory = sceneName == Prefabs.ARENA_SCENES[1];

			// Environment
			var ground = Surface("Ground", new Vector3(0f, -1f, 0f), new Vector2(160f, 2f));
			// The ground box is centred at y -1 and is 2 tall, so it spans y -2 to 0.
			// SpriteMaskHelper goes on it after the sprite.
			Util.Add<SpriteRenderer>(ground).sprite = Util.Sprite("Ground");
			ground.AddComponent<SpriteMaskHelper>();
			// A crossbar 12 wide and 1 tall at y 26, centred above the middle.
			Surface("Crossbar", new Vector3(0f, 26f, 0f), new Vector2(12f, 1f));
			// The ball's centre is its radius less 0.05: 1 - 0.05 = 0.95. Its bottom therefore
			// sits 0.05 into the ground instead of exactly on it.
			float ballY = BallPrefab.RADIUS - 0.05f;
			if (factory)
			{
				// The platform is centred at y 3 and is 2 tall, so its top is at y 4.
				Surface("Platform", new Vector3(0f, 3f, 0f), new Vector2(14f, 2f)).AddComponent<SpriteMaskHelper>();
				// Raising the ball by the platform's top height gives 0.95 + 4 = 4.95, resting on
				// the platform.
				ballY += 4f;
			}
			var background = Util.Make("Background", null);
			// z 10 puts the background behind the arena along the camera's view, the camera being
			// at z -10. The parallax depth is 0.5.
			background.transform.position = new Vector3(0f, 10f, 10f);
			Util.Add<SpriteRenderer>(background).sprite = Util.Sprite(factory ? "FactoryBackground" : "DocksBackground");
			Util.Add<Parallax>(background, "m_depth", 0.5f);

			// Mechs: scene overrides of the prefab keep them (and their wheels) up without a floor response
			var mechs = new GameObject[2];
			for (int team = 0; team < 2; ++team)
			{
				// The lambda needs its own copy of the team, since a for-loop variable is one
				// variable shared by every iteration.
				int t = team;
				// The key "Mech0" or "Mech1" gives each team its own prefab, built by
				// MechPrefab.Create for that team.
				GameObject prefab = Prefabs.Get("Mech" + team, () => MechPrefab.Create(t));
				// Team 0 is placed at -MECH_X, team 1 at +MECH_X, both at MECH_Y.
				GameObject mech = Object.Instantiate(prefab, new Vector3(team == 0 ? -MECH_X : MECH_X, MECH_Y, 0f), Quaternion.identity);
				mech.name = "Mech" + team;
				// Passing true includes inactive children, so every body in the mech, its wheels
				// too, loses gravity. Only this scene instance changes, not the prefab.
				foreach (Rigidbody2D body in mech.GetComponentsInChildren<Rigidbody2D>(true))
					body.gravityScale = 0f;
				// Drag is set only on the mech's root body, not on its wheels.
				mech.GetComponent<Rigidbody2D>().drag = 1f;
				// mechs is indexed by team, which the spawn points below rely on.
				mechs[team] = mech;
			}

			// Ball, resting on the ground (or the platform) in the middle
			var ball = Object.Instantiate(Prefabs.Get("Ball", BallPrefab.Create), new Vector3(0f, ballY, 0f), Quaternion.identity);
			// Naming the instance drops the "(Clone)" suffix Instantiate adds.
			ball.name = "Ball";
			// As with the mechs, gravity is removed on the instance, not on the Ball prefab.
			ball.GetComponent<Rigidbody2D>().gravityScale = 0f;

			// Goals: [team] = where that team scores (team 0's at +x)
			Goal(0, new Vector2(GOAL_X, GOAL_Y));
			// Team 1 scores on the left, at x -45; team 0's call above puts its goal at +45.
			Goal(1, new Vector2(-GOAL_X, GOAL_Y));

			// Camera
			var camGo = Util.Make("CameraGame", null);
			// The MainCamera tag makes this camera the one Unity's Camera.main returns.
			camGo.tag = "MainCamera";
			camGo.transform.position = new Vector3(0f, 8f, -10f);
			var cam = camGo.AddComponent<Camera>();
			cam.orthographic = true;
			// With size 12 and a 16:9 aspect the view is 24 high and about 42.7 wide. From y 8 it
			// shows y -4 to 20 and x about -21.3 to 21.3.
			cam.orthographicSize = 12f;
			cam.aspect = 16f / 9f;
			// The shake is replayed as a custom float (before CameraGame, which looks it up in Awake)
			ReplayScene.Add(camGo, eReplayDataMask.CustomFloat, new Replayable.ReplayFloat { m_max = 5f, m_delta = 0.05f, m_accuracy = 0.02f });
			camGo.AddComponent<Moments.Recorder>(); // records the replay GIF (SystemGame sets it up)
			// The camera's edges are x -70 to 70 and y -2 at the bottom, and it zooms no closer
			// than size 8. The framing radii are 3 for players and the ball, 10 for mechs and 6
			// for hoops.
			Util.Add<CameraGame>(camGo, "m_edgeLeft", -70f, "m_edgeRight", 70f, "m_edgeBottom", -2f, "m_orthographicSizeMin", 8f,
				"m_radiusPlayer", 3f, "m_radiusMech", 10f, "m_offsetMech", new Vector2(0f, 3f), "m_radiusBall", 3f, "m_radiusHoop", 6f);

			// HUD
			var gui = GuiGame();

			// The match's systems in the scene
			var gameGo = Util.Make("SystemGame", null);
			// The PhotonView is added before SystemGame on the same object.
			gameGo.AddComponent<PhotonView>();
			// The spawn points come from the two placed mech instances, in team order, via
			// MechPrefab.SpawnPoint.
			Util.Add<SystemGame>(gameGo,
				"m_ball", ball.GetComponent<Ball>(),
				"m_guiGame", gui,
				"m_prefabPlayer", PlayerPrefab.Create(),
				"m_playerSpawnPoints", new[] { MechPrefab.SpawnPoint(mechs[0]), MechPrefab.SpawnPoint(mechs[1]) });
			// The commentator is instantiated from Prefabs.Commentator and renamed to drop the
			// "(Clone)" suffix.
			var commentator = Object.Instantiate(Prefabs.Commentator);
			commentator.name = "SystemCommentator";

			// Only the factory arena gets the level objects; the flat one ends here.
			if (factory)
				LevelObjects();
		}

		// A surface on Environment, which the mechs' and the camera's rays read, with a twin collider on Level, the layer the
		// ball takes its ground normal from
		static GameObject Surface(string name, Vector3 pos, Vector2 size)
		{
			// Surfaces are root objects; the position is world space.
			var go = Util.Make(name, null);
			go.layer = (int)eLayers.Environment;
			go.transform.position = pos;
			Util.Add<BoxCollider2D>(go).size = size;
			// The Level twin is an unoffset child with the same size, so its box coincides with
			// the parent's.
			var level = Util.Make(name + "Level", go.transform);
			level.layer = (int)eLayers.Level;
			Util.Add<BoxCollider2D>(level).size = size;
			return go;
		}

		// A hoop: two sensors the ball passes through from above, a blocker under it, rims and a net
		static void Goal(int team, Vector2 pos)
		{
			// Goal objects are named by the team that scores in them.
			var go = Util.Make(team == 0 ? "GoalTeam0" : "GoalTeam1", null);
			go.transform.position = pos;
			// The top sensor sits at rim height, 0.6, and the bottom one 1.5 lower, at -0.9. Both
			// are 2.4 wide and 0.3 tall.
			var top = Sensor("SensorTop", go.transform, 0.6f);
			var bottom = Sensor("SensorBottom", go.transform, -0.9f);
			var blocker = Util.Make("CollisionBlocker", go.transform);
			// The blocker sits 1.8 below the hoop centre, under both sensors, and is as wide as
			// they are.
			blocker.transform.localPosition = new Vector3(0f, -1.8f, 0f);
			Util.Add<BoxCollider2D>(blocker).size = new Vector2(2.4f, 0.2f);
			// Rims at x ±1.5 with radius 0.15 leave an opening from -1.35 to 1.35, just wider than
			// the sensors' -1.2 to 1.2.
			foreach (float x in new[] { -1.5f, 1.5f })
			{
				var rim = Util.Make(x < 0 ? "RimLeft" : "RimRight", go.transform);
				rim.tag = "Ring";
				rim.transform.localPosition = new Vector3(x, 0.6f, 0f);
				Util.Add<CircleCollider2D>(rim).radius = 0.15f;
			}
			var board = Util.Make("Backboard", go.transform);
			// The backboard stands on the hoop's outer side: team 0's goal at x 45 gets it at 47,
			// team 1's at -45 gets it at -47.
			board.transform.localPosition = new Vector3(team == 0 ? 2f : -2f, 2f, 0f);
			Util.Add<BoxCollider2D>(board).size = new Vector2(0.3f, 4f);
			// TeamId and GoalTrigger get the same team value.
			Util.Add<TeamId>(go, "m_team", team);
			Util.Add<GoalTrigger>(go, "m_team", team, "m_sensorTop", top, "m_sensorBottom", bottom, "m_collisionBlocker", blocker);

			// Net: two fixed nodes at the rim, one below
			var net = Util.Make("Net", go.transform);
			var nodes = new List<Transform>();
			foreach (Vector2 p in new[] { new Vector2(-1.4f, 0.5f), new Vector2(1.4f, 0.5f), new Vector2(0f, -1.5f) })
			{
				// The name is taken from the count before the add, giving Node0, Node1 and Node2.
				var node = Util.Make("Node" + nodes.Count, net.transform);
				node.transform.localPosition = p;
				nodes.Add(node.transform);
			}
			// Each link pairs two node indices: rim nodes 0 and 1 each join bottom node 2. Nodes 0
			// and 1 are fixed, and the net-part prefab comes through Prefabs.Get under "NetPart".
			Util.Add<BasketballNet>(net, "m_links", new[] { new Vector2(0, 2), new Vector2(1, 2) }, "m_fixedNodes", new[] { 0, 1 },
				"m_nodes", nodes.ToArray(), "m_collisionLinks", new[] { 0, 1 }, "m_netPartPrefab", Prefabs.Get("NetPart", NetPart));
		}

		static Collider2D Sensor(string name, Transform parent, float y)
		{
			var go = Util.Make(name, parent);
			go.transform.localPosition = new Vector3(0f, y, 0f);
			// Sensors are triggers, so they report the ball passing without blocking it.
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(2.4f, 0.3f);
			return box;
		}

		static GameObject NetPart()
		{
			var go = Prefabs.Park("NetPart");
			go.tag = "Ring";
			// Net parts get a body with gravity off, like the other bodies in this scene.
			go.AddComponent<Rigidbody2D>().gravityScale = 0f;
			go.AddComponent<BasketballNetPart>();
			var edge = Util.Make("Edge", go.transform);
			edge.tag = "Ring";
			var collider = edge.AddComponent<EdgeCollider2D>();
			// The edge collider starts disabled on the prefab.
			collider.enabled = false;
			var sprite = Util.Make("Sprite", go.transform).AddComponent<SpriteRenderer>();
			sprite.sprite = Util.Sprite("NetLink");
			// Tiled draw mode repeats the link sprite instead of stretching it.
			sprite.drawMode = SpriteDrawMode.Tiled;
			return go;
		}

		// ---- GuiGame -----------------------------------------------------------------------------------
		static GuiGame GuiGame()
		{
			// The canvas and GuiGame are both sized 1920 by 1080.
			var canvasGo = Util.MakeUI("CanvasGame", null);
			canvasGo.AddComponent<Canvas>();
			((RectTransform)canvasGo.transform).sizeDelta = new Vector2(1920f, 1080f);
			var go = Util.MakeUI("GuiGame", canvasGo.transform);
			((RectTransform)go.transform).sizeDelta = new Vector2(1920f, 1080f);
			// GuiGame is built inactive, so its fields are all set before its Awake runs; it is
			// turned on again just before returning.
			go.SetActive(false);
			Transform t = go.transform;

			var containerGame = Util.MakeUI("ContainerGame", t);
			// The two score boxes sit at x -200 and +200, both at y 480.
			var score1 = ScoreBox("Score1", containerGame.transform, -200f);
			var score2 = ScoreBox("Score2", containerGame.transform, 200f);
			var time = Util.Text("Time", containerGame.transform, "");
			var timeMin = Util.Text("TimeMin", time.transform, "");
			var timeSec = Util.Text("TimeSec", time.transform, "");
			var bonus = Util.Text("BonusTime", containerGame.transform, "BONUS TIME").gameObject;
			var big = Util.Text("BigCountdown", containerGame.transform, "");
			var digits = new[] { Util.Text("BigDigit1", big.transform, ""), Util.Text("BigDigit2", big.transform, "") };
			// The big countdown's display gets its two digit texts as its numerals.
			var bigDisplay = Util.Add<GuiTimeDisplay>(big.gameObject, "m_numerals", digits);

			var replay = Util.MakeUI("Replay", t);
			var replayBanner = Util.Text("ReplayBanner", replay.transform, "REPLAY");
			// The banner slides in from y 600 to 450 over 0.3 s and out from 450 back to 600 over
			// 0.3 s.
			var replayLerp = Ui.Lerp(replayBanner.gameObject, new Vector2(0, 600), new Vector2(0, 450), 0.3f, new Vector2(0, 450), new Vector2(0, 600), 0.3f);
			// m_startOnEnable is set to 0 on the banner's lerp only; the gif controls' lerp keeps
			// its own value.
			Util.Set(replayLerp, "m_startOnEnable", 0);
			var gifContainer = Util.MakeUI("GifContainer", replay.transform);
			var gifControls = Util.Text("ReplayGifControls", gifContainer.transform, "Press G to save a gif");
			// The gif controls mirror the banner below the centre, sliding between y -600 and
			// -450.
			var gifLerp = Ui.Lerp(gifControls.gameObject, new Vector2(0, -600), new Vector2(0, -450), 0.3f, new Vector2(0, -450), new Vector2(0, -600), 0.3f);

			var arrows = Util.MakeUI("Arrows", t);
			((RectTransform)arrows.transform).sizeDelta = new Vector2(1920f, 1080f);
			var arrowLeft = Arrow("ArrowLeft", arrows.transform, "<");
			var arrowRight = Arrow("ArrowRight", arrows.transform, ">");
			// The ball arrow gets no text of its own; its "o>" text sits on a Pivot child.
			var arrowBall = Arrow("ArrowBall", arrows.transform, "");
			var pivot = Util.MakeUI("Pivot", arrowBall.transform);
			Util.Text("BallArrow", pivot.transform, "o>");

			var teams = Util.MakeUI("ContainerTeams", t);
			Util.Text("TeamLeft", teams.transform, "RED");
			Util.Text("Versus", teams.transform, "VS");
			Util.Text("TeamRight", teams.transform, "BLUE");

			var wipe = Util.MakeUI("Wipe", t);
			// The wipe's two states, In and Out, have no objects of their own.
			Ui.States(wipe, ("In", null), ("Out", null));
			// The wipe crosses from x -2000 to 0 on the way in and from 0 to 2000 on the way out,
			// 0.5 s each. Its lerp is then tied to the state machine.
			var wipeLerp = Ui.Lerp(wipe, new Vector2(-2000, 0), new Vector2(0, 0), 0.5f, new Vector2(0, 0), new Vector2(2000, 0), 0.5f);
			Util.Set(wipeLerp, "m_useStateMachine", true);

			var states = new List<(string, GameObject)>();
			// Every GuiGameStates name becomes a state. Only Teams and ReplayIn get an object; the
			// rest get null.
			foreach (string state in System.Enum.GetNames(typeof(GuiGameStates)))
				states.Add((state, state == "Teams" ? teams : state == "ReplayIn" ? replayBanner.gameObject : null));
			// The teams panel, replay banner and gif controls start hidden.
			teams.SetActive(false);
			replayBanner.gameObject.SetActive(false);
			gifControls.gameObject.SetActive(false);
			Ui.States(go, states.ToArray());

			// The effect prefabs come from GamePrefabs' properties, so each is built or fetched
			// through Prefabs.Get here.
			var gui = Util.Add<GuiGame>(go,
				"m_bonusTimeColor", new Color(1f, 0.8f, 0.2f),
				"m_prefabEffectCountdown", GamePrefabs.EffectCountdown,
				"m_prefabEffectGo", GamePrefabs.EffectGo,
				"m_prefabEffectTimeUp", GamePrefabs.EffectTimeUp,
				"m_textTime", time,
				"m_textTimeMin", timeMin,
				"m_textTimeSec", timeSec,
				"m_bonusTime", bonus,
				"m_textScore1", score1,
				"m_textScore2", score2,
				"m_textBigCountdown", big,
				"m_timeDisplayBig", bigDisplay,
				"m_replay", replayLerp,
				"m_replayGifControls", gifLerp,
				"m_wipe", wipeLerp,
				"m_arrowLeft", arrowLeft,
				"m_arrowRight", arrowRight,
				"m_arrowBall", arrowBall);
			// Activated only after every field above is set.
			go.SetActive(true);
			return gui;
		}

		// GuiGame's states, by name (its private eState)
		enum GuiGameStates { None, Start, Teams, Countdown, StartMidGame, CountdownMidGame, Zero, Game, Goal, GameOut, ReplayIn, ReplayOut, MatchResults, MatchResultsOut, Exit }

		// A score Text in a box whose state machine GuiGame sends "OutFast" at the end
		static Text ScoreBox(string name, Transform parent, float x)
		{
			// The box is anchored at the given x and y 480.
			var box = Util.MakeUI(name + "Box", parent);
			((RectTransform)box.transform).anchoredPosition = new Vector2(x, 480f);
			Ui.States(box, ("In", null), ("OutFast", null));
			// The score text starts at "0".
			return Util.Text(name, box.transform, "0");
		}

		static AnimStateMachine Arrow(string name, Transform parent, string text)
		{
			var go = Util.MakeUI(name, parent);
			// An empty text adds no child, as for the ball arrow.
			if (text.Length > 0)
				Util.Text(name + "Text", go.transform, text);
			// Each arrow has In and Out states with an empty object list.
			return Util.Add<AnimStateMachine>(go, "m_states", new[] { "In", "Out" }, "m_stateObjects", new GameObject[0]);
		}

		// ---- Level objects (the Factory arena) --------------------------------------------------------------
		static void LevelObjects()
		{
			// The level controls board on the platform: switches LevelA..D; A turns the fan, B raises the springboard
			var board = Util.Make("LevelControls", null);
			// The board sits at y 4, on the platform's top.
			board.transform.position = new Vector3(0f, 4f, 0f);
			eControl[] levelControls = { eControl.LevelA, eControl.LevelB, eControl.LevelC, eControl.LevelD };
			for (int i = 0; i < levelControls.Length; ++i)
			{
				var c = Util.Make("Control" + levelControls[i], board.transform);
				c.tag = Constants.TAG_CONTROL;
				// The four switches stand at x -4.5, -1.5, 1.5 and 4.5, one local unit above the
				// board, so at world y 5.
				c.transform.localPosition = new Vector3(-4.5f + 3f * i, 1f, 0f);
				c.AddComponent<SpriteRenderer>().sprite = Util.Sprite("LevelSwitchOff");
				var box = c.AddComponent<BoxCollider2D>();
				box.isTrigger = true;
				box.size = new Vector2(0.8f, 2f);
				// Each switch has its own off and on sprites and no linked controls.
				Util.Add<Control>(c, "m_control", levelControls[i], "m_spriteOff", Util.Sprite("LevelSwitchOff"), "m_spriteOn", Util.Sprite("LevelSwitchOn"),
					"m_linkedControls", new Control[0]);
			}
			// LevelControls is added after all four Control children exist.
			var levelComp = board.AddComponent<LevelControls>();

			var springBase = Util.Make("SpringBase", board.transform);
			// The local offset (15, -4) from the board at (0, 4) puts the spring base at world
			// (15, 0), on the ground's top.
			springBase.transform.localPosition = new Vector3(15f, -4f, 0f);
			var spring = Util.Make("SpringBoard", springBase.transform);
			spring.layer = (int)eLayers.Environment;
			Util.Add<BoxCollider2D>(spring).size = new Vector2(3f, 0.5f);
			var springJoint = spring.AddComponent<SpringJoint2D>();
			springJoint.autoConfigureDistance = false;
			springJoint.distance = 0.5f;
			// The springboard follows LevelB: spring distance 0 when off, 2 when on. The joint
			// itself starts at 0.5 with automatic distance off.
			Util.Add<SpringBoard>(spring, "m_controlId", eControl.LevelB, "m_offSpringDist", 0f, "m_onSpringDist", 2f);

			var fan = Util.Make("Fan", null);
			// The fan hangs at (0, 20), above the platform.
			fan.transform.position = new Vector3(0f, 20f, 0f);
			Util.Add<SpriteRenderer>(fan).sprite = Util.Sprite("Fan");
			// The fan turns on the LevelA bit at speed 180 and takes 0.5 s to speed up. The mask
			// is passed as an int.
			Util.Add<MovingPartRotate>(fan, "m_levelControls", levelComp, "m_controlPositive", (int)eControlMask.LevelA, "m_speed", 180f,
				"m_speedUpTime", 0.5f, "m_angleMultiplier", 0f);

			// A pipe: what enters its mouth on the left comes out high on the right
			var pipeOut = Util.Make("PipeOut", null);
			// The exit is high on the right at (60, 20).
			pipeOut.transform.position = new Vector3(60f, 20f, 0f);
			var pipe = Util.Make("PipeIn", null);
			// The mouth is low on the far left at (-62, 1), just above the ground.
			pipe.transform.position = new Vector3(-62f, 1f, 0f);
			var pipeTrigger = pipe.AddComponent<BoxCollider2D>();
			pipeTrigger.isTrigger = true;
			pipeTrigger.size = new Vector2(2f, 2f);
			// Whatever leaves the pipe does so at velocity (-5, 0), moving left, back into the
			// arena.
			Util.Add<PipeTrigger>(pipe, "m_teleportTo", pipeOut.transform, "m_teleportVelocity", new Vector2(-5f, 0f));

			// A steam jet whose animation spawns a puff (AnimJetSpawn animation event)
			var jetClip = Util.Anim("JetBurst", 1f);
			// The event fires halfway through the 1 s clip and carries the JetPuff prefab as its
			// object reference.
			jetClip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "AnimJetSpawn", objectReferenceParameter = Prefabs.Get("JetPuff", JetPuff) });
			var jet = Util.Make("Jet", null);
			// The jet sits on the ground's top at (-10, 0).
			jet.transform.position = new Vector3(-10f, 0f, 0f);
			Util.Add<SpriteRenderer>(jet).sprite = Util.Sprite("Jet");
			Util.Add<PowerTools.SpriteAnim>(jet, "m_defaultAnim", jetClip);
			jet.AddComponent<Jet>();

			// Gulls playing one of their animations
			var gull = Util.Make("Gull", null);
			// The gull is placed high on the right at (30, 28).
			gull.transform.position = new Vector3(30f, 28f, 0f);
			Util.Add<SpriteRenderer>(gull).sprite = Util.Sprite("Gull");
			gull.AddComponent<PowerTools.SpriteAnim>();
			// The flap clip, 1 s long, has weight 10; the glide clip, 2 s long, has weight 5.
			var anims = new List<object>
			{
				Util.New(typeof(RandomAnimation), "AnimGroup", "m_clip", Util.Anim("GullFlap", 1f), "m_weight", 10f),
				Util.New(typeof(RandomAnimation), "AnimGroup", "m_clip", Util.Anim("GullGlide", 2f), "m_weight", 5f),
			};
			Util.Add<RandomAnimation>(gull, "m_animations", anims);
		}

		static GameObject JetPuff()
		{
			var go = Prefabs.Park("JetPuff");
			go.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Puff");
			go.AddComponent<ParticleSystem>();
			// The puff removes itself after 1 s, not at an animation's end.
			Util.Add<Effect>(go, "m_destroyAfterTime", 1f, "m_destroyOnAnimEnd", false);
			return go;
		}

		// ---- show ----------------------------------------------------------------------------------------
		static string F(float v) { return Program.F(v); }

		public static void ShowGame(TextWriter o)
		{
			// Without a game system nothing is written.
			if (Systems.Game == null)
				return;
			SystemGame game = Systems.Game;
			// "PAUSED" is added only when a time system exists and reports paused.
			o.WriteLine("game: started " + SystemGame.GetGameStarted() + "  playing " + SystemGame.GetGamePlaying() + "  last mech with ball " + game.GetLastMechWithBall()
				+ "  own goal " + game.GetWasOwnGoal() + (Systems.Time != null && Systems.Time.Paused ? "  PAUSED" : ""));

			foreach (PlayerData data in SystemPlayers.GetPlayers())
			{
				Player player = data.GetPlayer();
				// Players whose data has no spawned Player object are skipped.
				if (player == null)
					continue;
				var states = player.GetComponent<AnimStateMachine>();
				Mech inMech = player.GetInMech();
				// "?" is shown when the player has no state machine. "-" means not in a mech;
				// otherwise the mech's team is shown with own or hostile.
				o.WriteLine("player " + data.GetName() + " in the arena: state " + (states != null ? states.GetStateName() : "?")
					+ "  in mech " + (inMech != null ? inMech.GetTeam().ToString() + (player.GetInFriendlyMech() ? " (own)" : " (hostile)") : "-"));
			}

			foreach (GameObject go in SystemGame.GetMechs())
			{
				// Null entries in the mech list are skipped.
				if (go == null)
					continue;
				Mech mech = go.GetComponent<Mech>();
				var body = go.GetComponent<Rigidbody2D>();
				int mask = 0;
				var on = new List<string>();
				// Bit c is set for each control shown on, e.g. controls 0 and 3 give 1 + 8 = 9,
				// printed "0x009" by the X3 format.
				for (int c = 0; c < (int)eControl.COUNT; ++c)
				{
					if (mech.GetControlVisuallyOn((eControl)c))
					{
						mask |= 1 << c;
						on.Add(((eControl)c).ToString());
					}
				}
				var joints = go.GetComponents<WheelJoint2D>();
				// The thruster and magnet arm transforms are read from the mech's fields by name.
				var thruster = (Transform)Util.Get(mech, "m_thruster");
				var arm = (Transform)Util.Get(mech, "m_magnetArm");
				string wheels = "";
				foreach (WheelJoint2D joint in joints)
					wheels += (wheels.Length > 0 ? ", " : "") + "anchor " + Program.Pos(joint.anchor) + (joint.useMotor ? " brake " + F(joint.motor.maxMotorTorque) : " drive")
						+ " spin " + F(joint.connectedBody.angularVelocity);
				o.WriteLine("mech " + mech.GetTeam() + ": pos " + Program.Pos(go.transform.position) + "  vel " + Program.Pos(body.velocity) + "  angle " + F(go.transform.eulerAngles.z)
					+ "  controls 0x" + mask.ToString("X3", CultureInfo.InvariantCulture) + " [" + string.Join(" ", on) + "]"
					+ "  players inside " + (mech.GetAnyPlayerInside() ? "yes" : "no"));
				// The thruster's state and angle, the magnet's state, arm angle and hand position,
				// the ball flag, the body height ratio and the wheels.
				o.WriteLine("  thruster " + thruster.GetComponent<AnimStateMachine>().GetStateName() + " angle " + F(thruster.eulerAngles.z)
					+ "  magnet " + (mech.GetMagnetOn() ? "On" : "Off") + " angle " + F(arm.eulerAngles.z) + " hand " + Program.Pos(((Transform)Util.Get(mech, "m_magnetHand")).position)
					+ "  has ball " + mech.GetHasBall() + "  height " + F(mech.MenuGetBodyHeightRatio()) + "  wheels: " + wheels);
				// The Facade and Head children are looked up by name under the mech's root.
				o.WriteLine("  facade order " + go.transform.Find("Facade").GetComponent<SpriteRenderer>().sortingOrder + "  head " + Program.Pos(go.transform.Find("Head").localPosition));
			}

			Ball ball = SystemGame.GetBall();
			// The ball line is written only when the game has a ball.
			if (ball != null)
				o.WriteLine("ball: pos " + Program.Pos(ball.transform.position) + "  vel " + Program.Pos(ball.GetBody().velocity) + "  held " + ball.GetHeld()
					+ "  hit ground " + ball.GetHitGroundSinceHeld() + "  hit own mech " + ball.GetHitOwnMechSinceHeld());

			// Negative shake intensity is clamped to 0, so -0.3 prints as 0.
			if (CameraGame.Get != null)
				o.WriteLine("game camera: " + Program.Pos(CameraGame.Get.transform.position) + "  size " + F(CameraGame.Get.GetCamera().orthographicSize)
					+ "  shake " + F(Mathf.Max(0f, (float)Util.Get(CameraGame.Get, "m_shakeIntensity"))));
		}
	}
}
