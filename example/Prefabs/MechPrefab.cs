// The mech prefab, as Mech and its parts look it up: the body (Rigidbody2D, two WheelJoint2Ds whose connected
// bodies are the wheels, PhotonView, VelocitySound, TeamId), the interior (floor, walls, the trigger tagged Mech,
// the ten switches tagged Control, a spawn point), thruster and magnet arm with their AnimStateMachines, the magnet
// hand trigger (MechMagnetBallTrigger), attachment bodies, facade, head, random parts and a few moving parts.
// Local units: the body's origin is the interior floor's top; the wheels hang 3 below it (6 when raised).
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	public static class MechPrefab
	{
		// Layer of the mech's interior floors and walls: one the players' casts see (Constants.LAYER_PLAYER_COLLIDE)
		// and the thruster's Environment ray does not
		public const int LAYER_MECH_INTERIOR = 1;
		public const float DECK_HALF_WIDTH = 7f;
		public const float INTERIOR_HEIGHT = 6f;
		public const float SPAWN_X = -6.3f;
		public const float CONTROL_SPACING = 1.2f;

		// Switches along the deck, from the spawn side
		public static readonly eControl[] CONTROL_ORDER =
		{
			eControl.ThrusterOn, eControl.MagnetOn, eControl.WheelsLeft, eControl.WheelsRight, eControl.BodyUp,
			eControl.BodyDown, eControl.ThrusterLeft, eControl.ThrusterRight, eControl.MagnetLeft, eControl.MagnetRight,
		};

		public static float ControlX(eControl control)
		{
			// x = -5.2 + 1.2 * index. ThrusterOn sits at -5.2 and MagnetRight (index 9) at 5.6,
			// all inside the ±7 deck. A control not in CONTROL_ORDER gets index -1, which places
			// it at x -6.4.
			return SPAWN_X + 1.1f + CONTROL_SPACING * System.Array.IndexOf(CONTROL_ORDER, control);
		}

		public static GameObject Create(int team)
		{
			// The mech is parked under the inactive root and named Mech0, Mech1 and so on by team.
			var go = Prefabs.Park("Mech" + team);
			Transform t = go.transform;
			var body = go.AddComponent<Rigidbody2D>();
			// This is ten times each wheel's mass of 10.
			body.mass = 100f;
			body.angularDrag = 1f;

			// Interior: the deck players stand on, walls and roof, the trigger that tells Player it is inside
			var interior = Util.Make("Interior", t);
			// The box is centred 0.5 below the origin with height 1, so its top is y 0, the
			// origin. Its width of 14 covers the ±7 deck.
			Solid<BoxCollider2D>("Deck", interior.transform, new Vector2(0f, -0.5f)).size = new Vector2(DECK_HALF_WIDTH * 2f, 1f);
			// The walls stand at ±7.5, half a unit past the deck's ends, and run from the floor up
			// to the roof height of 6.
			Edge("WallLeft", interior.transform, new Vector2(-DECK_HALF_WIDTH - 0.5f, 0f), new Vector2(-DECK_HALF_WIDTH - 0.5f, INTERIOR_HEIGHT));
			Edge("WallRight", interior.transform, new Vector2(DECK_HALF_WIDTH + 0.5f, 0f), new Vector2(DECK_HALF_WIDTH + 0.5f, INTERIOR_HEIGHT));
			Edge("Roof", interior.transform, new Vector2(-DECK_HALF_WIDTH - 0.5f, INTERIOR_HEIGHT), new Vector2(DECK_HALF_WIDTH + 0.5f, INTERIOR_HEIGHT));
			var inside = Util.Make("InsideTrigger", interior.transform);
			inside.tag = Constants.TAG_MECH;
			inside.transform.localPosition = new Vector3(0f, INTERIOR_HEIGHT * 0.5f, 0f);
			var insideBox = inside.AddComponent<BoxCollider2D>();
			insideBox.isTrigger = true;
			// The trigger is centred at half height with height 6, so it spans floor to roof. Its
			// width of 15 reaches the wall lines at ±7.5.
			insideBox.size = new Vector2(DECK_HALF_WIDTH * 2f + 1f, INTERIOR_HEIGHT);
			var spawn = Util.Make("SpawnPoint", interior.transform);
			// The spawn point sits 0.05 above the floor, so a spawned player starts just clear of
			// the deck.
			spawn.transform.localPosition = new Vector3(SPAWN_X, 0.05f, 0f);

			// Switches
			var controls = Util.Make("Controls", interior.transform);
			foreach (eControl control in CONTROL_ORDER)
			{
				var c = Util.Make("Control" + control, controls.transform);
				c.tag = Constants.TAG_CONTROL;
				c.transform.localPosition = new Vector3(ControlX(control), 1f, 0f);
				c.AddComponent<SpriteRenderer>().sprite = Util.Sprite("SwitchOff");
				var box = c.AddComponent<BoxCollider2D>();
				box.isTrigger = true;
				// A width of 0.8 at a spacing of 1.2 leaves 0.4 between switches, so neighbouring
				// triggers never overlap. Centred at y 1 with height 2, each trigger spans the
				// floor up to y 2.
				box.size = new Vector2(0.8f, 2f);
				Util.Add<Control>(c, "m_control", control, "m_spriteOff", Util.Sprite("SwitchOff"), "m_spriteOn", Util.Sprite("SwitchOn"),
					"m_linkedControls", new Control[0]);
			}

			// Wheels: own bodies, joined to the body by the two wheel joints (indices 0 left, 1 right)
			var wheels = new Rigidbody2D[2];
			for (int i = 0; i < 2; ++i)
			{
				var w = Util.Make(i == 0 ? "WheelLeft" : "WheelRight", t);
				// Wheels use the same MechWheel layer as the magnet arm's collider.
				w.layer = (int)eLayers.MechWheel;
				w.tag = Constants.TAG_WHEEL;
				w.transform.localPosition = new Vector3(i == 0 ? -6f : 6f, -3f, 0f);
				wheels[i] = w.AddComponent<Rigidbody2D>();
				wheels[i].mass = 10f;
				// A radius of 2 at y -3 puts the bottom of the wheel at -5.
				w.AddComponent<CircleCollider2D>().radius = 2f;
				w.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Wheel");
				WheelDust(w);
				var joint = go.AddComponent<WheelJoint2D>();
				joint.connectedBody = wheels[i];
				// The anchor is in the body's local space and equals the wheel's local position,
				// so each joint starts at its wheel's centre with no offset.
				joint.anchor = new Vector2(i == 0 ? -6f : 6f, -3f);
			}

			// Thruster (rotates about its pivot under the deck) and the magnet arm (pivot on the roof; the hand at the arm's end)
			var thruster = Util.Make("Thruster", t);
			thruster.transform.localPosition = new Vector3(0f, -1f, 0f);
			LimbStates(thruster);
			var jets = Util.Make("JetEffects", thruster.transform);
			// The jets sit one more unit below the thruster pivot, at y -2 in body space.
			jets.transform.localPosition = new Vector3(0f, -1f, 0f);
			jets.AddComponent<ParticleSystem>();

			var arm = Util.Make("MagnetArm", t);
			arm.transform.localPosition = new Vector3(0f, INTERIOR_HEIGHT, 0f);
			LimbStates(arm);
			var armCollider = Util.Make("MagnetCollisionArm", arm.transform);
			armCollider.layer = (int)eLayers.MechWheel;
			Util.Add<EdgeCollider2D>(armCollider).points = new[] { new Vector2(1f, 0f), new Vector2(12.5f, 0f) };
			var hand = Util.Make("MagnetHand", arm.transform);
			// The hand trigger (radius 1.5 at x 13.8) covers 12.3 to 15.3 along the arm,
			// overlapping the end of the arm collider at 12.5.
			hand.transform.localPosition = new Vector3(13.8f, 0f, 0f);
			var handTrigger = hand.AddComponent<CircleCollider2D>();
			handTrigger.isTrigger = true;
			handTrigger.radius = 1.5f;
			hand.AddComponent<MechMagnetBallTrigger>();
			var suck = Util.Make("MagnetSuckEffect", hand.transform);
			suck.AddComponent<ParticleSystem>();
			var ballSim = Util.Make("BallCollisionSimulator", t);
			ballSim.layer = (int)eLayers.BallCollide;
			ballSim.AddComponent<CircleCollider2D>().radius = 1f;
			var coil = Util.Make("MagnetCoil", arm.transform);
			coil.AddComponent<SpriteRenderer>().sprite = Util.Sprite("MagnetCoil");
			Util.Add<PowerTools.SpriteAnim>(coil, "m_defaultAnim", Util.Anim("MagnetCoilTurn", 1f));
			// MagnetLeft turns the coil one way and MagnetRight turns it the other way, with the
			// speed building over 0.2 s.
			Util.Add<MovingPartAnim>(coil, "m_controlPositive", (int)eControlMask.MagnetLeft, "m_controlNegative", (int)eControlMask.MagnetRight,
				"m_speed", 1f, "m_speedUpTime", 0.2f);

			var attachment = Util.Make("AttachmentBody", t);
			var attachmentBody = attachment.AddComponent<Rigidbody2D>();
			// These bodies are kinematic, so forces and collisions do not move them.
			attachmentBody.isKinematic = true;
			var armAttachment = Util.Make("MagnetArmAttachmentBody", arm.transform);
			var armAttachmentBody = armAttachment.AddComponent<Rigidbody2D>();
			armAttachmentBody.isKinematic = true;

			// Moving parts driven by the switches, a part that can break off, team colouring
			var gear = Util.Make("Gear", interior.transform);
			gear.transform.localPosition = new Vector3(0f, 4.5f, 0f);
			gear.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Gear");
			Util.Add<MovingPartRotate>(gear, "m_controlPositive", (int)eControlMask.WheelsLeft, "m_controlNegative", (int)eControlMask.WheelsRight,
				"m_speed", 90f, "m_speedUpTime", 0.5f, "m_angleMultiplier", 0f);
			var piston = Util.Make("Piston", interior.transform);
			piston.transform.localPosition = new Vector3(-3f, 4.5f, 0f);
			piston.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Piston");
			Util.Add<MovingPartPosition>(piston, "m_animCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f), "m_controlPositive", (int)eControlMask.BodyUp,
				"m_controlNegative", (int)eControlMask.BodyDown, "m_speed", 0.5f, "m_offset", new Vector2(0f, 0.5f), "m_angleMultiplier", 0f);
			var vent = Util.Make("Vent", t);
			vent.transform.localPosition = new Vector3(5f, INTERIOR_HEIGHT + 0.5f, 0f);
			vent.AddComponent<Rigidbody2D>();
			vent.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
			vent.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Vent");
			Util.Add<MechBreakablePart>(vent, "m_breakVelocity", 500f, "m_breakChance", 0.1f);
			var hull = Util.Make("Hull", t);
			hull.transform.localPosition = new Vector3(0f, INTERIOR_HEIGHT * 0.5f, 0f);
			hull.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Hull");
			// The colours follow the team index of Constants.m_teamData (0 red, 1 blue), plus a
			// third grey entry.
			Util.Add<TeamSprite>(hull, "m_colours", new[] { new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f), Color.grey }, "m_sprites", new Sprite[0]);

			// Facade (the outer shell that hides the interior while nobody is inside; a replay shows it, drawn over the players)
			var facade = Util.Make("Facade", t);
			facade.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Facade");
			Util.Add<ReplaySpriteOrderOverride>(facade, "m_replaySortOrder", 50);
			// The head, kept in place while a replay plays
			var head = Util.Make("Head", t);
			head.transform.localPosition = new Vector3(0f, INTERIOR_HEIGHT + 1.5f, 0f);
			head.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Head");
			head.AddComponent<MechHeadReplayFix>();
			var facadeMask = Util.Child<ToJ.Mask>("FacadeMask", t);

			// Random parts: one that shows by chance, a slot that shows one of its groups
			var antenna = Util.Make("Antenna", t);
			antenna.transform.localPosition = new Vector3(-5f, INTERIOR_HEIGHT + 1f, 0f);
			antenna.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Antenna");
			Util.Add<MechRandomPart>(antenna, "m_enabledChance", 0.5f);
			var slot = Util.Make("MechDecal", t);
			var decals = new List<WeightedGameObject>();
			var randomParts = new List<GameObject> { antenna };
			foreach (string decal in new[] { "DecalStripes", "DecalStars", "DecalSkull" })
			{
				var d = Util.Make(decal, slot.transform);
				d.AddComponent<SpriteRenderer>().sprite = Util.Sprite(decal);
				// All decals have equal weights, so none is favoured over another.
				decals.Add(new WeightedGameObject { m_gameObjects = new[] { d }, m_weight = 10f });
				// The decals also go into randomParts, so m_randomParts holds the antenna and the
				// three decals.
				randomParts.Add(d);
			}
			Util.Add<MechRandomSlot>(slot, "m_items", decals);

			go.AddComponent<PhotonView>();
			Util.Add<TeamId>(go, "m_team", team);
			// The landing sound reacts only to Environment contacts. Volume ranges from 0.3 at
			// velocity 20 to 1 at velocity 200, and the sound repeats at most once per 0.2 s.
			Util.Add<VelocitySound>(go, "m_data", new[]
			{
				Util.New(typeof(VelocitySound), "SoundData", "cue", Prefabs.Cue("SoundMechLand"), "m_minVelocity", 20f, "m_maxVelocity", 200f,
					"m_minVolume", 0.3f, "m_maxVolume", 1f, "m_layerMask", (LayerMask)Constants.GetLayerMask(eLayers.Environment), "m_screenShakeIntensity", 1f),
			}, "m_minRepeatTime", 0.2f);

			var linear = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			// Wheel torque falls from 1 at 0 to 0 at 1. Body height runs from 3 to 6, matching the
			// wheels hanging 3 below (6 when raised). m_magnetAngleOffsetY is flat at 6 across
			// 0-360. The angle multiplier is 1 at 0 degrees and 0 at 90, and the distance
			// multiplier halves at distance 6 of 12.
			Util.Add<Mech>(go,
				"m_team", team,
				"m_wheelTorqueCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f),
				"m_bodyHeightCurve", linear,
				"m_bodyHeightMin", 3f,
				"m_bodyHeightMax", 6f,
				"m_magnetAngleOffsetY", AnimationCurve.Linear(0f, INTERIOR_HEIGHT, 360f, INTERIOR_HEIGHT),
				"m_magnetOnOffset", AnimationCurve.Linear(0f, 0f, 0.2f, 0.5f),
				"m_magnetOffOffset", AnimationCurve.Linear(0f, 0.5f, 0.2f, 0f),
				"m_magnetAngleMult", AnimationCurve.Linear(0f, 1f, 90f, 0f),
				"m_magnetDistanceMult", AnimationCurve.Linear(0f, 1f, 12f, 0f),
				"m_facadeMask", facadeMask,
				"m_facadeContainers", new[] { facade },
				"m_soundJetStart", Prefabs.Cue("SoundJetStart"),
				"m_soundJetLoop", Prefabs.Cue("SoundJetLoop"),
				"m_soundJetEnd", Prefabs.Cue("SoundJetEnd"),
				"m_soundMagnetOn", Prefabs.Cue("SoundMagnetOn"),
				"m_soundMagnetOff", Prefabs.Cue("SoundMagnetOff"),
				"m_soundEngineLoop", Prefabs.Cue("SoundEngineLoop"),
				"m_soundMagnetRotate", Prefabs.Cue("SoundMagnetRotate"),
				"m_soundJetRotate", Prefabs.Cue("SoundJetRotate"),
				"m_soundMagnetRatchet", Prefabs.Cue("SoundMagnetRatchet"),
				"m_soundLegsRatchet", Prefabs.Cue("SoundLegsRatchet"),
				"m_teleporter", spawn.transform,
				"m_thruster", thruster.transform,
				"m_magnetArm", arm.transform,
				"m_magnetHand", hand.transform,
				"m_jetEffects", jets,
				"m_magnetSuckEffect", suck,
				"m_ballCollisionSimulator", ballSim,
				"m_attachmentBody", attachmentBody,
				"m_magnetArmAttachmentBody", armAttachmentBody,
				"m_randomParts", randomParts.ToArray());
			// Replayed after a goal: the body (its Mech off during the replay), the wheels, the limbs
			ReplayScene.Add(go, ReplayScene.MOVE, go.GetComponent<Mech>());
			foreach (GameObject part in new[] { wheels[0].gameObject, wheels[1].gameObject, thruster, arm })
				ReplayScene.Add(part, ReplayScene.MOVE);
			return go;
		}

		// The mech's spawn point (a child): where SystemGame spawns the team's players
		public static Transform SpawnPoint(GameObject mech)
		{
			// This path must match the names made in Create. Transform.Find returns null if either
			// name is changed.
			return mech.transform.Find("Interior/SpawnPoint");
		}

		static T Solid<T>(string name, Transform parent, Vector2 localPos) where T : Collider2D
		{
			var go = Util.Make(name, parent);
			// Every deck, wall and roof collider is made through here, so they all get
			// LAYER_MECH_INTERIOR.
			go.layer = LAYER_MECH_INTERIOR;
			go.transform.localPosition = localPos;
			return go.AddComponent<T>();
		}

		static void Edge(string name, Transform parent, Vector2 a, Vector2 b)
		{
			// The edge object sits at Interior's origin, so points a and b are in Interior's
			// space.
			Solid<EdgeCollider2D>(name, parent, Vector2.zero).points = new[] { a, b };
		}

		// An AnimStateMachine with the limb states Mech sets (Off first: the limb starts off)
		static void LimbStates(GameObject go)
		{
			Util.Add<AnimStateMachine>(go, "m_states", new[] { "Off", "On" }, "m_stateObjects", new GameObject[0]);
		}

		// Dust and a scrape loop while a wheel rolls or slides on the ground (CollisionEffect)
		static void WheelDust(GameObject wheel)
		{
			var dust = Util.Make("Dust", wheel.transform);
			var emitter = dust.AddComponent<ParticleSystem>();
			var data = Util.New(typeof(CollisionEffect), "EffectData",
				"m_emitter", emitter,
				"m_layerMask", (LayerMask)Constants.GetLayerMask(eLayers.Environment),
				"m_onStay", true,
				"m_speedRange", new MinMaxRange(1f, 20f),
				"m_frequency", new MinMaxRange(4f, 12f),
				"m_numParticles", new MinMaxRange(1f, 4f),
				"m_soundLoop", Prefabs.Cue("SoundWheelScrape"));
			// The array is built with the data's runtime type, so its element type matches the
			// data it holds.
			var effects = System.Array.CreateInstance(data.GetType(), 1);
			effects.SetValue(data, 0);
			Util.Add<CollisionEffect>(wheel, "m_effectData", effects);
		}
	}
}
