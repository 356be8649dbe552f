// Issue 13: the debug system (SystemDebug and the debug keys it gates) and the music (SystemMain over SystemAudio).
using System.IO;
using Example;
using UnityEngine;

namespace Tests
{
	public class DebugMusicTests
	{
		// Keys held together for a frame, as the host's `press BackQuote+D`
		static void Press(string keys) => Program.Run("press " + keys, TextWriter.Null);

		static bool LogShown() => GUI.Drawn.Contains("Log:");

		[Fact]
		public void DebugKeys_ToggleTheLogHudAndMechControls_OnceTheComboEnablesThem()
		{
			Arena.Start(1);
			Press("BackQuote+D");
			Assert.False(SystemDebug.GetEnabled() || LogShown());          // a release build: off
			// This is the combo that enables debug. All four keys are held in the same frame.
			Press("BackQuote+R+H+B");
			Assert.True(SystemDebug.GetEnabled());

			for (int i = 1; i <= 12; ++i)
				SystemDebug.Log("line " + i);
			// Slot 2 prints after the log lines as "Data: slot".
			SystemDebug.Log(2, "slot");
			Press("BackQuote+D");
			Assert.Equal(new[] { "Log:", "   line 3" }, GUI.Drawn.GetRange(0, 2)); // the last ten lines, then the slots
			Assert.Equal(new[] { "   line 12", "Data: slot" }, GUI.Drawn.GetRange(GUI.Drawn.Count - 2, 2));
			Press("BackQuote+D");
			Assert.False(LogShown());

			Press("BackQuote+H");                                          // HUD hidden, then shown
			Assert.Null(GameObject.Find("Score1"));
			Press("BackQuote+H");
			Assert.NotNull(GameObject.Find("Score1"));

			Press("BackQuote+M");                                          // mech 0 answers the debug keys
			Press("End");
			Assert.True(SystemGame.GetMech(0).GetControlVisuallyOn(eControl.MagnetOn));
			Assert.False(SystemGame.GetMech(1).GetControlVisuallyOn(eControl.MagnetOn));

			SystemDebug.ShowError("Lost the ball");
			Game.Frames(1);
			Assert.Contains("text Title: ERROR", Arena.Show());

			Systems.OptionsData.SetExhibitionModeFlag(true);               // showcase builds: F5 reloads, F10 rematches
			int loads = 0;
			// The handler is added after the earlier loads, so only the loads that F5 and F10
			// cause are counted.
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => ++loads;
			foreach (KeyCode key in new[] { KeyCode.F5, KeyCode.F10 })
			{
				SystemGame game = Systems.Game;
				Program.Run("hold " + key + " 10", TextWriter.Null);    // once per press, however long held
				// The test waits for a new SystemGame instance, because the scene name alone
				// cannot show that a reload of the same arena happened.
				Arena.RunUntil(() => Systems.Game != null && Systems.Game != game, 300);
				Assert.Equal(key == KeyCode.F5 ? "SceneArena2" : "SceneArena1", Arena.Scene);   // F5: the match's arena (LevelLoad); F10: the next
			}
			Assert.Equal(3, loads);                                        // SceneLoad and the arena, then the arena
			Assert.Equal(0f, Systems.Match.GetMatchTimer());
		}

		[Fact]
		public void DebugCombo_Online_TheNetsIndexedLineShows()
		{
			Game.Boot();
			Systems.Net.StartMatchmakingPublic();                          // online, SystemNet writes its ping to slot 0 each frame
			Game.Frames(5);
			Press("BackQuote+R+H+B");
			Press("BackQuote+D");
			Assert.DoesNotContain("Exception", Game.Log);
			Assert.Contains(GUI.Drawn, line => line.StartsWith("Data: Ping: "));
		}

		[Fact]
		public void Music_TitleInTheMenu_QuietMixInTheMatch_FullMixAfterAGoal()
		{
			Game.Boot();
			Game.Frames(30);

			Util.Set(Systems.Main, "m_gameMusicIndex", new ShuffledIndex(1)); // the shuffle lands on the track with a quiet mix
			GameMusic music = Constants.Get.m_musicGame[0];
			Arena.AddPlayer(0, 0);
			Arena.AddPlayer(1, 1);
			Systems.Match.StartMatch(0);
			Game.Frames(3);
			Assert.True(Systems.Audio.GetIsActiveMusic(music.m_quietMix));
			Assert.NotNull(GameObject.Find("SoundMusicScratch"));          // the scratch between tracks

			Arena.RunUntil(() => SystemGame.GetGameStarted(), 600);
			SystemAudio.SetVolume(AudioCue.eAudioType.Music, 0.5f);        // the options' music volume
			// The expected volume is the options' music volume times the quiet level: 0.5 ×
			// m_gameMusicVolQuiet.
			Assert.Equal(0.5f * Constants.Get.m_gameMusicVolQuiet, Systems.Audio.GetActiveMusicSource().volume, 3);

			Arena.Score(0);
			Arena.RunUntil(() => Systems.Audio.GetIsActiveMusic(music.m_fullMix), 300);
			Game.Frames(90);
			Assert.Equal(0.5f * Constants.Get.m_gameMusicVolLoud, Systems.Audio.GetActiveMusicSource().volume, 3);

			Arena.RunUntil(() => SystemGame.GetReplayActive(), 900);
			// The replay comes first and recording second, so the quiet mix is checked in the next
			// round, not before the goal's replay.
			Arena.RunUntil(() => SystemReplay.GetRecording(), 1800);       // the next round: quiet again
			Assert.True(Systems.Audio.GetIsActiveMusic(music.m_quietMix));
		}
	}
}
