// Builder of SceneMenuMain: what MenuMain, MenuOptions, MenuCredits, MenuParty, MenuMech, CameraGameMenu and the menu decor look up.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	public static class MenuScene
	{
		/// <summary>
		/// This text is handed to MenuMain as the m_versionFile TextAsset.
		/// </summary>
		public const string VERSION_TEXT = "Version 1.0.0 (example build)";

		public static void Build()
		{
			// Environment: ground on the Environment layer, under the mech, for the menu camera's raycast
			var ground = Util.Make("Ground", null);
			ground.layer = (int)eLayers.Environment;
			ground.transform.position = new Vector3(0, -1, 0);
			// Box centred at y -1 and 2 high, so the ground top is y 0; 2000 wide spans x
			// -1000..1000.
			Util.Add<BoxCollider2D>(ground).size = new Vector2(2000, 2);

			var background = Util.Make("Background", null);
			Util.Add<SpriteRenderer>(background).sprite = Util.Sprite("MenuBackground");
			Util.Add<MenuRepeatingBackground>(background, "m_width", 100f);
			var clouds = Util.Make("Clouds", null);
			clouds.transform.position = new Vector3(0, 12, 0);
			Util.Add<MenuClouds>(clouds);

			// The menu mech: the mech prefab driven by a MenuMech; inactive until the intro drops it
			MenuMech mech = CreateMenuMech();

			// Camera
			var camGo = Util.Make("CameraMenu", null);
			camGo.transform.position = new Vector3(0, 5, -10);
			var cam = camGo.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 10;
			camGo.AddComponent<ScreenShake2D>();
			// The camera object is inactive while CameraGameMenu is added, so its Awake waits
			// until m_mech is filled and runs at SetActive(true).
			camGo.SetActive(false);
			Util.Add<CameraGameMenu>(camGo, "m_mech", mech);
			camGo.SetActive(true);

			// Canvas with the menu GUI
			var canvasGo = Util.MakeUI("CanvasMenu", null);
			// The GUI system's canvas camera is used when it exists; otherwise the menu camera is.
			Util.Add<Canvas>(canvasGo).worldCamera = Systems.Gui != null && Systems.Gui.GetCanvas() != null ? Systems.Gui.GetCanvas().worldCamera : cam;
			Transform canvas = canvasGo.transform;
			// A scene menu on the GUI stack: its menus take no input while a prompt or the wipe is on top
			Util.Add<GuiStackItem>(canvasGo, "m_autoAddToManager", true, "m_actionOnDefocus", GuiStackItem.eActionOnDefocus.DisableInput);

			var menuMainGo = Util.MakeUI("MenuMain", canvas);
			// Kept inactive while the scene is built. It is activated last, after MenuMain's
			// fields are set, so MenuMain's Awake sees them all.
			menuMainGo.SetActive(false);
			menuMainGo.AddComponent<ScreenShake2D>();

			// The Main state's panel: the main menu list and the party panel (the Type item hosts the party; no Party state)
			var mainPanel = Util.MakeUI("MainPanel", canvas);
			mainPanel.SetActive(false);

			// Main menu list, the m_useMatchTypeOption layout: 5 items (Play, Type, Options, Credits, Quit), as MenuMain's
			// MECH_HEIGHTS/MECH_MAGNET_LOOKAT; the Type item (Offline / Private / Public) doubles as the party button
			var listMain = Ui.Menu("MenuList", mainPanel.transform, menuMainGo,
				Ui.Item("Play", "Play", "Start a local match", "MsgPlay"),
				Ui.Item("Type", "Type: Offline", "Play with: Local players only", "MsgToggleGameType"),
				Ui.Item("Options", "Options", "Change sound, match and screen settings", "MsgOptions"),
				Ui.Item("Credits", "Credits", "See who made the game", "MsgCredits"),
				Ui.Item("Quit", "Quit", "Leave the game", "MsgQuit"));
			listMain.Go.SetActive(true);   // shown with mainPanel

			var listPlay = Ui.Menu("MenuPlay", canvas, menuMainGo,
				Ui.Item("Local", "Local", "Play a local match", "MsgPrivate"),
				Ui.Item("Friends", "Friends", "Play with your party", "MsgPrivate"),
				Ui.Item("Online", "Online", "Find a public match online", "MsgPublic"),
				Ui.Item("Back", "Back", "Back to the main menu", "MsgPlayBack"));

			// Options (a ListMenu whose messages go to MenuOptions on the same object)
			var options = Ui.Menu("MenuOptions", canvas, null, OptionItems());
			options.Go.AddComponent<MenuOptions>();

			// Party panel (shown with mainPanel: the party's host and members, Invite/Leave keys)
			var party = Util.MakeUI("MenuParty", mainPanel.transform);
			var partyList = Util.MakeUI("Container", party.transform);
			var friendPrefab = Util.Text("Friend", Prefabs.Park("MenuFriend").transform, "");
			var invite = Util.MakeUI("Invite", partyList.transform);
			Util.Text("Text", invite.transform, "Invite Friends");
			var cancel = Util.MakeUI("Cancel", party.transform);
			Util.Add<MenuParty>(party,
				"m_container", partyList.transform,
				"m_txtHost", Util.Text("Host", party.transform, ""),
				"m_txtPing", Util.Text("Ping", party.transform, ""),
				"m_containerInvite", invite.transform,
				"m_containerCancel", cancel.transform,
				"m_txtCancel", Util.Text("Text", cancel.transform, "Leave Party"),
				"m_prefabFriend", friendPrefab.gameObject);

			var description = Util.Text("Description", canvas, "");

			// Intro art, shown in the intro states only
			var intro = Util.MakeUI("Intro", canvas).transform;
			var cyleria = Util.MakeUI("ImgCyleria", intro);
			Util.Text("Text", cyleria.transform, "CYLERIA");
			cyleria.SetActive(false);
			var title = Util.MakeUI("ImgTitle", intro);
			Util.Text("Text", title.transform, "GARGANTUAR");
			// Transitions as (start, end, seconds): in from (0, 600) to (0, 0) over 1 s, then out
			// back to (0, 600) over 0.5 s.
			Ui.Lerp(title, new Vector2(0, 600), new Vector2(0, 0), 1f, new Vector2(0, 0), new Vector2(0, 600), 0.5f);
			title.SetActive(false);
			var bars = new[]
			{
				Ui.Lerp(Util.MakeUI("BarTop", canvas), new Vector2(0, 700), new Vector2(0, 480), 0.5f, new Vector2(0, 480), new Vector2(0, 700), 0.5f, new Vector2(0, 480), new Vector2(0, 700), 0.1f),
				Ui.Lerp(Util.MakeUI("BarBottom", canvas), new Vector2(0, -700), new Vector2(0, -480), 0.5f, new Vector2(0, -480), new Vector2(0, -700), 0.5f, new Vector2(0, -480), new Vector2(0, -700), 0.1f),
			};
			// A world object with no parent, not a canvas child.
			var ballGo = Util.Make("IntroBall", null);
			Util.Add<SpriteRenderer>(ballGo).sprite = Util.Sprite("IntroBall");
			var introBall = ballGo.AddComponent<PowerTools.SpriteAnim>();

			var version = Util.Text("Version", canvas, "");
			version.gameObject.SetActive(false);

			// Credits: pages of texts with camera moves
			var creditsGo = Util.MakeUI("Credits", canvas);
			creditsGo.SetActive(false);
			var credits = Util.Add<MenuCredits>(creditsGo, "m_credits", new List<MenuCredits.CreditData>
			{
				Credit("Design", creditsGo.transform, new[] { "DESIGN & CODE", "The Gargantuar team" }, new Vector2(10, 4), 8, 3f, 45f, 0.5f, MenuCredits.eMechWheels.Right),
				Credit("Art", creditsGo.transform, new[] { "ART", "The art team" }, new Vector2(-10, 6), 12, 3f, 90f, 1f, MenuCredits.eMechWheels.Stop),
				Credit("Audio", creditsGo.transform, new[] { "MUSIC & SOUND", "The audio team" }, new Vector2(0, 8), 10, 3f, 135f, 0f, MenuCredits.eMechWheels.Left),
				Credit("Thanks", creditsGo.transform, new[] { "THANK YOU FOR PLAYING" }, new Vector2(0, 5), 10, 3f, 45f, 0f, MenuCredits.eMechWheels.None),
			});

			// States: each shows its panel and hides the others'
			Ui.States(menuMainGo,
				("Start", intro.gameObject),
				("Cyleria", intro.gameObject),
				("Title", intro.gameObject),
				("Main", mainPanel),
				("Party", mainPanel),   // MsgParty's state (the Party item's; not in this layout)
				("Options", options.Go),
				("Play", listPlay.Go),
				("Credits", creditsGo));

			Util.Add<MenuMain>(menuMainGo,
				"m_useMatchTypeOption", true,
				"m_menu", listMain.Menu,
				"m_menuParty", party,
				"m_txtDescription", description,
				"m_menuOptions", options.Go,
				"m_menuPlay", listPlay.Menu,
				"m_mech", mech,
				"m_bars", bars,
				"m_imgCyleria", cyleria,
				"m_imgTitle", title,
				"m_credits", credits,
				"m_introBall", introBall,
				"m_txtVersion", version,
				"m_versionFile", new TextAsset(VERSION_TEXT),
				"m_mechStartPos", new Vector2(-5, 40),
				"m_mechStartAngle", -25f,
				"m_mechStartVel", new Vector2(4, 0),
				"m_animIntroBallIn", Util.Anim("IntroBallIn", 1f),
				"m_animIntroBallOut", Util.Anim("IntroBallOut", 1f),
				"m_soundIntro", Prefabs.Cue("SoundIntro"),
				"m_soundIntroCrash", Prefabs.Cue("SoundIntroCrash"),
				"m_cameraTitle", CamPos(new Vector2(0, 30), 10, 0.5f),
				"m_cameraLogo", CamPos(new Vector2(0, 6), 12, 0.5f),
				"m_cameraMain", CamPos(new Vector2(4, 5), 9, 1f),
				"m_cameraOptions", CamPos(new Vector2(-4, 6), 8, 1f));
			// Activating here runs the Awake of every component added above in one go.
			menuMainGo.SetActive(true);
		}

		static MenuMech CreateMenuMech()
		{
			GameObject prefab = Prefabs.Get("MenuMech", () => MechPrefab.Create(0));
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			go.name = "MenuMech";
			// Same start point as MenuMain's m_mechStartPos.
			go.transform.position = new Vector3(-5, 40, 0);
			var mech = go.AddComponent<MenuMech>();
			// Hidden once awake (the intro activates it to drop it in; CameraGameMenu reads it from the start)
			Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> hide = null;
			hide = (scene, mode) =>
			{
				UnityEngine.SceneManagement.SceneManager.sceneLoaded -= hide;
				// The mech may already be destroyed by then; Unity's null check covers that.
				if (go != null)
					go.SetActive(false);
			};
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += hide;
			return mech;
		}

		static CameraGameMenu.CameraPos CamPos(Vector2 offset, float size, float time)
		{
			return new CameraGameMenu.CameraPos { m_offset = offset, m_size = size, m_lerpTime = time };
		}

		static MenuCredits.CreditData Credit(string name, Transform parent, string[] lines, Vector2 offset, float size, float wait,
			float magnetAngle, float bodyHeight, MenuCredits.eMechWheels wheels)
		{
			var page = Util.MakeUI(name, parent);
			var objects = new List<GameObject>();
			foreach (string line in lines)
				objects.Add(Util.Text(name + objects.Count, page.transform, line).gameObject);
			return new MenuCredits.CreditData
			{
				m_name = name, m_camera = CamPos(offset, size, 1f), m_waitTime = wait, m_objects = objects.ToArray(),
				m_mechMagnetAngle = magnetAngle, m_mechBodyHeight = bodyHeight, m_mechJetsOn = wheels == MenuCredits.eMechWheels.None, m_mechWheels = wheels,
			};
		}

		// Options items in the order of MenuOptions.eMenu
		internal static Ui.ItemDef[] OptionItems()
		{
			// 15 items, Back first; their positions must stay in step with MenuOptions.eMenu.
			return new[]
			{
				Ui.Item("Back", "Back", "Back to the previous menu", "MsgBack"),
				Ui.Item("Sound", "Sound", "Sound effects volume", "MsgSound"),
				Ui.Item("Music", "Music", "Music volume", "MsgMusic"),
				Ui.Item("Commentary", "Commentary", "Commentary volume", "MsgCommentary"),
				Ui.Item("MatchMode", "Match Type", "Play for time or to a goal limit", "MsgMatchMode"),
				Ui.Item("MatchModeValue", "Limit", "Match length", "MsgMatchModeValue"),
				Ui.Item("ExhibitionMode", "Showcase Mode", "Showcase mode for events", "MsgExhibitionMode"),
				Ui.Item("Region", "Region", "Preferred online region", "MsgRegion"),
				Ui.Item("PartyJoin", "Party Join", "Who can join your party", "MsgPartyJoin"),
				Ui.Item("Gif", "Gif Size", "Size of saved replay gifs", "MsgGif"),
				Ui.Item("Resolution", "Resolution", "Screen resolution", "MsgResolution"),
				Ui.Item("Fullscreen", "Fullscreen", "Fullscreen or windowed", "MsgFullscreen"),
				Ui.Item("Monitor", "Display", "Which display to use", "MsgMonitor"),
				Ui.Item("Vsync", "VSync", "Vertical sync", "MsgVSync"),
				Ui.Item("Apply", "Apply", "Apply the screen settings", "MsgApply"),
			};
		}
	}
}
