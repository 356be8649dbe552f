// Achievements (issue 11): the job (a match won unlocks the wins achievement, its popup shows, a second start keeps it)
// and the unlock and progress rules, grouped.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
	public class AchievementTests
	{
		// Without Steam the game shows its own popups (with Steam on, Steam's overlay would)
		internal static void BootWithoutSteam(bool again = false)
		{
			// Boot reads this variable, so it is set before Boot and cleared after it. The finally
			// clears it even if Boot throws, so later tests boot with Steam on.
			Environment.SetEnvironmentVariable("GAME_USE_STEAM", "0");
			try { Game.Boot(again); }
			finally { Environment.SetEnvironmentVariable("GAME_USE_STEAM", null); }
			Game.Frames(2); // the save is loaded
		}

		// An arena's SystemGame with no mechs (match achievements are off without one); not running
		internal static void SceneGame()
		{
			var go = new GameObject("SystemGame");
			go.SetActive(false);
			// This writes the singleton's private static instance directly, so SystemGame is
			// reachable without loading an arena. The object is inactive, so Unity does not run
			// the component's Awake or Update.
			typeof(Singleton<SystemGame>).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, go.AddComponent<SystemGame>());
		}

		static AchievementProfile Profile { get { return (AchievementProfile)Example.Util.Get(Systems.Achievements, "m_profile"); } }
		/// <summary>
		/// Both the profile's flag and the achievement's own state must agree, so an unlock that
		/// reaches only one of them fails.
		/// </summary>
		static bool Unlocked(string name) { return Profile.GetAchievementUnlocked(name) && Profile.GetAchievement(name).GetUnlocked(); }
		static float Progress(string name) { return Profile.GetAchievementProgress(name); }

		static string Popup()
		{
			GuiStackItem item = Systems.Gui.GetGuiStackItem("GuiAchievement");
			return item == null ? null : item.GetComponentInChildren<Text>().text;
		}

		[Fact]
		public void Job_AMatchWonUnlocksWins_ItsPopupShows_AndTheNextStartStillHasIt()
		{
			Arena.Start();                                          // one keyboard player a team, kicked off; Steam on
			Systems.OptionsData.MatchMode = eMatchMode.Goals;
			Systems.OptionsData.MatchModeGoalLimit = 1;
			Arena.Score(0);
			Game.Frames(3);
			Assert.Contains("Steam overlay: achievement unlocked WINS_1", Game.Log);   // Steam's overlay, not the game, shows it
			Assert.Contains("Steam overlay: achievement progress GOALS_5 1/5", Game.Log);

			Game.Boot(again: true);
			Game.Frames(2);
			Assert.Contains("achievements: unlocked WINS_1", Arena.Show());
		}

		[Fact]
		public void Rules_LocalTeamsOnly_UnlockAtTheCount_ProgressAndUnlocksSurviveARestart()
		{
			BootWithoutSteam();
			PlayerData me = Arena.AddPlayer(0, 0);
			SceneGame();
			Systems.OptionsData.MatchMode = eMatchMode.Goals; // 5 goals win

			// The other team's goals and win count for nobody on this device
			for (int i = 0; i < 5; ++i)
				Systems.Match.OnGoal(1);
			Assert.Equal(SystemMatch.eResult.TeamB, Systems.Match.GetResult());
			Assert.Equal(0f, Progress("GOALS_5"));
			Assert.False(Unlocked("GOALS_MATCH") || Unlocked("WINS_1") || Unlocked("WIN_NO_MAGNET"));

			// Own team: counted, unlocked at exactly the count (5 goals, 5 in one match, 1 win)
			typeof(SystemMatch).GetMethod("Reset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Systems.Match, null);
			for (int i = 0; i < 4; ++i)
				Systems.Match.OnGoal(0);
			// 4 of 5 goals gives 0.8, compared to three decimals because progress is a float.
			Assert.Equal(0.8f, Progress("GOALS_5"), 3);
			Assert.False(Unlocked("GOALS_5") || Unlocked("GOALS_MATCH") || Unlocked("WINS_1"));
			Systems.Match.OnGoal(0);
			Assert.True(Unlocked("GOALS_5") && Unlocked("GOALS_MATCH") && Unlocked("WINS_1") && Unlocked("WIN_NO_MAGNET") && Unlocked("WIN_NO_WHEELS"));
			Assert.Equal(1f, Progress("GOALS_5"));
			Assert.False(Unlocked("SCORE_NO_MAGNET") || Unlocked("BUZZER_BEATER") || Unlocked("AUTOPILOT")); // no mech had the ball; time was left

			// Player counters: own squishes and switches, own team's own goals
			me.OnSquished();
			me.OnSquished();
			me.OnSwitchFlipped(1);
			Systems.Match.OnOwnGoal(1);
			// 2 squishes of 5 give 0.4 and 1 switch of 5 gives 0.2. Team 1's own goal above must
			// not unlock OWN_GOAL.
			Assert.Equal(0.4f, Progress("SQUISH_5"), 3);
			Assert.Equal(0.2f, Progress("SWITCHES_5"), 3);
			Assert.False(Unlocked("OWN_GOAL"));
			Systems.Match.OnOwnGoal(0);
			Assert.True(Unlocked("OWN_GOAL"));

			// Popups one at a time, in unlock order
			Game.Frames(2);
			Assert.Equal("Scorer Unlocked", Popup());
			// 6 s at 60 frames a second lets the first popup finish before the second is read.
			Game.Frames(60 * 6);
			Assert.Equal("Goal Rush Unlocked", Popup());

			// A second start: unlocked again, progress back, no popup
			Systems.Save.Save();
			Game.Frames(2);
			BootWithoutSteam(again: true);
			Assert.True(Unlocked("WINS_1") && Unlocked("GOALS_5") && Unlocked("OWN_GOAL"));
			// At 2 of 5, SQUISH_5 stays locked, but its partial progress must still come back.
			Assert.False(Unlocked("SQUISH_5"));
			Assert.Equal(0.4f, Progress("SQUISH_5"), 3);
			Assert.Equal(0.2f, Progress("SWITCHES_5"), 3);
			Assert.Null(Popup());
		}
	}
}
