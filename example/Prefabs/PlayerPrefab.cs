// The player prefab that SystemLobby (and the match's spawner) instantiates: what Player, PlayerParts and
// AnimStateMachine look up, with the effect prefabs Player spawns. Art is blank.
using UnityEngine;

namespace Example
{
	public static class PlayerPrefab
	{
		// Player.cs reads the player's own layer as 10 (Physics2D.GetLayerCollisionMask(10)); its casts
		// (Constants.LAYER_PLAYER_COLLIDE) leave it out, so players don't stand on each other.
		public const int LAYER_PLAYER = 10;
		public const float BODY_RADIUS = 0.35f;

		// The prefab, made once per boot (parked under Prefabs.Root)
		public static GameObject Create()
		{
			return Prefabs.Get("Player", Build);
		}

		static GameObject Build()
		{
			GameObject go = Prefabs.Park("Player");
			go.layer = LAYER_PLAYER;
			Transform t = go.transform;

			var body = go.AddComponent<Rigidbody2D>();
			body.gravityScale = 0f;   // Player applies its own gravity and sets the velocity each step
			body.freezeRotation = true;
			var bodyCollider = go.AddComponent<CircleCollider2D>();
			bodyCollider.radius = BODY_RADIUS;
			bodyCollider.offset = new Vector2(0f, BODY_RADIUS);

			// The trigger other players meet (Player reads its parent's Player)
			var trigger = Util.Make("Trigger", t);
			trigger.tag = Constants.TAG_PLAYER;
			trigger.layer = LAYER_PLAYER;
			var triggerCollider = trigger.AddComponent<CircleCollider2D>();
			triggerCollider.isTrigger = true;
			triggerCollider.radius = BODY_RADIUS;
			triggerCollider.offset = new Vector2(0f, BODY_RADIUS);

			// Visuals: the main sprite the parts follow (its frame names key the part sprites), with attach nodes
			var visuals = Util.Make("Visuals", t);
			visuals.layer = LAYER_PLAYER;
			visuals.transform.localPosition = new Vector3(0f, 0.5f, 0f);
			var sprite = visuals.AddComponent<SpriteRenderer>();
			sprite.sprite = Util.Sprite("Idle");
			sprite.sortingOrder = 10;
			visuals.AddComponent<PowerTools.SpriteAnim>();
			var nodes = visuals.AddComponent<PowerTools.SpriteAnimNodes>();
			nodes.SetPosition(1, new Vector2(0f, 0.1f));    // belt, head
			nodes.SetPosition(2, new Vector2(0.2f, 0.2f));  // arm
			nodes.SetPosition(3, new Vector2(0f, 0.5f));    // hat

			var name = Util.Make("Name", t);
			name.transform.localPosition = new Vector3(0f, 1.4f, 0f);
			var text = name.AddComponent<TextMesh>();
			name.AddComponent<MeshRenderer>();

			go.AddComponent<PlayerParts>();
			// Player's states (its eState members but None: nothing sets a first state, it starts Idle)
			Util.Add<AnimStateMachine>(go, "m_states", new[] { "Idle", "Run", "Jump", "Fall", "Land", "Wall", "Dead" });
			go.AddComponent<PhotonView>();

			Util.Add<Player>(go,
				"m_prefabSquishEffect", SquishEffect(),
				"m_prefabSplashEffect", TeamEffect("EffectSplash", 3f),
				"m_prefabRespawnEffect", RespawnEffect(),
				"m_prefabTeamSelectEffect", TeamEffect("EffectTeamSelect", 1f),
				"m_prefabTeleportEffect", TeleportEffect(),
				"m_prefabTeleportInEffect", TeamEffect("EffectTeleportIn", 1f),
				"m_prefabTeleportOutEffect", TeamEffect("EffectTeleportOut", 1f),
				"m_visuals", visuals.transform,
				"m_textName", text,
				"m_bodyCollider", bodyCollider,
				// the mechs' own surfaces (not the environment or water) sound as metal
				"m_metalSurfaceMask", (LayerMask)(Constants.LAYER_PLAYER_COLLIDE & ~Constants.GetLayerMask(eLayers.Environment, eLayers.Water)),
				"m_hitHeadRayStartOffset", new Vector2(0.2f, 2f * BODY_RADIUS),
				"m_wallDetectorStartOffset", new Vector2(BODY_RADIUS, BODY_RADIUS),
				"m_soundSquish", Prefabs.Cue("SoundSquish"),
				"m_soundJump", Prefabs.Cue("SoundJump"),
				"m_soundLandLobby", Prefabs.Cue("SoundLandLobby"),
				"m_soundLandMech", Prefabs.Cue("SoundLandMech"));
			// Replayed after a goal: place, facing, animation frame (its Player off during the replay)
			Util.Set(ReplayScene.Add(go, eReplayDataMask.Active | eReplayDataMask.PositionX | eReplayDataMask.PositionY | eReplayDataMask.FlipX
				| eReplayDataMask.Sprite, go.GetComponent<Player>()), "m_sprite", sprite);
			return go;
		}

		// A sprite effect coloured by team (MsgSetTeam), gone after `seconds`
		static GameObject TeamEffect(string name, float seconds)
		{
			GameObject go = Prefabs.Park(name);
			go.AddComponent<SpriteRenderer>().sprite = Util.Sprite(name);
			TeamColours(go);
			Util.Add<Effect>(go, "m_destroyAfterTime", seconds);
			return go;
		}

		static void TeamColours(GameObject go)
		{
			Util.Add<TeamSprite>(go, "m_colours", new[] { Color.red, Color.blue, Color.white }, "m_sprites", new Sprite[0],
				"m_setParticleColor", go.GetComponent<ParticleSystem>());
		}

		// EffectSquish: light and dark splats and a particle burst, each coloured by team
		static GameObject SquishEffect()
		{
			GameObject go = Prefabs.Park("EffectSquish");
			Transform t = go.transform;
			var light = Util.Make("SpriteLight", t);
			light.AddComponent<SpriteRenderer>().sprite = Util.Sprite("SquishLight");
			TeamColours(light);
			var dark = Util.Make("SpriteDark", t);
			dark.AddComponent<SpriteRenderer>().sprite = Util.Sprite("SquishDark");
			TeamColours(dark);
			var particle = Util.Make("Particles", t);
			particle.AddComponent<ParticleSystem>();
			TeamColours(particle);
			Util.Add<EffectSquish>(go, "m_particle", particle, "m_spriteLight", light, "m_spriteDark", dark);
			Util.Add<Effect>(go, "m_destroyAfterTime", 2f);
			return go;
		}

		// The flashing countdown where a dead player comes back
		static GameObject RespawnEffect()
		{
			GameObject go = Prefabs.Park("EffectRespawn");
			Transform t = go.transform;
			var text = Util.Make("Count", t);
			text.AddComponent<MeshRenderer>();
			var mesh = text.AddComponent<TextMesh>();
			var flash = Util.Make("Flash", t);
			var sprite = flash.AddComponent<SpriteRenderer>();
			sprite.sprite = Util.Sprite("RespawnFlash");
			Util.Add<PlayerSpawnPosEffect>(go, "m_text", mesh, "m_sprite", sprite, "m_time", 5f,
				"m_effectOnSpawn", TeamEffect("EffectSpawn", 1f));
			return go;
		}

		// The beam that carries an ejected player to its mech (Player moves it, stops its particles, destroys it)
		static GameObject TeleportEffect()
		{
			GameObject go = Prefabs.Park("EffectTeleport");
			go.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Teleport");
			TeamColours(go);
			var particles = Util.Make("Particles", go.transform);
			particles.AddComponent<ParticleSystem>();
			TeamColours(particles);
			return go;
		}
	}
}
