// The system prefabs SystemMain instantiates, the GUI prefabs GuiManager adds, and Constants with its data.
// Prefabs are parked (active) under the inactive DontDestroyOnLoad root "Prefabs", so they never run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Every member shares one boot's state, so CreateRoot has to run first: Park, Get and MakeCue
	/// place objects under Root, and CreateRoot empties both caches so a repeat of Boot.Start after
	/// Engine.Reset builds fresh objects. CreateSystems runs before CreateConstants, which makes
	/// Cue hand Constants the same cue objects CreateAudio already made under SystemAudio.
	/// </summary>
	public static class Prefabs
	{
		/// <summary>
		/// Boot registers one ArenaScene builder per entry, and CreateConstants uses entries 0 and
		/// 1 as ArenaData.m_sceneName. An entry added here gets a registered scene but no ArenaData
		/// unless m_arenas gets a matching item.
		/// </summary>
		public static readonly string[] ARENA_SCENES = { "SceneArena1", "SceneArena2" };

		public static Transform Root;
		/// <summary>
		/// Prefabs built by Get, keyed by name; an entry stays until CreateRoot clears it.
		/// </summary>
		static readonly Dictionary<string, GameObject> s_cache = new Dictionary<string, GameObject>();
		/// <summary>
		/// Cues built by Cue, keyed by cue name, so one name always yields one AudioCue per boot.
		/// </summary>
		static readonly Dictionary<string, AudioCue> s_cues = new Dictionary<string, AudioCue>();
		/// <summary>
		/// Set by CreateAudio; until then Cue falls back to Root as the parent.
		/// </summary>
		static Transform s_cueParent;

		public static void CreateRoot()
		{
			s_cache.Clear();
			s_cues.Clear();
			var root = new GameObject("Prefabs");
			// With the root inactive, every parked child is inactive in the hierarchy, so its
			// Awake and Update never run. Each child keeps activeSelf, so copies instantiated
			// outside the root start active.
			root.SetActive(false);
			// Keeps the parked prefabs alive across the scene loads that follow.
			UnityEngine.Object.DontDestroyOnLoad(root);
			Root = root.transform;
		}

		// An empty prefab object under the root
		public static GameObject Park(string name, params Type[] components)
		{
			return Util.Make(name, Root, components);
		}

		// A prefab made once per boot (e.g. by one of the Create methods)
		public static GameObject Get(string key, Func<GameObject> create)
		{
			GameObject go;
			// The go == null test uses Unity's overloaded equality, so a cached prefab that has
			// since been destroyed counts as missing and is rebuilt.
			if (!s_cache.TryGetValue(key, out go) || go == null)
			{
				go = create();
				// Only a parentless result is moved under Root; false keeps its local position,
				// rotation and scale as the factory set them.
				if (go != null && go.transform.parent == null)
					go.transform.SetParent(Root, false);
				// A null result is cached too, but the go == null test above makes the next Get
				// call the factory again.
				s_cache[key] = go;
			}
			return go;
		}

		// The audio cue of that name (made on first use, a child of the SystemAudio prefab)
		public static AudioCue Cue(string name)
		{
			AudioCue cue;
			if (!s_cues.TryGetValue(name, out cue))
			{
				// The prefix picks the cue type and clip length: "MusicTitle" becomes a 60-second
				// Music cue, "SoundGoal" a 1-second Sound cue.
				bool music = name.StartsWith("Music");
				// The parent is read only on first use of a name, so a cue first asked for before
				// CreateAudio stays under Root.
				cue = MakeCue(s_cueParent != null ? s_cueParent : Root, name, music ? AudioCue.eAudioType.Music : AudioCue.eAudioType.Sound, music ? 60f : 1f);
				s_cues[name] = cue;
			}
			return cue;
		}

		/// <summary>
		/// With clips = 1, as Cue always passes, the single clip carries the cue's own name; with
		/// clips = 3 the clips would be name1, name2 and name3.
		/// </summary>
		static AudioCue MakeCue(Transform parent, string name, AudioCue.eAudioType type, float seconds, int clips = 1)
		{
			var go = Util.Make(name, parent);
			var cue = go.AddComponent<AudioCue>();
			var sounds = new List<AudioCue.ClipData>();
			for (int i = 0; i < clips; ++i)
				sounds.Add(new AudioCue.ClipData { m_sound = Util.Clip(name + (clips > 1 ? (i + 1).ToString() : ""), seconds) });
			// Music cues loop and every other type plays once.
			Util.Fill(cue, "m_type", type, "m_sounds", sounds, "m_loop", type == AudioCue.eAudioType.Music);
			return cue;
		}

		// ---- Systems ---------------------------------------------------------------------------------
		// In creation order: SystemNet (offline room) before SystemMatch
		public static List<Component> CreateSystems()
		{
			// Boot stores this list in SystemMain's m_systems, so the order of the Add calls is
			// the order the list hands the systems on.
			var systems = new List<Component>();
			systems.Add(Util.Add<SystemDebug>(Park("SystemDebug"), "m_data", new SystemDebug.DebugData()));
			systems.Add(Util.Add<SystemSave>(Park("SystemSave")));
			systems.Add(Util.Add<SystemTime>(Park("SystemTime")));
			systems.Add(Util.Add<SystemPool>(Park("SystemPool")));
			// GAME_USE_STEAM=0: a build without Steam (no party; achievements pop up in game instead of in Steam's overlay)
			systems.Add(Util.Add<SystemSteam>(Park("SystemSteam"), "m_useSteam", Environment.GetEnvironmentVariable("GAME_USE_STEAM") != "0"));
			// with PUN's lag simulation overlay (debug key BackQuote+N), hidden like the cursor until then
			systems.Add(Util.Add<SystemNet>(Util.Add<PhotonLagSimulationGui>(Park("SystemNet"), "Visible", false).gameObject));
			systems.Add(Util.Add<SystemInput>(Park("SystemInput")));
			systems.Add(Util.Add<SystemPlayers>(Park("SystemPlayers")));
			// Must come before any later Cue calls (CreateConstants, the ball and mech prefabs)
			// for their cues to be parented under SystemAudio.
			systems.Add(CreateAudio());
			systems.Add(CreateAchievements());
			// Replay speed by time from the goal: full speed until a second before it, slow motion through it; angle keys every 10 degrees
			systems.Add(Util.Add<SystemReplay>(Park("SystemReplay"), "m_playbackSpeedCurve",
				new AnimationCurve(new Keyframe(-1f, 1f), new Keyframe(0f, 0.4f), new Keyframe(1.5f, 0.4f), new Keyframe(3f, 1f)),
				"m_timingData", new SystemReplay.TimingData { m_angleDelta = 10f }));
			systems.Add(Util.Add<SystemMatch>(Park("SystemMatch")));
			systems.Add(CreateGuiManager());
			return systems;
		}

		static Component CreateAudio()
		{
			var go = Park("SystemAudio");
			// Set before the Cue calls below so the cues they create become children of
			// SystemAudio.
			s_cueParent = go.transform;
			foreach (string name in new[] { "SoundMusicScratch", "SoundMenuMainStart", "SoundPause", "SoundEndMatch", "SoundEndMatchHideGui",
				"SoundWipeIn", "SoundWipeOut", "SoundSpawn", "SoundEject", "SoundLobbySpawn", "SoundLobbyTeamSelect", "SoundLobbyCrusher",
				"SoundBasketballLobbyThrow", "SoundIntro", "SoundIntroCrash", "SoundGoal", "SoundGameStart", "SoundMatchOver",
				"SoundBuzzerShort", "SoundBuzzerLong", "SoundControlOn", "SoundControlOff", "SoundAmbient",
				"MusicTitle", "MusicGame1Full", "MusicGame1Quiet", "MusicGame2Full" })
				Cue(name);
			// The list copies whatever s_cues holds now: the 27 names above plus any cue requested
			// earlier. A cue created later, such as the ball's bounce sound, is not in m_cues.
			return Util.Add<SystemAudio>(go, "m_cues", new List<AudioCue>(s_cues.Values));
		}

		// One data component per achievement (AchievementProfile makes Achievement<X> from AchievementData<X>); Wins first, so its popup leads
		static Component CreateAchievements()
		{
			var go = Park("SystemAchievements");
			Transform t = go.transform;
			// m_name is the identifier; the goal, eject, squish and switch entries pair a required
			// count with an equal m_displayProgressMax, so 5 of 5 shows as complete. Only the
			// eject and upside-down-distance entries name a Steam stat.
			var data = new List<AchievementData>
			{
				Util.Child<AchievementDataWins>("Wins", t, "m_name", "WINS_1", "m_displayName", "Winner", "m_description", "Win a match", "m_winsRequired", 1),
				Util.Child<AchievementDataGoals>("Goals", t, "m_name", "GOALS_5", "m_displayName", "Scorer", "m_description", "Score 5 goals", "m_goalsRequired", 5, "m_displayProgress", true, "m_displayProgressMax", 5),
				Util.Child<AchievementDataGoalsMatch>("GoalsMatch", t, "m_name", "GOALS_MATCH", "m_displayName", "Goal Rush", "m_description", "Score 5 goals in one match", "m_goalsRequired", 5),
				Util.Child<AchievementDataOwnGoal>("OwnGoal", t, "m_name", "OWN_GOAL", "m_displayName", "Oops", "m_description", "Score an own goal"),
				Util.Child<AchievementDataAutopilot>("Autopilot", t, "m_name", "AUTOPILOT", "m_displayName", "Autopilot", "m_description", "Score with a mech nobody has been in for 4 seconds"),
				Util.Child<AchievementDataBuzzerBeater>("BuzzerBeater", t, "m_name", "BUZZER_BEATER", "m_displayName", "Buzzer Beater", "m_description", "Score as the clock runs out"),
				Util.Child<AchievementDataScoreNoMagnet>("ScoreNoMagnet", t, "m_name", "SCORE_NO_MAGNET", "m_displayName", "Hands Free", "m_description", "Score without the magnet"),
				Util.Child<AchievementDataWinNoMagnet>("WinNoMagnet", t, "m_name", "WIN_NO_MAGNET", "m_displayName", "No Strings", "m_description", "Win a match without the magnet"),
				Util.Child<AchievementDataWinNoWheels>("WinNoWheels", t, "m_name", "WIN_NO_WHEELS", "m_displayName", "Legless", "m_description", "Win a match without the wheels"),
				Util.Child<AchievementDataCapture>("Capture", t, "m_name", "CAPTURE", "m_displayName", "Hostile Takeover", "m_description", "Hold the enemy mech for 10 seconds"),
				Util.Child<AchievementDataInvade>("Invade", t, "m_name", "INVADE", "m_displayName", "Invader", "m_description", "Board the enemy mech while its crew is inside"),
				Util.Child<AchievementDataEjectEnemies>("EjectEnemies", t, "m_name", "EJECT_5", "m_displayName", "Bouncer", "m_description", "Eject 5 enemies", "m_requiredEnemies", 5, "m_displayProgress", true, "m_displayProgressMax", 5, "m_steamStatName", "ejects"),
				Util.Child<AchievementDataSquishes>("Squishes", t, "m_name", "SQUISH_5", "m_displayName", "Flattened", "m_description", "Get squished 5 times", "m_squishesRequired", 5, "m_displayProgress", true, "m_displayProgressMax", 5),
				Util.Child<AchievementDataSwitches>("Switches", t, "m_name", "SWITCHES_5", "m_displayName", "Flipper", "m_description", "Flip 5 switches", "m_switchesRequired", 5, "m_displayProgress", true, "m_displayProgressMax", 5),
				Util.Child<AchievementDataUpsideDownDist>("UpsideDownDist", t, "m_name", "UPSIDE_DOWN_MILE", "m_displayName", "Topsy Turvy", "m_description", "Thrust a mile upside down", "m_displayProgress", true, "m_steamStatName", "upside_down_miles"),
				Util.Child<AchievementDataUpsideDownTime>("UpsideDownTime", t, "m_name", "SIDE_TIME", "m_displayName", "Side Show", "m_description", "Spend 5 seconds on your side", "m_displayProgress", true),
			};
			return Util.Add<SystemAchievements>(go, "m_achievements", data);
		}

		// The commentator lives in the game scenes (callers null-check Systems.Commentator; its Update needs Systems.Game):
		// arena builders instantiate this prefab.
		public static GameObject Commentator { get { return Get("SystemCommentator", () => CreateCommentator().gameObject); } }

		// m_commentData: one entry per Comment.eCommentType, in enum order (the code indexes it by type).
		// m_audioCues: "Comment<Type>_<pbp|col><focus>" per type that is called; a clip's last digit (1-7) picks the reply to it.
		static readonly Comment.eCommentPriority[] COMMENT_PRIORITIES =
		{
			Comment.eCommentPriority.Dismiss,      // Null
			Comment.eCommentPriority.Dismiss,      // General
			Comment.eCommentPriority.GivePriority, // GameIntro
			Comment.eCommentPriority.GivePriority, // GameStart
			Comment.eCommentPriority.GivePriority, // GameEnd
			Comment.eCommentPriority.Wait,         // ReplyAgree
			Comment.eCommentPriority.Wait,         // ReplyDisagree
			Comment.eCommentPriority.Wait,         // ReplyMisc
			Comment.eCommentPriority.InstantOnly,  // Shooting
			Comment.eCommentPriority.Interrupt,    // Score
			Comment.eCommentPriority.Dismiss,      // GainPossession
			Comment.eCommentPriority.Dismiss,      // LosePossession
			Comment.eCommentPriority.Wait,         // Replay
			Comment.eCommentPriority.Wait,         // ShotMissed
			Comment.eCommentPriority.Interrupt,    // Dunk
			Comment.eCommentPriority.Interrupt,    // OwnGoal
			Comment.eCommentPriority.GivePriority, // DrawGame
			Comment.eCommentPriority.Wait,         // Invade
			Comment.eCommentPriority.Wait,         // Squish
		};

		static Component CreateCommentator()
		{
			var go = Park("SystemCommentator");
			go.AddComponent<PhotonView>();
			var data = new List<CommentData>();
			// One CommentData per enum value below Count, and COMMENT_PRIORITIES is read with the
			// same index. The array therefore needs an entry for every value, in enum order, or
			// the lookup throws IndexOutOfRangeException.
			for (int i = 0; i < (int)Comment.eCommentType.Count; ++i)
			{
				var type = (Comment.eCommentType)i;
				bool reply = type == Comment.eCommentType.ReplyAgree || type == Comment.eCommentType.ReplyDisagree || type == Comment.eCommentType.ReplyMisc;
				// Reply types get no chance of drawing a reply themselves; every other type has a
				// 0.5 chance. Every type has m_chanceToPlay 1.
				data.Add(new CommentData { m_name = type.ToString(), m_type = type, m_priority = COMMENT_PRIORITIES[i],
					m_chanceToPlay = 1f, m_chanceOfReply = reply ? 0f : 0.5f });
			}
			var cues = new List<GameObject>();
			for (int i = 0; i < (int)Comment.eCommentType.Count; ++i)
			{
				var type = (Comment.eCommentType)i;
				if (type == Comment.eCommentType.Null || type == Comment.eCommentType.Dunk)
					continue; // nothing calls these
				bool reply = type == Comment.eCommentType.ReplyAgree || type == Comment.eCommentType.ReplyDisagree || type == Comment.eCommentType.ReplyMisc;
				// Builds a cue per commentator name and focus 0 to 2. For N names that is three
				// times N cues for each type except the two skipped above, each with two 2-second
				// clips.
				foreach (string who in Comment.CommentatorNames)
					for (int focus = 0; focus < 3; ++focus)
					{
						// For example, type Score, a name "pbp" and focus 1 give
						// "CommentScore_pbp1", with clips "CommentScore_pbp1_a4" and
						// "CommentScore_pbp1_b7".
						string name = "Comment" + type + "_" + who + focus;
						var cue = Util.Make(name, go.transform).AddComponent<AudioCue>();
						var sounds = new List<AudioCue.ClipData>();
						// Reply clips end in "_a" and "_b" with no digit; the other types' clips
						// end in 4 and 7, which pick their replies.
						foreach (string clip in reply ? new[] { "_a", "_b" } : new[] { "_a4", "_b7" })
							sounds.Add(new AudioCue.ClipData { m_sound = Util.Clip(name + clip, 2f) });
						Util.Fill(cue, "m_type", AudioCue.eAudioType.Dialog, "m_sounds", sounds);
						cues.Add(cue.gameObject);
					}
			}
			// The comment data goes in as an array and the cues as a list of their GameObjects,
			// not of AudioCue components.
			return Util.Add<SystemCommentator>(go, "m_commentData", data.ToArray(), "m_audioCues", cues);
		}

		// ---- GUI ---------------------------------------------------------------------------------------
		static Component CreateGuiManager()
		{
			var go = Park("GuiManager");
			var camGo = Util.Make("GuiCamera", go.transform);
			// The camera sits at z = -10, in front of the z = 0 plane.
			camGo.transform.position = new Vector3(0, 0, -10);
			var cam = camGo.AddComponent<Camera>();
			cam.orthographic = true;
			// orthographicSize is half the view height, so the GUI camera covers 1080 world units
			// from bottom to top, the scale of the positions the Lerp calls below use.
			cam.orthographicSize = 540;
			var canvasGo = Util.MakeUI("Canvas", go.transform);
			canvasGo.AddComponent<Canvas>().worldCamera = cam;

			// GuiManager receives the shared items first, then the game's own from GamePrefabs.
			var prefabs = new List<GuiStackItem>
			{
				GuiPrompt(), Wipe(), GuiAchievement(), GuiGifStatus(), MenuPause(), MenuPauseOptions(), MenuPartyItem(),
			};
			prefabs.AddRange(GamePrefabs.CreateGuiPrefabs());
			return Util.Add<GuiManager>(go, "m_guiPrefabs", prefabs);
		}

		/// <summary>
		/// Sort orders in use: Wipe 100, GuiPrompt 50, GuiAchievement and GuiGifStatus 40,
		/// MenuPauseOptions 35, MenuPause 30, MenuParty 20. actionOnDefocus stays 0 except for the
		/// two pause menus.
		/// </summary>
		static T StackItem<T>(string name, int sortOrder, bool takesFocus, bool dontDestroyOnLoad, int actionOnDefocus = 0) where T : GuiStackItem
		{
			// Parked under Root, not under GuiManager, so each item is its own prefab.
			var go = Util.MakeUI(name, Root);
			return Util.Add<T>(go, "m_sortOrder", sortOrder, "m_takesFocus", takesFocus, "m_dontDestroyOnLoad", dontDestroyOnLoad,
				"m_actionOnDefocus", actionOnDefocus);
		}

		static GuiStackItem GuiPrompt()
		{
			var item = StackItem<GuiPrompt>("GuiPrompt", 50, true, false);
			Transform t = item.transform;
			var ok = Util.MakeUI("GroupOk", t);
			var back = Util.MakeUI("GroupBack", t);
			// The OK and Back labels sit inside their groups, so switching a group off also hides
			// its label; title and description hang directly off the item.
			return Util.Fill(item, "m_textTitle", Util.Text("Title", t, ""), "m_textDescription", Util.Text("Description", t, ""),
				"m_textOk", Util.Text("Ok", ok.transform, ""), "m_textBack", Util.Text("Back", back.transform, ""),
				"m_groupOk", ok, "m_groupBack", back);
		}

		static GuiStackItem Wipe()
		{
			var item = StackItem<GuiWipe>("Wipe", 100, true, false); // a wipe-in stays until the scene it covers unloads
			Ui.States(item.gameObject, ("Out", null), ("In", null));
			Ui.Lerp(item.gameObject, new Vector2(0, 0), new Vector2(2000, 0), 0.5f, new Vector2(-2000, 0), new Vector2(0, 0), 0.5f);
			return item;
		}

		static GuiStackItem GuiAchievement()
		{
			// This item and GuiGifStatus take no focus and set m_dontDestroyOnLoad, unlike the
			// menus and prompt.
			var item = StackItem<GuiAchievement>("GuiAchievement", 40, false, true);
			Util.Set(item, "m_itemText", Util.Text("Text", item.transform, ""));
			Ui.Lerp(item.gameObject, new Vector2(0, -700), new Vector2(0, -480), 0.5f, new Vector2(0, -480), new Vector2(0, -700), 0.5f);
			return item;
		}

		static GuiStackItem GuiGifStatus()
		{
			var item = StackItem<GuiGifStatus>("GuiGifStatus", 40, false, true);
			Util.Set(item, "m_itemText", Util.Text("Text", item.transform, ""));
			Ui.Lerp(item.gameObject, new Vector2(0, -700), new Vector2(0, -480), 0.5f, new Vector2(0, -480), new Vector2(0, -700), 0.5f);
			return item;
		}

		static GuiStackItem MenuPause()
		{
			var item = StackItem<MenuPause>("MenuPause", 30, true, false, 2);
			var menu = Ui.Menu("List", item.transform, item.gameObject,
				Ui.Item("Resume", "Resume", "Back to the game", "MsgResume"),
				Ui.Item("Options", "Options", "Change settings", "MsgOptions"),
				Ui.Item("Quit", "Quit", "Leave the match", "MsgQuit"));
			// Activated here so the list is on when the pause item is instantiated; while parked
			// it still does not run.
			menu.Go.SetActive(true);
			Ui.States(item.gameObject, ("In", null), ("Exit", null));
			return item;
		}

		static GuiStackItem MenuPauseOptions()
		{
			var item = StackItem<GuiStackItem>("MenuPauseOptions", 35, true, false, 2);
			// Reuses the main menu's option items, so both option screens list the same entries;
			// unlike MenuPause's list, it gets no receiver object.
			var options = Ui.Menu("MenuOptions", item.transform, null, MenuScene.OptionItems());
			options.Go.AddComponent<MenuOptions>();
			options.Go.SetActive(true);
			return item;
		}

		static GuiStackItem MenuPartyItem()
		{
			var item = StackItem<GuiStackItem>("MenuParty", 20, false, false);
			Transform t = item.transform;
			var container = Util.MakeUI("Container", t);
			var invite = Util.MakeUI("Invite", container.transform);
			var cancel = Util.MakeUI("Cancel", t);
			Util.Add<MenuParty>(item.gameObject,
				"m_container", container.transform,
				"m_txtHost", Util.Text("Host", t, ""),
				"m_txtPing", Util.Text("Ping", t, ""),
				"m_containerInvite", invite.transform,
				"m_containerCancel", cancel.transform,
				"m_txtCancel", Util.Text("Text", cancel.transform, "Leave Party"),
				"m_prefabFriend", Util.Text("Friend", Root, "").gameObject,
				"m_allowCancel", false);
			Ui.States(item.gameObject, ("In", null), ("Exit", null));
			return item;
		}

		// ---- Constants -----------------------------------------------------------------------------------
		public static Constants CreateConstants()
		{
			var go = new GameObject("Constants");
			// Built inactive, like the boot object in Boot, so every field is set before Awake
			// runs when the object is activated at the end.
			go.SetActive(false);
			var c = go.AddComponent<Constants>();
			c.m_teamData = new[]
			{
				new TeamData { m_name = "Red", m_playerColorDark = new Color(0.6f, 0.1f, 0.1f), m_playerColorLight = new Color(1f, 0.4f, 0.4f), m_gifWatermark = new Texture2D(8, 8) },
				new TeamData { m_name = "Blue", m_playerColorDark = new Color(0.1f, 0.2f, 0.6f), m_playerColorLight = new Color(0.4f, 0.6f, 1f), m_gifWatermark = new Texture2D(8, 8) },
			};
			c.m_skinColors = new[] { new Color(1f, 0.85f, 0.7f), new Color(0.8f, 0.6f, 0.45f), new Color(0.45f, 0.3f, 0.2f) };
			// Parts("Body", 2, ...) gives Body1 and Body2; every part of one kind shares its
			// colour source and m_node value.
			c.m_playerBodies = Parts("Body", 2, PlayerPartData.eColor.TeamDark, 0);
			c.m_playerHeads = Parts("Head", 2, PlayerPartData.eColor.Skin, 1);
			c.m_playerArms = Parts("Arm", 2, PlayerPartData.eColor.TeamLight, 2);
			c.m_playerLegs = Parts("Leg", 2, PlayerPartData.eColor.TeamDark, -1);
			c.m_playerHats = Parts("Hat", 3, PlayerPartData.eColor.None, 3);
			c.m_playerBelts = Parts("Belt", 2, PlayerPartData.eColor.TeamLight, 1);
			var spriteNames = new List<string>();
			foreach (var list in new[] { c.m_playerBodies, c.m_playerHeads, c.m_playerArms, c.m_playerLegs, c.m_playerHats, c.m_playerBelts })
				foreach (var part in list)
					spriteNames.Add(part.m_name + "/Default");
			// Names run bodies, heads, arms, legs, hats, belts: 2+2+2+2+3+2 = 13 entries such as
			// "Hat3/Default". m_playerSpriteSprites below holds the sprite for each name at the
			// same index.
			c.m_playerSpriteNames = spriteNames.ToArray();
			c.m_playerSpriteSprites = spriteNames.ConvertAll(n => Util.Sprite(n)).ToArray();

			c.m_arenas = new List<ArenaData>
			{
				new ArenaData { m_name = "Docks", m_sceneName = ARENA_SCENES[0], m_description = "A flat arena by the sea", m_goalSpeedLinesAnim = Util.Anim("SpeedLinesDocks", 0.5f) },
				new ArenaData { m_name = "Factory", m_sceneName = ARENA_SCENES[1], m_description = "An arena with a raised middle", m_goalSpeedLinesAnim = Util.Anim("SpeedLinesFactory", 0.5f),
					m_groundColor = new Color(0.7f, 0.7f, 0.6f), m_goalQuadColor = new Color(1f, 0.9f, 0.5f) },
			};
			c.m_goalSpeedLinesOwnGoal = Util.Anim("SpeedLinesOwnGoal", 0.5f);
			c.m_publicMatchTimeLimit = 240;
			c.m_matchBonusTime = 60;
			// Cue returns the cached objects made in CreateAudio, so Constants and SystemAudio
			// hold the same cues.
			c.m_musicTitle = Cue("MusicTitle");
			c.m_musicGame = new List<GameMusic>
			{
				new GameMusic { m_name = "Gargantuan", m_artist = "The band", m_fullMix = Cue("MusicGame1Full"), m_quietMix = Cue("MusicGame1Quiet") },
				new GameMusic { m_name = "Stomp", m_artist = "The band", m_fullMix = Cue("MusicGame2Full"), m_quietMix = null },
			};
			c.m_soundControlOn = Cue("SoundControlOn");
			c.m_soundControlOff = Cue("SoundControlOff");
			c.m_soundAmbient = Cue("SoundAmbient");
			c.m_soundGameStart = Cue("SoundGameStart");
			c.m_soundGoal = Cue("SoundGoal");
			c.m_soundMatchOver = Cue("SoundMatchOver");
			c.m_soundBuzzerShort = Cue("SoundBuzzerShort");
			c.m_soundBuzzerLong = Cue("SoundBuzzerLong");
			c.m_soundMusicScratch = Cue("SoundMusicScratch");
			c.m_materialSpriteTint = new Material(Shader.Find("Sprites/Default"));
			// Activating now runs Constants' Awake with all fields above already filled.
			go.SetActive(true);
			return c;
		}

		static List<PlayerPartData> Parts(string kind, int count, PlayerPartData.eColor color, int node)
		{
			var list = new List<PlayerPartData>();
			for (int i = 0; i < count; ++i)
				list.Add(new PlayerPartData { m_name = kind + (i + 1), m_color = color, m_depth = i, m_weight = 100f / (i + 1), m_node = node, m_linkedParts = new PlayerPartDataBase[0] });
			return list;
		}
	}
}
