// Issue 8: the match in an arena, from kick-off to match complete (SystemGame, SystemMatch, GuiGame, GuiGoal,
// GuiMatchComplete, MenuPause, CameraGame), on the example's arena scenes.
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
	// Gets players into an arena as the lobby would: local players on the keyboards, teams set, then StartMatch
	internal static class Arena
	{
		// Boots, adds one keyboard player per team given (team of input 0, input 1, ...), starts the match in the arena
		// and runs to kick-off (players may move) unless told not to
		public static void Start(int arena = 0, bool toKickOff = true, params int[] teams)
		{
			Game.Boot();
			// With no teams given, there is one player a team.
			if (teams.Length == 0)
				teams = new[] { 0, 1 };
			for (int i = 0; i < teams.Length; ++i)
				AddPlayer(i, teams[i]);
			Systems.Match.StartMatch(arena);
			// Two frames let the arena load before the wait for kick-off.
			Game.Frames(2);
			if (toKickOff)
				RunUntil(() => SystemGame.GetGameStarted(), 600);
		}

		public static PlayerData AddPlayer(int input, int team)
		{
			// AssignInput is private. The player it adds is the last in the list, and that player
			// gets the team.
			typeof(SystemPlayers).GetMethod("AssignInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Systems.Players, new object[] { input });
			PlayerData data = SystemPlayers.GetPlayers()[SystemPlayers.GetPlayers().Count - 1];
			data.SetTeamId(team);
			return data;
		}

		// Steps frames until the condition holds (fails after max frames)
		public static int RunUntil(System.Func<bool> condition, int max)
		{
			// The condition is checked before each step, so 0 means it already held. It is checked
			// once more after max frames, so a condition met on the last frame passes.
			for (int i = 0; i < max; ++i)
			{
				if (condition())
					return i;
				Game.Frames(1);
			}
			Assert.True(condition(), "condition not met after " + max + " frames");
			return max;
		}

		public static string Scene => SceneManager.GetActiveScene().name;

		public static GameObject Ball => SystemGame.GetBall().gameObject;

		// Puts an object where the host's `move` command would
		public static void Move(GameObject go, Vector2 pos)
		{
			// InvariantCulture keeps a point as the decimal separator whatever the machine's
			// culture is.
			Example.Program.Run("move " + go.name + " " + pos.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " "
				+ pos.y.ToString(System.Globalization.CultureInfo.InvariantCulture), TextWriter.Null);
		}

		// Drops the ball into the goal where `team` scores
		public static void Score(int team)
		{
			Vector2 goal = SystemGame.GetGoals()[team].transform.position;
			// The ball is dropped 0.15 below the goal's centre.
			Move(Ball, goal + new Vector2(0f, -0.15f));
		}

		public static string Show()
		{
			var o = new StringWriter();
			Example.Program.Show(o);
			return o.ToString();
		}

		public static Player Player(int index) => SystemPlayers.GetPlayers()[index].GetPlayer();

		public static Mech Mech(int team) => SystemGame.GetMech(team);

		// Puts a player at a place (feet), as `move` would
		public static void Place(Player player, Vector2 pos)
		{
			player.transform.position = pos;
			// Zeroing the velocity stops the player carrying its old motion into the new place.
			player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}

		public static void Hold(KeyCode key, int frames)
		{
			Input.SetKey(key, true);
			Game.Frames(frames);
			Input.SetKey(key, false);
			// One frame after release lets the key-up be seen.
			Game.Frames(1);
		}

		// Runs the match clock to a time (as if that much had been played)
		public static void SetClock(float seconds) => Example.Util.Set(Systems.Match, "m_matchTimer", seconds);

		public static bool HasGui(string name) => Systems.Gui.HasItem(name);

		// The active UI Text of that name, "" if none
		public static string Text(string name)
		{
			foreach (var text in Object.FindObjectsOfType<UnityEngine.UI.Text>())
				if (text.name == name)
					return text.text;
			// "" rather than null lets asserts compare a hidden or missing text with "".
			return "";
		}

		/// <summary>
		/// This gives "" while no SystemGame is valid, for example between arenas.
		/// </summary>
		public static string GuiGameState => SystemGame.GetValid() ? Systems.Game.GetGuiGame().GetComponent<StateMachine>().GetStateName() : "";

		// Plays on until the match-complete prompt asks Rematch or Quit (and takes input: after half a second)
		public static void RunToPrompt()
		{
			RunUntil(() => Object.FindObjectOfType<GuiPrompt>() != null, 1200);
			// 31 frames is just past half a second at 60 frames a second.
			Game.Frames(31);
		}

		// Plays on through a goal's celebration and replay to the next round's kick-off
		public static void RunToNextRound()
		{
			SystemGame game = Systems.Game;
			// Identity, not the scene name, marks the next round: the same arena scene loads
			// again.
			RunUntil(() => Systems.Game != null && Systems.Game != game && SystemGame.GetGameStarted(), 2000);
		}
	}

	// One test a job
	public class MatchTests
	{
		[Fact]
		public void RoundStart_ShowsTheTeamsThenCountsDownThenKicksOff()
		{
			Arena.Start(toKickOff: false);
			Assert.Equal("SceneArena1", Arena.Scene);
			Assert.Equal("Teams", Arena.GuiGameState);
			Assert.False(SystemGame.GetGameStarted());
			Arena.RunUntil(() => Arena.GuiGameState == "Countdown", 200);
			Assert.Equal(SystemMatch.eState.Paused, Systems.Match.GetMatchState());
			Assert.Equal("3 2 1", Arena.Text("EffectCountdownText"));
			Arena.RunUntil(() => SystemGame.GetGameStarted(), 200);
			Assert.Equal("Game", Arena.GuiGameState);
			Assert.Equal(SystemMatch.eState.InProgress, Systems.Match.GetMatchState());
			Assert.Equal("GO!", Arena.Text("EffectGoText"));
		}

		[Fact]
		public void Clock_RunsFromKickOffAndTheHudShowsTheTimeLeft()
		{
			Arena.Start();
			Game.Frames(600);
			// 600 frames at 60 a second is 10 s, within 0.1.
			Assert.InRange(Systems.Match.GetMatchTimer(), 9.9f, 10.1f);
			Arena.SetClock(10f);
			Game.Frames(1);
			Assert.Equal("4", Arena.Text("TimeMin"));   // 5:00 limit: 290 s (and the code's +1) left
			Assert.Equal("50", Arena.Text("TimeSec"));
			Arena.SetClock(295f);
			Game.Frames(2);
			Assert.Equal("", Arena.Text("TimeMin"));    // the last 10 s: the big countdown instead
			// 295 of 300 s leaves 5, shown as "0" and "5".
			Assert.Equal("0", Arena.Text("BigDigit1"));
			Assert.Equal("5", Arena.Text("BigDigit2"));
		}

		[Fact]
		public void Goal_CountsShowsGuiGoalAndStartsTheNextRound()
		{
			Arena.Start();
			var firstGame = Systems.Game;
			Arena.Score(0);
			Game.Frames(2);
			// Team 0's goal makes the score 1 to 0.
			Assert.Equal(new[] { 1, 0 }, Systems.Match.GetGoals());
			Assert.True(Arena.HasGui("GuiGoal"));
			Assert.Equal("Goal", Arena.GuiGameState);
			Assert.Equal(SystemMatch.eState.Paused, Systems.Match.GetMatchState());
			Game.Frames(30);
			Assert.Equal("SCORE!", Arena.Text("GoalText"));
			Assert.Equal("1", Arena.Text("Score1"));
			// the replay, then the arena again for the next round
			Arena.RunUntil(() => Systems.Game != null && Systems.Game != firstGame, 1500);
			Assert.False(Arena.HasGui("GuiGoal"));
			Arena.RunUntil(() => Arena.GuiGameState == "CountdownMidGame", 30);
			Arena.RunUntil(() => SystemGame.GetGameStarted(), 400);
			Assert.Equal(SystemMatch.eState.InProgress, Systems.Match.GetMatchState());
			Assert.Equal(new[] { 1, 0 }, Systems.Match.GetGoals());
		}

		[Fact]
		public void ArenaReloadedDuringTheGoalCelebration_TheNextArenasClockRuns()
		{
			Arena.Start();
			Systems.OptionsData.SetExhibitionModeFlag(true);   // Showcase Mode: F5 reloads the arena
			Arena.Score(0);
			Game.Frames(2);
			Assert.True(Systems.Time.Paused);                 // GuiGoal's pause
			Game.Press(KeyCode.F5);
			// Systems.Game is gone while the arena reloads, so validity is checked first.
			Arena.RunUntil(() => SystemGame.GetValid() && SystemGame.GetGameStarted(), 900);
			float clock = Systems.Match.GetMatchTimer();
			Game.Frames(60);
			Assert.Equal(SystemMatch.eState.InProgress, Systems.Match.GetMatchState());
			// A moving clock shows that GuiGoal's pause did not carry into the reloaded arena.
			Assert.NotEqual(clock, Systems.Match.GetMatchTimer());
		}

		[Fact]
		public void OwnGoal_ThePointGoesToTheOtherTeamAndGuiGoalSaysError()
		{
			Arena.Start();
			int ownGoalBy = -1;
			Systems.Match.CallbackOnOwnGoal += team => ownGoalBy = team;
			Play.TakeBall(Arena.Mech(0));
			Arena.Score(1);   // into the goal where team 1 scores, last held by mech 0
			Game.Frames(30);
			// The point goes to team 1, and the callback names team 0 as the team that scored the
			// own goal.
			Assert.Equal(new[] { 0, 1 }, Systems.Match.GetGoals());
			Assert.Equal(0, ownGoalBy);
			Assert.True(Systems.Game.GetWasOwnGoal());
			Assert.Equal("ERROR!", Arena.Text("GoalText"));
		}

		[Fact]
		public void MatchComplete_ShowsTheWinnerThenAsksRematchOrQuit()
		{
			Arena.Start();
			Arena.Score(1);
			Arena.RunToNextRound();
			// Half a second before the limit with the score 0 to 1, time is up within 60 frames
			// and team B wins.
			Arena.SetClock(Systems.Match.GetTimeLimit() - 0.5f);
			Arena.RunUntil(() => Systems.Match.GetMatchComplete(), 60);
			Assert.Equal(SystemMatch.eResult.TeamB, Systems.Match.GetResult());
			Assert.Equal("MatchResults", Arena.GuiGameState);
			Assert.Equal("TIME UP!", Arena.Text("EffectTimeUpText"));
			Arena.RunToPrompt();
			Assert.Equal("BLUE TEAM WINS!", Arena.Text("WinRight"));
			// Only the winner's side shows a win text.
			Assert.Equal("", Arena.Text("WinLeft"));
			Assert.Equal("1", Arena.Text("ScoreRight"));
			Assert.Equal("REMATCH", Arena.Text("Ok"));
			Assert.Equal("QUIT", Arena.Text("Back"));
		}

		[Fact]
		public void Rematch_GoesBackToTheLobbyWithTheSamePlayersReady()
		{
			Arena.Start();
			Systems.OptionsData.MatchMode = eMatchMode.Goals;
			Systems.OptionsData.MatchModeGoalLimit = 1;
			Arena.Score(0);                                   // a match that ends on a goal: the prompt comes during its replay
			Arena.RunToPrompt();
			Game.Press(KeyCode.Return);
			Game.Frames(3);
			Assert.Equal("SceneLobby", Arena.Scene);
			Assert.False(SystemReplay.GetReplaying());        // the replay went with the arena
			Assert.Equal(SystemMatch.eMatchCompleteOption.Rematch, Systems.Match.GetMatchCompleteOption());
			Assert.Equal(2, SystemPlayers.GetNumPlayers());
			Assert.True(SystemPlayers.GetPlayers().TrueForAll(p => p.GetReady()));
		}

		[Fact]
		public void Quit_GoesBackToTheMainMenuWithoutPlayers()
		{
			Arena.Start();
			// With the clock at the limit and the ball on the ground, the match ends at once.
			Arena.SetClock(Systems.Match.GetTimeLimit());
			Arena.RunToPrompt();
			Game.Press(KeyCode.Escape);
			Game.Frames(3);
			Assert.Equal("SceneMenuMain", Arena.Scene);
			Assert.Equal(SystemMatch.eMatchCompleteOption.Quit, Systems.Match.GetMatchCompleteOption());
			Assert.Equal(0, SystemPlayers.GetNumPlayers());
		}

		[Fact]
		public void PauseMenu_PausesResumesOpensOptionsAndQuits()
		{
			Arena.Start(toKickOff: false);
			Arena.RunUntil(() => Arena.GuiGameState == "Countdown", 200);
			Game.Press(KeyCode.Escape);                       // during the kick-off countdown
			Assert.True(Arena.HasGui("MenuPause"));
			Assert.True(Systems.Time.Paused);
			Arena.RunUntil(() => SystemGame.GetGameStarted(), 300);
			Mech mech = Arena.Mech(0);
			// The thruster is on, so the mech would rise if the world were running.
			mech.NetSetControl(eControl.ThrusterOn, true);
			float y = mech.transform.position.y, clock = Systems.Match.GetMatchTimer();
			Game.Frames(30);
			Assert.Equal(y, mech.transform.position.y);      // the world and the clock stand still
			Assert.Equal(clock, Systems.Match.GetMatchTimer());
			// Options is the second item, Resume the first and Quit the third.
			Game.Press(KeyCode.DownArrow, KeyCode.Return);    // Options
			Assert.True(Arena.HasGui("MenuPauseOptions"));
			Game.Press(KeyCode.Escape);                       // back from the options
			Assert.False(Arena.HasGui("MenuPauseOptions"));
			Game.Press(KeyCode.UpArrow, KeyCode.Return);      // Resume
			Game.Frames(10);
			Assert.False(Arena.HasGui("MenuPause"));
			Assert.False(Systems.Time.Paused);
			Assert.True(mech.transform.position.y > y && Systems.Match.GetMatchTimer() > clock);      // moving again
			Game.Press(KeyCode.Escape);
			Game.Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);   // Quit
			Game.Frames(3);
			Assert.Equal("SceneMenuMain", Arena.Scene);
		}

		[Fact]
		public void Camera_FramesTheMechsFollowsTheActionAndShakesOnAGoal()
		{
			Arena.Start();
			Camera cam = CameraGame.Get.GetCamera();
			// Half the view's width is the orthographic size times the aspect.
			float half = cam.orthographicSize * cam.aspect;
			foreach (GameObject mech in SystemGame.GetMechs())
				Assert.InRange(mech.transform.position.x, cam.transform.position.x - half, cam.transform.position.x + half);
			float y = cam.transform.position.y;
			Arena.Mech(0).NetSetControl(eControl.ThrusterOn, true);
			Game.Frames(600);
			Assert.True(cam.transform.position.y > y + 5f, "camera follows the rising mech and its crew");
			Assert.InRange(Arena.Mech(0).transform.position.y, cam.transform.position.y - cam.orthographicSize, cam.transform.position.y + cam.orthographicSize);
			Arena.Score(0);
			Game.Frames(3);
			Assert.True((float)Example.Util.Get(CameraGame.Get, "m_shakeIntensity") > 0f);
			Assert.Equal(12.5f, cam.orthographicSize);     // the goal camera on the hoop
			Assert.InRange(cam.transform.position.x, 20f, 45f);
		}
	}

	// The match rules (SystemMatch with SystemGame)
	public class MatchRuleTests
	{
		[Fact]
		public void GoalLimit_InGoalsModeTheGoalThatReachesTheLimitEndsTheMatch()
		{
			Arena.Start();
			Systems.OptionsData.MatchMode = eMatchMode.Goals;
			Systems.OptionsData.MatchModeGoalLimit = 2;
			Arena.Score(0);
			Arena.RunToNextRound();
			Assert.False(Systems.Match.GetMatchComplete());
			Assert.Equal("", Arena.Text("TimeMin"));          // no clock in a goals match
			Arena.Score(0);
			Game.Frames(2);
			Assert.True(Systems.Match.GetMatchComplete());
			Assert.Equal(SystemMatch.eResult.TeamA, Systems.Match.GetResult());
			Arena.RunToPrompt();                              // after the goal's replay
			Assert.Equal("RED TEAM WINS!", Arena.Text("WinLeft"));
		}

		[Fact]
		public void BonusTime_ShowsInTheLastMinuteAndAGoalThenEndsTheMatch()
		{
			Arena.Start();
			Assert.Equal("", Arena.Text("BonusTime"));
			// This puts the clock one second into the bonus window.
			Arena.SetClock(Systems.Match.GetTimeLimit() - Constants.Get.m_matchBonusTime + 1f);
			Game.Frames(2);
			Assert.True(Systems.Match.GetInBonusTime());
			Assert.Equal("BONUS TIME", Arena.Text("BonusTime"));
			Arena.Score(1);
			Game.Frames(2);
			// A goal in bonus time ends the match at once.
			Assert.True(Systems.Match.GetMatchComplete());
			Assert.Equal(SystemMatch.eResult.TeamB, Systems.Match.GetResult());
		}

		[Fact]
		public void TimeUp_WaitsWhileTheBallIsInFlightSoABuzzerBeaterCounts()
		{
			Arena.Start();
			// a shot: mech 1 takes the ball and lets it go in the air
			Mech mech = Arena.Mech(1);
			Play.TakeBall(mech);
			Game.Frames(20);
			mech.NetSetControl(eControl.MagnetOn, false);
			Arena.RunUntil(() => !mech.GetHasBall(), 60);
			// The clock goes one second past the limit while the ball is still in the air.
			Arena.SetClock(Systems.Match.GetTimeLimit() + 1f);
			Game.Frames(30);
			Assert.False(Systems.Match.GetMatchComplete());   // the ball hasn't landed yet
			Arena.Score(1);
			Game.Frames(2);
			Assert.True(Systems.Match.GetMatchComplete());
			Assert.Equal(new[] { 0, 1 }, Systems.Match.GetGoals());
			Assert.Equal(SystemMatch.eResult.TeamB, Systems.Match.GetResult());
		}

		[Fact]
		public void TimeUp_WithTheBallOnTheGroundEndsAtOnce_ADrawWhenLevel()
		{
			Arena.Start();
			// 10 frames, about 0.17 s, carry the clock past a limit only 0.1 s away.
			Arena.SetClock(Systems.Match.GetTimeLimit() - 0.1f);
			Game.Frames(10);
			Assert.True(Systems.Match.GetMatchComplete());
			Assert.Equal(SystemMatch.eResult.Draw, Systems.Match.GetResult());
			// A draw has no winning team: -1.
			Assert.Equal(-1, Systems.Match.GetWinningTeam());
			Arena.RunToPrompt();
			Assert.Equal("DRAW!", Arena.Text("Draw"));
			Assert.Equal("", Arena.Text("WinLeft") + Arena.Text("WinRight"));
		}

		[Fact]
		public void Forfeit_ATeamWithNoPlayersLeftLoses()
		{
			// Teams 0, 1 and 1 give team 1 two players, so removing one is not yet a forfeit.
			Arena.Start(0, true, 0, 1, 1);
			Systems.Match.GetGoals()[1] = 2;   // even when ahead
			Systems.Players.UnassignPlayer(SystemPlayers.GetPlayers()[1]);
			Game.Frames(2);
			Assert.False(Systems.Match.GetMatchComplete());   // team 1 still has a player
			Systems.Players.UnassignPlayer(SystemPlayers.GetPlayers()[1]);
			Game.Frames(2);
			Assert.True(Systems.Match.GetMatchComplete());
			Assert.Equal(SystemMatch.eResult.TeamBForfeit, Systems.Match.GetResult());
			Assert.Equal(0, Systems.Match.GetWinningTeam());
			Arena.RunToPrompt();
			Assert.Equal("FORFEIT", Arena.Text("ForfeitRight"));
			Assert.Equal("RED TEAM WINS!", Arena.Text("WinLeft"));
		}
	}
}
