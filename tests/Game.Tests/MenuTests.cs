// The menu jobs from the start (issue 6), through the example's boot and keys: intro, main menu, options, credits, saving.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests
{
	public class MenuTests
	{
		const KeyCode OK = KeyCode.Return, BACK = KeyCode.Escape, UP = KeyCode.UpArrow, DOWN = KeyCode.DownArrow, RIGHT = KeyCode.RightArrow;

		/// <summary>
		/// FindObjectOfType gives null when the scene has no MenuMain, and this then throws.
		/// </summary>
		static string State => Object.FindObjectOfType<MenuMain>().GetComponent<StateMachine>().GetStateName();

		// The active texts, one a line
		static string Texts => string.Join("\n", Object.FindObjectsOfType<Text>().Select(text => text.text));

		// Boots and skips the intro with Back
		static void BootToMenu()
		{
			Game.Boot();
			Game.Frames(20);
			// Back, 20 frames in, skips the rest of the intro.
			Game.Press(BACK);
			Assert.Equal("Main", State);
		}

		[Fact]
		public void Intro_CyleriaAndTitleRunOnTheirOwnWithTitleMusic_OkEndsTheTitle()
		{
			Game.Boot();
			Assert.Equal("Cyleria", State);
			Game.Frames(420);
			Assert.Equal("Title", State);
			Assert.True(Systems.Audio.GetIsActiveMusic(Constants.Get.m_musicTitle));
			Game.Press(OK);
			Game.Frames(360);
			Assert.Equal("Main", State);
		}

		// Back at once, on the CYLERIA logo, and in the title as the ball drops in: the main menu with its mech and title music, no intro ball
		[Fact]
		public void Intro_BackAnywhereEndsInTheMainMenuWithTheMechAndTheTitleMusic()
		{
			foreach (int frames in new[] { 1, 200, 470 })
			{
				Game.Boot();
				Game.Frames(frames);
				Game.Press(BACK);
				Game.Frames(30);
				Assert.Equal("Main", State);
				Assert.NotNull(Object.FindObjectOfType<MenuMech>());
				Assert.Null(GameObject.Find("IntroBall"));
				Assert.True(Systems.Audio.GetIsActiveMusic(Constants.Get.m_musicTitle));
			}
		}

		[Fact]
		public void MainMenu_VShowsTheVersion_TheTypeItemCyclesTheGameType_PlayGoesThroughTheWipeToTheLobby()
		{
			BootToMenu();
			// The version text stays hidden until V is pressed.
			Assert.DoesNotContain("CYLERIA", Texts);
			Game.Press(KeyCode.V);
			Assert.Contains(Example.MenuScene.VERSION_TEXT, Texts);
			Game.Press(DOWN, RIGHT);
			Assert.Contains("Type: Private", Texts);
			Game.Press(KeyCode.LeftArrow);
			Assert.Contains("Type: Offline", Texts);
			Game.Press(UP, OK);
			// Play shows the wipe first; the lobby scene has loaded within 60 frames.
			Assert.True(Systems.Gui.HasItem("Wipe"));
			Game.Frames(60);
			Assert.Equal("SceneLobby", SceneManager.GetActiveScene().name);
		}

		// Done when: through Options, change the match type and the time limit, back out and apply, quit: a Save.sav;
		// the next start shows the changed values
		[Fact]
		public void Options_BackAsksToApply_ApplyingSaves_TheNextStartReadsThemBack()
		{
			BootToMenu();
			Game.Press(DOWN, DOWN, OK);   // Play, Type, Options, Credits, Quit
			Assert.Equal("Options", State);
			Game.Press(DOWN, DOWN, DOWN, DOWN, DOWN, RIGHT, RIGHT, UP, RIGHT);   // time limit 5 -> 7, match type Timed -> Goals
			Game.Press(DOWN, DOWN, DOWN, DOWN, DOWN, DOWN, DOWN, RIGHT);   // fullscreen: a screen change to apply
			Assert.Contains("Fullscreen: Off", Texts);
			Game.Press(BACK);
			Game.Frames(30);
			Assert.Contains("Apply screen resolution changes?", Texts);
			Game.Press(OK);
			// OK on the prompt applies at once.
			Assert.False(Screen.fullScreen);
			Game.Press(BACK);   // applied: Back now saves without asking
			Assert.Equal("Main", State);
			Game.Press(OK, UP, UP, UP, UP, OK, BACK);   // Options again (on Display): Party Join, the only change
			Game.Press(DOWN, DOWN);   // Quit, the 5th item: the menu mech's tables have 5 entries
			Game.Frames(5);
			// Nothing may be thrown while Quit is the selected item.
			Assert.DoesNotContain("Exception", Game.Log);
			Game.Press(OK);
			Assert.True(Engine.QuitRequested);
			// The save is written twice, once beside the game and once under Cloud.
			Assert.True(File.Exists(Path.Combine(Game.Dir, "Save.sav")) && File.Exists(Path.Combine(Game.Dir, "Cloud", "Save.sav")));

			Game.Boot(again: true);
			// Back skips the intro, then Down, Down, OK opens Options.
			Game.Press(BACK, DOWN, DOWN, OK);
			Assert.Contains("Match Type: Goals", Texts);
			Assert.Contains("Invite Only", Texts);
			Assert.Equal(7, Systems.OptionsData.MatchModeTimeLimit);
		}

		// With a second display attached and no display chosen before: choosing it and applying saves it
		[Fact]
		public void Options_ChoosingTheSecondDisplayAndApplyingSavesIt()
		{
			Display[] displays = Display.displays;
			// Two displays for this test only; the finally block puts the real list back for later
			// tests.
			Display.displays = new[] { new Display(), new Display() };
			try
			{
				BootToMenu();
				Game.Press(DOWN, DOWN, OK, UP, UP, RIGHT);   // Options, then Display (above VSync and the Apply that is off)
				Assert.Contains("Display: Secondary 1", Texts);
				Game.Press(DOWN, DOWN, OK);   // Apply
				// The choice is saved under UnitySelectMonitor as index 1, the second display.
				Assert.Equal(1, PlayerPrefs.GetInt("UnitySelectMonitor", 0));
			}
			finally
			{
				Display.displays = displays;
			}
		}

		[Fact]
		public void Credits_PagesPlayWithTheirCameraMoves_ThenTheMainMenu()
		{
			BootToMenu();
			Game.Press(DOWN, DOWN, DOWN, OK);
			Assert.Equal("Credits", State);
			// Each page gets 120 frames to show its title and camera size and 60 more before the
			// next; 240 frames follow the last page.
			foreach (var (title, size) in new[] { ("DESIGN & CODE", 8f), ("ART", 12f), ("MUSIC & SOUND", 10f) })
			{
				Game.Frames(120);
				Assert.Contains(title, Texts);
				Assert.Equal(size, CameraGameMenu.Get.GetCamera().orthographicSize, 1);
				Game.Frames(60);
			}
			Game.Frames(240);
			Assert.Equal("Main", State);
		}

		// A save edited to hold a type that saves don't (they hold int, float and string values)
		class EditedSave : SaveStrategySteam
		{
			/// <summary>
			/// System.Version is none of int, float or string, so loading this save fails.
			/// </summary>
			public EditedSave() { m_data["ver"] = new System.Version(1, 0); }
		}

		[Fact]
		public void Save_MissingUnreadableOrEditedStartsWithDefaultsAndALogLine()
		{
			Game.Boot();
			// On the first boot there is no save yet.
			Assert.Contains("Failed to Load Savegame", Game.Log);
			// Both copies are broken, so neither one can stand in for the other.
			File.WriteAllText(Path.Combine(Game.Dir, "Save.sav"), "not a save");
			File.WriteAllText(Path.Combine(Game.Dir, "Cloud", "Save.sav"), "not a save");

			Game.Boot(again: true);
			Game.Frames(30);
			Assert.Contains("Failed to load save file", Game.Log);
			Assert.Equal(eMatchMode.Timed, Systems.OptionsData.MatchMode);
			Assert.Equal("Cyleria", State);

			new EditedSave().Save();                                         // in the cloud and beside the game
			Game.Boot(again: true);
			Game.Frames(30);
			Assert.Contains("Failed to load save file: System.Runtime.Serialization.SerializationException: Not a type that a save holds: System.Version", Game.Log);
			Assert.Equal("Cyleria", State);
		}
	}
}
