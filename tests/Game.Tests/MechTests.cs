// Issue 9: playing inside the mechs (Player, Control, Mech, Ball and the level objects) on the stand-in's plain physics.
using System.Linq;
using UnityEngine;

namespace Tests
{
	/// <summary>
	/// Helpers that the tests below use to reach players, switches, the magnet hand and playing
	/// sounds. Each one reads or drives the scene built by Arena.Start, so call them only after a
	/// test has started an arena.
	/// </summary>
	internal static class Play
	{
		// P1 (team 0) spawns on mech 0's deck, P2 (team 1) on mech 1's
		public static Player P1 => Arena.Player(0);
		/// <summary>
		/// Both properties ask Arena again on every read and cache nothing, so after a respawn they
		/// return whatever Arena then reports for that index.
		/// </summary>
		public static Player P2 => Arena.Player(1);

		/// <summary>
		/// Returns the current state name of the player's AnimStateMachine. Tests compare it with
		/// names such as "Run", "Land", "Idle" and "Dead". If the player has no AnimStateMachine,
		/// GetComponent returns null and this throws.
		/// </summary>
		public static string State(Player p) => p.GetComponent<AnimStateMachine>().GetStateName();

		/// <summary>
		/// Searches the mech and its active children for the first Control whose GetControl
		/// matches. LINQ First throws InvalidOperationException when nothing matches, so a missing
		/// switch fails the test here.
		/// </summary>
		public static Control Switch(Mech mech, eControl control) => mech.GetComponentsInChildren<Control>().First(c => c.GetControl() == control);

		// Where a mech's switch is: a player standing there works it
		public static Vector2 At(Mech mech, eControl control) => Switch(mech, control).transform.position + Vector3.down;

		/// <summary>
		/// Transform.Find with a path returns null when any step is missing, which makes this
		/// throw. The world position is narrowed to a Vector2 and z is dropped.
		/// </summary>
		public static Vector2 Hand(Mech mech) => mech.transform.Find("MagnetArm/MagnetHand").position;

		/// <summary>
		/// The magnet is switched on before the ball is moved onto the hand, so it is already
		/// pulling when the ball arrives. RunUntil then waits, with a limit of 60, until the mech
		/// reports holding the ball.
		/// </summary>
		public static void TakeBall(Mech mech)
		{
			mech.NetSetControl(eControl.MagnetOn, true);
			Arena.Move(Arena.Ball, Hand(mech));
			Arena.RunUntil(() => mech.GetHasBall(), 60);
		}

		// Some cue is playing (by its clip's name)
		public static bool Playing(string cue) => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name.StartsWith(cue));
	}

	// One test a job
	public class MechTests
	{
		// ---- Player ----
		[Fact]
		public void Player_WalksAndJumpsOnTheDeckAndRidesTheMech()
		{
			Arena.Start();
			Player p = Play.P1;
			Vector2 start = p.transform.position;
			// Input.SetKey holds the key down across frames until it is set back to false, unlike
			// Game.Press.
			Input.SetKey(KeyCode.RightArrow, true);
			Game.Frames(20);
			Assert.Equal("Run", Play.State(p));
			// The key is released and one more frame runs, so the distance is measured after
			// running has stopped.
			Input.SetKey(KeyCode.RightArrow, false);
			Game.Frames(1);
			// At 5 units a second, the range of 1.5 to 2 units allows 0.3 to 0.4 seconds of
			// running.
			Assert.InRange(p.transform.position.x - start.x, 1.5f, 2f);    // 5 units a second
			Assert.Equal(start.y, p.transform.position.y, 2);              // on the deck
			Game.Press(KeyCode.UpArrow);
			Game.Frames(10);
			// Ten frames after the jump the player must be more than one unit above its starting
			// height.
			Assert.True(p.transform.position.y > start.y + 1f);
			// Either "Land" or "Idle" counts as touched down, depending on how far the landing
			// animation has gone.
			Arena.RunUntil(() => Play.State(p) == "Land" || Play.State(p) == "Idle", 120);
			Assert.Equal(start.y, p.transform.position.y, 1);              // back on the deck
			// the deck carries its crew
			Arena.Mech(0).NetSetControl(eControl.ThrusterOn, true);
			// The thruster lifts mech 0 for 120 frames. The player must rise with it without any
			// input.
			Game.Frames(120);
			Assert.True(p.transform.position.y > start.y + 5f);
			// The player's height relative to the mech's origin must stay between -0.5 and 0.1,
			// which means it is still standing on the deck.
			Assert.InRange(p.transform.position.y - Arena.Mech(0).transform.position.y, -0.5f, 0.1f);
		}

		[Fact]
		public void Player_EntersAMechThroughItsTriggerFriendlyOrHostile()
		{
			Arena.Start();
			Player p = Play.P2;
			// P2 starts inside mech 1, which belongs to its own team.
			Assert.Equal(Arena.Mech(1), p.GetInMech());
			Assert.True(p.GetInFriendlyMech());
			// The origin lies outside both mechs. Two frames let the trigger exit register before
			// GetInMech is read.
			Arena.Place(p, new Vector2(0f, 0f));
			Game.Frames(2);
			Assert.Null(p.GetInMech());
			Arena.Place(p, new Vector2(-22f, 5f));   // on mech 0's deck
			Game.Frames(3);
			Assert.Equal(Arena.Mech(0), p.GetInMech());
			Assert.True(p.GetInHostileMech());
			// The argument 1 is the intruder's team, so mech 0 now reports a player of team 1
			// inside it.
			Assert.True(Arena.Mech(0).GetPlayersInside(1));
		}

		[Fact]
		public void Player_SquishedBetweenAFastBodyAndTheGround_RespawnsAfterTheRespawnTime()
		{
			Arena.Start(0, true, 0, 1, 1);
			Player p = Arena.Player(2);    // the second player of team 1
			int squishes = 0;
			// Each squish raises the callback once, and the counter checks that this player was
			// squished exactly once.
			p.GetData().CallbackOnSquished += d => squishes++;
			Arena.Place(p, new Vector2(10f, 0f));
			Game.Frames(10);
			// The ball is placed 3.2 units above the player at x 10 and driven down at 120 units a
			// second, so within the next three frames it pins the player against the ground.
			Arena.Move(Arena.Ball, new Vector2(10f, 3.2f));
			Arena.Ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, -120f);
			Game.Frames(3);
			Assert.Equal("Dead", Play.State(p));
			Assert.Equal(1, squishes);
			Assert.NotNull(GameObject.Find("EffectSquish(Clone)"));
			var countdown = Object.FindObjectOfType<PlayerSpawnPosEffect>();
			Assert.NotNull(countdown);
			// Sixty frames into the death, the respawn countdown text must read "4".
			Game.Frames(60);
			Assert.Equal("4", countdown.GetComponentInChildren<TextMesh>().text);
			Arena.RunUntil(() => Play.State(p) == "Idle", 300);
			// The time since level load must fall between 10 and 11 seconds when the player is
			// idle again.
			Assert.InRange(Time.timeSinceLevelLoad, 10f, 11f);            // 5 s dead
			Vector2 spawn = (Vector2)Example.MechPrefab.SpawnPoint(SystemGame.GetMechs()[1]).position + Vector2.right;   // second of its team: one along
			Assert.True(((Vector2)p.transform.position - spawn).magnitude < 0.1f);
			// Two frames let the respawned player's trigger register mech 1 as the mech it is in.
			Game.Frames(2);
			Assert.Equal(Arena.Mech(1), p.GetInMech());
		}

		[Fact]
		public void Player_AnIntruderWhoMeetsADefenderIsSentBackToItsOwnMech()
		{
			Arena.Start();
			Player intruder = Play.P2;
			int ejected = 0;
			// Both players' callbacks feed the same counter, because the ejection may be reported
			// on either one's data.
			intruder.GetData().CallbackOnEjectPlayer += (by, who) => ejected++;
			Play.P1.GetData().CallbackOnEjectPlayer += (by, who) => ejected++;
			// The intruder first waits five frames inside mech 0, away from its crew, so the mech
			// has registered it before it meets the defender.
			Arena.Place(intruder, new Vector2(-20f, 5f));   // in mech 0, away from its crew
			Game.Frames(5);
			// Putting the intruder exactly where P1 stands brings its colliders into the
			// defender's trigger.
			Arena.Place(intruder, Play.P1.transform.position);
			Game.Frames(40);
			Assert.True(ejected >= 1);   // once for each of its colliders that meets the defender's trigger
			// The intruder must end up within 0.1 of mech 1's teleport position, and be counted
			// inside mech 1.
			Assert.True(((Vector2)intruder.transform.position - Arena.Mech(1).GetTeleportPos()).magnitude < 0.1f);
			Assert.Equal(Arena.Mech(1), intruder.GetInMech());
		}

		// ---- Controls ----
		[Fact]
		public void Control_ButtonBAtASwitchTogglesIt()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			// Play.At is one unit below the switch, where a standing player can work it.
			Arena.Place(Play.P1, Play.At(mech, eControl.BodyUp));
			Game.Frames(2);
			// The down arrow acts as button B. The switch must already be on when Press returns.
			Game.Press(KeyCode.DownArrow);
			Assert.True(Play.Switch(mech, eControl.BodyUp).GetOn());
			Assert.True(Play.Playing("SoundControlOn"));
			Game.Frames(20);
			Game.Press(KeyCode.DownArrow);
			Assert.False(Play.Switch(mech, eControl.BodyUp).GetOn());
		}

		// ---- Mech ----
		[Fact]
		public void Mech_WheelsDriveWithTorqueAndBrakeWithTheMotor()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			WheelJoint2D[] joints = mech.GetComponents<WheelJoint2D>();
			// At rest every wheel joint has its motor on at speed 0 with more than 80 torque, so
			// the motor holds the wheels as a brake.
			Assert.True(joints.All(j => j.useMotor && j.motor.motorSpeed == 0f && j.motor.maxMotorTorque > 80f));
			mech.NetSetControl(eControl.WheelsLeft, true);
			Game.Frames(30);
			// While driving, the motor is off and torque turns the wheels. A positive
			// angularVelocity in Unity 2D is counter-clockwise, which is how a wheel turns when
			// rolling left.
			Assert.True(joints.All(j => !j.useMotor && j.connectedBody.angularVelocity > 10f));
			Assert.True(Play.Playing("SoundEngineLoop"));
			mech.NetSetControl(eControl.WheelsLeft, false);
			Game.Frames(2);
			// Two frames after release, every joint's motor is back on, braking the wheels again.
			Assert.True(joints.All(j => j.useMotor));
			Assert.False(Play.Playing("SoundEngineLoop"));
		}

		[Fact]
		public void Mech_BodyHeightMovesTheWheelAnchorsAndStopsAtTheTop()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			WheelJoint2D[] joints = mech.GetComponents<WheelJoint2D>();
			// The wheel anchor y moves from -3 at the lowest body height to -6 at the top. At a
			// ratio of 0.5 it is -3 + 0.5 × (-6 − -3) = -4.5, hence the range -4.6 to -4.4.
			Assert.Equal(-3f, joints[0].anchor.y, 2);
			mech.NetSetControl(eControl.BodyUp, true);
			Game.Frames(150);
			Assert.InRange(mech.MenuGetBodyHeightRatio(), 0.45f, 0.55f);
			Assert.InRange(joints[1].anchor.y, -4.6f, -4.4f);
			// The BodyUp switch turns itself off once the body is fully up. The x anchors stay at
			// -7 and 7 throughout.
			Arena.RunUntil(() => !Play.Switch(mech, eControl.BodyUp).GetOn(), 200);   // switched off when fully up
			Assert.Equal(-6f, joints[0].anchor.y, 2);
			Assert.Equal(-7f, joints[0].anchor.x, 2);
			Assert.Equal(7f, joints[1].anchor.x, 2);
		}

		[Fact]
		public void Mech_ThrusterTurnsAndLiftsTheMech()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			Transform thruster = mech.transform.Find("Thruster");
			mech.NetSetControl(eControl.ThrusterLeft, true);
			Game.Frames(60);
			// A positive local z angle is a counter-clockwise tilt of the thruster.
			Assert.InRange(thruster.localEulerAngles.z, 5f, 40f);
			// Steering is switched off before thrust, so the tilt reached above is kept while the
			// mech lifts.
			mech.NetSetControl(eControl.ThrusterLeft, false);
			mech.NetSetControl(eControl.ThrusterOn, true);
			Game.Frames(60);
			Assert.Equal("On", thruster.GetComponent<AnimStateMachine>().GetStateName());
			Assert.True(mech.transform.Find("Thruster/JetEffects").gameObject.activeSelf);
			Assert.True(mech.transform.position.y > 9f);
			Assert.True(mech.GetComponent<Rigidbody2D>().velocity.x < 0f);   // tilted left: pushed left
		}

		[Fact]
		public void Mech_MagnetPullsHoldsAndThrowsTheBall()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			mech.NetSetControl(eControl.MagnetOn, true);
			Game.Frames(2);
			Assert.True(mech.GetMagnetOn());
			Arena.Move(Arena.Ball, Play.Hand(mech) + new Vector2(3f, 3f));   // in front of the hand, along the arm
			Arena.RunUntil(() => mech.GetHasBall(), 60);
			Ball ball = SystemGame.GetBall();
			Assert.True(ball.GetHeld());
			Game.Frames(120);
			Assert.True(mech.GetHasBall());
			// While held for 120 frames, the ball stays within 1.5 units of the hand.
			Assert.InRange((Play.Hand(mech) - (Vector2)ball.transform.position).magnitude, 0f, 1.5f);
			mech.NetSetControl(eControl.MagnetOn, false);
			Game.Frames(2);
			// Releasing the magnet throws the ball at more than 50 units a second, up and to the
			// right.
			Assert.True(ball.GetBody().velocity.magnitude > 50f);           // thrown along the arm
			Assert.True(ball.GetBody().velocity.x > 0f && ball.GetBody().velocity.y > 0f);
			// GetHasBall can lag the throw, so the test waits up to 30 for it to clear.
			Arena.RunUntil(() => !mech.GetHasBall(), 30);
			Assert.False(ball.GetHeld());
		}

		[Fact]
		public void Mech_ShutsDownWhenNobodyIsInsideForItsShutdownTime()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			mech.NetSetControl(eControl.WheelsLeft, true);
			mech.NetSetControl(eControl.BodyUp, true);
			// The origin is outside both mechs, which leaves mech 0 empty.
			Arena.Place(Play.P1, new Vector2(0f, 0f));
			Game.Frames(300);
			Assert.True(Play.Switch(mech, eControl.WheelsLeft).GetOn());
			// The switch is still on after 300 frames and off after 630, so the shutdown time
			// falls between the two.
			Game.Frames(330);
			Assert.False(Play.Switch(mech, eControl.WheelsLeft).GetOn());
			Assert.False(mech.GetControlVisuallyOn(eControl.BodyUp));
			Assert.True(mech.GetControlVisuallyOn(eControl.BodyDown));      // lowers itself
		}

		[Fact]
		public void Mech_RandomPartsStayTheSameEveryRound()
		{
			Arena.Start();
			// Reads the private m_randomParts array of each mech by reflection and turns it into
			// one string of active flags per mech, for example "0110,1001".
			string Parts() => string.Join(",", SystemGame.GetMechs().Select(m => string.Join("", ((GameObject[])Example.Util.Get(m.GetComponent<Mech>(), "m_randomParts")).Select(g => g.activeSelf ? "1" : "0"))));
			string first = Parts();
			// Both mechs' strings must contain at least one active part.
			Assert.Equal(2, first.Split(',').Count(s => s.Count(c => c == '1') >= 1));   // a decal at least on each
			// After a score and the move to the next round, the same string must come back, so the
			// parts are not chosen again.
			Arena.Score(0);
			Arena.RunToNextRound();
			Assert.Equal(first, Parts());
		}

		// ---- Ball ----
		[Fact]
		public void Ball_FlagsForTheTimeUpRule()
		{
			Arena.Start();
			Ball ball = SystemGame.GetBall();
			Assert.True(ball.GetHitGroundSinceHeld());                     // resting on the ground
			Play.TakeBall(Arena.Mech(0));
			// Taking the ball clears the ground flag.
			Assert.False(ball.GetHitGroundSinceHeld());
			Game.Frames(20);
			Arena.Mech(0).NetSetControl(eControl.MagnetOn, false);
			Arena.RunUntil(() => !ball.GetHeld(), 30);
			// Landing on its own mech's deck sets the own-mech flag and leaves the ground flag
			// clear.
			Arena.Move(Arena.Ball, (Vector2)Arena.Mech(0).transform.position + new Vector2(0f, 0.5f));   // on its own deck
			Game.Frames(2);
			Assert.True(ball.GetHitOwnMechSinceHeld());
			Assert.False(ball.GetHitGroundSinceHeld());
			// Dropping the ball at (0, 0.95), on the ground near the middle, sets the ground flag
			// again.
			Arena.Move(Arena.Ball, new Vector2(0f, 0.95f));
			Game.Frames(2);
			Assert.True(ball.GetHitGroundSinceHeld());
		}

		[Fact]
		public void Ball_TeleportsBackUpWhenOutOfBoundsOrStuck()
		{
			Arena.Start();
			// A ball below the bounds is moved to y 30 within one frame, keeping its x of 5.
			Arena.Move(Arena.Ball, new Vector2(5f, -12f));
			Game.Frames(1);
			Assert.Equal(new Vector2(5f, 30f), (Vector2)Arena.Ball.transform.position);
			Arena.Move(Arena.Ball, new Vector2(0f, 24.6f));                   // wedged under the crossbar
			// Wedged at y 24.6, the ball is still there after 200 frames and moved to y 30 after
			// 260, so the stuck time falls between the two.
			Game.Frames(200);
			Assert.Equal(24.6f, Arena.Ball.transform.position.y, 2);
			Game.Frames(60);
			Assert.Equal(30f, Arena.Ball.transform.position.y, 2);
		}
	}

	// The level objects and the mechs' moving, breaking, sounding and colouring parts (one test a job)
	public class LevelObjectTests
	{
		/// <summary>
		/// Passed as the first argument to Arena.Start.
		/// </summary>
		const int FACTORY = 1;   // the arena with the level objects

		[Fact]
		public void LevelControls_ASwitchOnTheBoardTurnsTheFanAndRaisesTheSpringboard()
		{
			Arena.Start(FACTORY);
			Transform fan = GameObject.Find("Fan").transform;
			SpringJoint2D spring = GameObject.Find("SpringBoard").GetComponent<SpringJoint2D>();
			Game.Frames(2);
			// The springboard rests with its connected anchor at (15, 0.5). Working LevelB raises
			// it by 2 units to (15, 2.5).
			Assert.Equal(new Vector2(15f, 0.5f), spring.connectedAnchor);
			Arena.Place(Play.P1, new Vector2(-4.5f, 4f));   // at LevelA, on the platform
			Game.Frames(2);
			Game.Press(KeyCode.DownArrow);
			// LevelA is on mechanically as soon as the press returns. After 60 frames the fan has
			// turned past 45 degrees.
			Assert.True(LevelControls.Get().GetControlMechanicallyOn(eControl.LevelA));
			Game.Frames(60);
			Assert.True(fan.eulerAngles.z > 45f);
			Arena.Place(Play.P1, new Vector2(-1.5f, 4f));   // at LevelB (the last switch lets go after 0.1 s)
			Game.Frames(10);
			Game.Press(KeyCode.DownArrow);
			Assert.Equal(new Vector2(15f, 2.5f), spring.connectedAnchor);
		}

		[Fact]
		public void Pipe_SendsTheBallAndPlayersToItsOtherEnd()
		{
			Arena.Start(FACTORY);
			Arena.Move(Arena.Ball, new Vector2(-62f, 1f));
			Game.Frames(2);
			// The ball leaves the pipe at x 60 moving at -5, and the 5/60 term is one 1/60-second
			// step at that speed.
			Assert.True(((Vector2)Arena.Ball.transform.position - new Vector2(60f - 5f / 60f, 20f)).magnitude < 0.2f);
			Assert.Equal(new Vector2(-5f, 0f), SystemGame.GetBall().GetBody().velocity);
			Arena.Place(Play.P2, new Vector2(-62f, 0f));
			Game.Frames(2);
			// A player entering at the same end also comes out high on the far side, above y 15.
			Assert.True(Play.P2.transform.position.y > 15f);
		}

		[Fact]
		public void Jet_ItsAnimationSpawnsAPuff()
		{
			Arena.Start(FACTORY, false);
			Game.Frames(20);
			// No puff exists at frame 20. By frame 40 there is exactly one, since Single throws on
			// zero or on several.
			Assert.DoesNotContain(Object.FindObjectsOfType<Effect>(), e => e.name.StartsWith("JetPuff"));
			Game.Frames(20);
			Effect puff = Object.FindObjectsOfType<Effect>().Single(e => e.name.StartsWith("JetPuff"));
			Assert.Equal(GameObject.Find("Jet").transform.position, puff.transform.position);
			Game.Frames(70);
			// Seventy frames later the puff is deactivated rather than destroyed.
			Assert.False(puff.gameObject.activeSelf);   // back in the pool after its time
		}

		[Fact]
		public void MovingParts_FollowTheMechsSwitches()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			Transform gear = mech.transform.Find("Interior/Gear"), piston = mech.transform.Find("Interior/Piston");
			var coil = mech.transform.Find("MagnetArm/MagnetCoil").GetComponent<PowerTools.SpriteAnim>();
			// Starting values are recorded so that each moving part can be shown to have changed
			// after 60 frames of switches.
			float pistonY = piston.localPosition.y, coilTime = coil.GetNormalisedTime();
			mech.NetSetControl(eControl.WheelsLeft, true);
			mech.NetSetControl(eControl.BodyUp, true);
			mech.NetSetControl(eControl.MagnetLeft, true);
			Game.Frames(60);
			Assert.InRange(gear.localEulerAngles.z, 20f, 90f);
			Assert.True(piston.localPosition.y > pistonY);
			Assert.NotEqual(coilTime, coil.GetNormalisedTime());
		}

		[Fact]
		public void BreakablePart_ComesOffOnAHardJolt()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			var part = mech.GetComponentInChildren<MechBreakablePart>();
			// The break chance is forced to 1 by reflection, so only the size of the jolt decides
			// whether the part breaks.
			Example.Util.Set(part, "m_breakChance", 1f);
			mech.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 5f);   // 300 units/s² this step: no
			Game.Frames(1);
			Assert.Equal(mech.transform, part.transform.parent);
			// The change from 5 to 25 is 20 units a second in one step, or 20 × 60 = 1200
			// units/s². The threshold therefore lies between 300 and 1200.
			mech.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 25f);  // 1200: breaks
			Game.Frames(1);
			Assert.Null(part.transform.parent);
			Assert.False(part.GetComponent<Rigidbody2D>().isKinematic);
			Assert.True(part.GetComponent<Collider2D>().enabled);
			// A broken part falls free: unparented, dynamic, collidable and on layer 14.
			Assert.Equal(14, part.gameObject.layer);
		}

		[Fact]
		public void CollisionEffect_SpinningWheelsThrowDustAndScrape()
		{
			Arena.Start();
			Mech mech = Arena.Mech(0);
			var dust = mech.transform.Find("WheelLeft/Dust").GetComponent<ParticleSystem>();
			Game.Frames(30);
			// The dust system has emitted nothing while the mech stands still.
			Assert.Equal(0, dust.emittedTotal);                 // standing still
			mech.NetSetControl(eControl.WheelsLeft, true);
			Game.Frames(60);
			Assert.True(dust.emittedTotal > 0);
			Assert.True(Play.Playing("SoundWheelScrape"));
		}

		[Fact]
		public void VelocitySound_AHardLandingSoundsAndShakesTheCamera()
		{
			Arena.Start();
			Mech mech = Arena.Mech(1);
			// Mech 1 is placed so its deck is in the ground and driven down at 30, so the hard
			// landing happens within three frames.
			Arena.Move(mech.gameObject, new Vector2(25f, 0.5f));   // its deck into the ground
			mech.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, -30f);
			Game.Frames(3);
			Assert.True(Play.Playing("SoundMechLand"));
			// The camera's private m_shakeIntensity is read by reflection. Any positive value
			// means it is shaking.
			Assert.True((float)Example.Util.Get(CameraGame.Get, "m_shakeIntensity") > 0f);
		}

		[Fact]
		public void NetTeamColoursParallaxAndRandomAnimation()
		{
			Arena.Start(FACTORY, false);
			Game.Frames(2);
			// nets: a link from each rim node, hinged at the rim and sprung to each other
			Assert.Equal(4, Object.FindObjectsOfType<BasketballNetPart>().Length);
			Assert.Equal(4, Object.FindObjectsOfType<HingeJoint2D>().Length);
			// Of the four net links, two carry spring joints that tie them to each other.
			Assert.Equal(2, Object.FindObjectsOfType<BasketballNetPart>().Count(p => p.GetComponent<SpringJoint2D>() != null));
			// team colours
			Assert.Equal(new Color(0.8f, 0.2f, 0.2f), SystemGame.GetMech(0).transform.Find("Hull").GetComponent<SpriteRenderer>().color);
			Assert.Equal(new Color(0.2f, 0.4f, 0.9f), SystemGame.GetMech(1).transform.Find("Hull").GetComponent<SpriteRenderer>().color);
			// a gull playing one of its animations
			Assert.Contains(GameObject.Find("Gull").GetComponent<PowerTools.SpriteAnim>().Clip.name, new[] { "GullFlap", "GullGlide" });
			// the background moves half as far as the camera
			Arena.RunUntil(() => SystemGame.GetGameStarted(), 400);
			Transform background = GameObject.Find("Background").transform;
			Vector2 bg = background.position, cam = CameraGame.Get.transform.position;
			SystemGame.GetMech(0).NetSetControl(eControl.ThrusterOn, true);
			Game.Frames(360);
			Vector2 camMoved = (Vector2)CameraGame.Get.transform.position - cam;
			// The camera must move more than 3 units, or the parallax check would prove nothing.
			Assert.True(camMoved.magnitude > 3f);
			Assert.True(((Vector2)background.position - bg - camMoved * 0.5f).magnitude < 0.2f, "bg " + bg + " -> " + background.position + " cam moved " + camMoved);   // (a frame behind the camera at most)
		}
	}

	// The rules of playing inside the mechs
	public class MechRuleTests
	{
		[Fact]
		public void ControlMask_IsTheSwitchesThatAreOn_EachPhysicsStep()
		{
			Arena.Start();
			Mech mech = Arena.Mech(1);
			Play.Switch(mech, eControl.WheelsRight).ToggleSwitch(true);
			Play.Switch(mech, eControl.MagnetOn).ToggleSwitch(true);
			Game.Frames(1);
			// Builds a mask by setting bit c for each control that is visually on. With
			// WheelsRight and MagnetOn on, only those two bits are set.
			int mask = Enumerable.Range(0, (int)eControl.COUNT).Where(c => mech.GetControlVisuallyOn((eControl)c)).Sum(c => 1 << c);
			Assert.Equal((1 << (int)eControl.WheelsRight) | (1 << (int)eControl.MagnetOn), mask);
			Assert.True(mech.GetControlMechanicallyOn(eControl.MagnetOn));    // offline: the same flags drive the mech
			// This is true because WheelsRight, one of the two masked controls, is on.
			Assert.True(mech.GetAnyControlVisuallyOn((int)(eControlMask.BodyUp | eControlMask.WheelsRight)));
			// The value -1 has every bit set, so this is false only when mech 0 has no control on
			// at all.
			Assert.False(Arena.Mech(0).GetAnyControlVisuallyOn(-1));
			// Toggling the same switch again turns it off on the next step.
			Play.Switch(mech, eControl.MagnetOn).ToggleSwitch(true);
			Game.Frames(1);
			Assert.False(mech.GetControlVisuallyOn(eControl.MagnetOn));
		}

		// (fast and against the ground squishes: Player_SquishedBetweenAFastBodyAndTheGround)
		[Fact]
		public void Squish_NeedsOpposedContactsClosingFastEnough()
		{
			Arena.Start();
			Player p = Play.P2;
			Arena.Place(p, new Vector2(10f, 0f));
			Game.Frames(10);
			// too slow (the ground does not move: only the ball's 60 counts)
			Arena.Move(Arena.Ball, new Vector2(10f, 2.2f));
			Arena.Ball.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, -60f);
			Game.Frames(4);
			Assert.NotEqual("Dead", Play.State(p));
			// fast but from the side: the contacts are not opposed
			Arena.Move(Arena.Ball, new Vector2(7.2f, 0.35f));
			Arena.Ball.GetComponent<Rigidbody2D>().velocity = new Vector2(120f, 0f);
			Game.Frames(4);
			Assert.NotEqual("Dead", Play.State(p));
		}
	}
}
