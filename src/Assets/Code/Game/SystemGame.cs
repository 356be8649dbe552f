using System.Collections;
using UnityEngine;

// The arena scene's system: one per arena scene (not kept between loads; every round reloads the scene).
// Holds the scene's mechs, goals, ball and GuiGame, spawns the local players, runs the kick-off countdown,
// the goal sequence (GuiGoal, replay, next round) and the end of the match (GuiMatchComplete, rematch or quit).
// The match state itself (score, clock, bonus time, forfeit, result) is SystemMatch's.
public class SystemGame : Singleton<SystemGame>
{
	//////////////////////////////////////////////////////////////////////////
	#region Data
	[SerializeField] private Ball m_ball;
	[SerializeField] private GuiGame m_guiGame;
	[SerializeField] private GameObject m_prefabPlayer;
	[Tooltip("Per team: where its players spawn (may be a child of the team's mech)")]
	[SerializeField] private Transform[] m_playerSpawnPoints = new Transform[2];
	/// <summary>
	/// World units along the spawn point's right axis. With spacing 1.5, a team's third player
	/// spawns 3 units to the right of the point.
	/// </summary>
	[SerializeField] private float m_playerSpawnSpacing = 1.0f;

	[Header("Timing")]
	[SerializeField] private float m_teamsTime = 2.0f;
	[SerializeField] private float m_countdownTime = 3.0f;
	[SerializeField] private float m_replayTimeBeforeGoal = 5.0f;
	[SerializeField] private float m_replayTimeAfterGoal = 1.5f;
	/// <summary>
	/// Also caps the GIF buffer, so a replay that never reports its end still finishes.
	/// </summary>
	[SerializeField] private float m_replayMaxTime = 12.0f;
	/// <summary>
	/// Caps the wait for the exit wipe, so a wipe that never reports complete cannot hold back the
	/// next round.
	/// </summary>
	[SerializeField] private float m_wipeMaxTime = 1.5f;

	private GameObject[] m_mechs = new GameObject[2];
	private Mech[] m_mechComponents = new Mech[2];
	private GameObject[] m_goals = new GameObject[2];
	private PhotonView m_net;

	private bool m_gameStarted;
	private bool m_goalScored;
	private bool m_replayStarted;
	private bool m_afterGoalDone;
	private bool m_matchCompleteShown;
	private bool m_wasOwnGoal;
	private bool m_timePaused;
	/// <summary>
	/// Changes only while some mech holds the ball, so it keeps the last holder after the ball is
	/// released. It starts at -1 each round because the scene reloads.
	/// </summary>
	private int m_lastMechWithBall = -1;
	private float m_timeSinceGoal;
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Static interface
	public static void RegisterMech(GameObject mech, int team)
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		// An out-of-range team or a missing instance is ignored without error.
		if (game == null || team < 0 || team >= game.m_mechs.Length)
		{
			return;
		}
		game.m_mechs[team] = mech;
		game.m_mechComponents[team] = mech.GetComponent<Mech>();
	}

	public static void RegisterGoal(GameObject goal, int team)
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		if (game == null || team < 0 || team >= game.m_goals.Length)
		{
			return;
		}
		game.m_goals[team] = goal;
	}

	public static Mech GetMech(int team)
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		if (game == null || team < 0 || team >= game.m_mechComponents.Length)
		{
			return null;
		}
		return game.m_mechComponents[team];
	}

	public static GameObject[] GetMechs()
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		// The live array, not a copy, so callers see later registrations.
		return game == null ? new GameObject[0] : game.m_mechs;
	}

	// [team] = the goal that team scores into
	public static GameObject[] GetGoals()
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		return game == null ? new GameObject[0] : game.m_goals;
	}

	public static Ball GetBall()
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		return game == null ? null : game.m_ball;
	}

	// Players may move: always outside a match, in a match once the kick-off countdown is over
	public static bool GetGameStarted()
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		return game == null || game.m_gameStarted;
	}

	// The ball is live: kicked off, no goal scored this round, match not over
	public static bool GetGamePlaying()
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		return game != null && game.m_gameStarted && !game.m_goalScored && !Systems.Match.GetMatchComplete();
	}

	public static bool GetReplayActive()
	{
		return GetValid() && SystemReplay.GetReplaying();
	}

	// Called by GoalTrigger every physics step while the ball spans both sensors
	public static void OnGoal(int team)
	{
		SystemGame game = Singleton<SystemGame>.m_instance;
		if (game != null)
		{
			game.OnGoalImpl(team);
		}
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Instance interface
	public GuiGame GetGuiGame()
	{
		return m_guiGame;
	}

	// Team (= mech index) of the mech that last held the ball, -1 if none did this round
	public int GetLastMechWithBall()
	{
		// Refreshed before reading, so a goal reported between FixedUpdate and Update still sees
		// the current holder.
		UpdateLastMechWithBall();
		return m_lastMechWithBall;
	}

	public bool GetWasOwnGoal()
	{
		return m_wasOwnGoal;
	}

	public bool GetAnyPlayerInMech()
	{
		foreach (Mech mech in m_mechComponents)
		{
			if (mech != null && mech.GetAnyPlayerInside())
			{
				return true;
			}
		}
		return false;
	}

	// A shot left the magnet and hit the level rather than the ring
	public bool GetBallMissedNet()
	{
		return m_ball != null && !m_ball.GetHeld() && m_ball.GetHitGroundSinceHeld();
	}

	public Vector2 GetPlayerSpawnPosition(PlayerData playerData)
	{
		int team = playerData.GetTeamId();

		// Place of this player among its team
		int index = 0;
		foreach (PlayerData other in SystemPlayers.GetPlayers())
		{
			if (other == playerData)
			{
				break;
			}
			if (other.GetTeamId() == team)
			{
				index++;
			}
		}

		Transform spawn = m_playerSpawnPoints[team];
		return (Vector2)spawn.position + (Vector2)spawn.right * (index * m_playerSpawnSpacing);
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region MonoBehaviour
	void Awake()
	{
		// Must come before the mech loop, because RegisterMech reads m_instance and would drop
		// every mech without it.
		SetSingleton();

		m_net = GetComponent<PhotonView>();

		// Mechs register themselves in Start; have them early so Start of others (camera) can read them
		foreach (Mech mech in FindObjectsOfType<Mech>())
		{
			RegisterMech(mech.gameObject, mech.GetTeam());
		}
	}

	IEnumerator Start()
	{
		// Removed in OnDestroy, since the arena is rebuilt every round.
		Systems.Match.CallbackOnWin += OnMatchComplete;

		// Comes before GetIsFirstRound and GetMatchComplete are read below.
		Systems.Match.OnGameSceneLoad();

		if (m_guiGame != null)
		{
			m_guiGame.OnLoadComplete();
		}

		// Spawns before the kick-off waits. Update repeats the call every frame until the match is
		// complete.
		CreatePlayers();

		// Kick-off
		bool firstRound = Systems.Match.GetIsFirstRound();
		// Only the first round shows the teams. Later rounds reload the scene and go straight to
		// the countdown.
		if (firstRound)
		{
			if (m_guiGame != null)
			{
				m_guiGame.ShowTeams();
			}
			AddComment(Comment.eCommentType.GameIntro);
			yield return new WaitForSeconds(m_teamsTime);
		}

		// The match can end during either wait. Then kick-off must not start the clock or the
		// recording.
		if (Systems.Match.GetMatchComplete())
		{
			yield break;
		}

		if (m_guiGame != null)
		{
			m_guiGame.StartCountdown();
		}
		yield return new WaitForSeconds(m_countdownTime);

		if (Systems.Match.GetMatchComplete())
		{
			yield break;
		}

		if (m_guiGame != null)
		{
			m_guiGame.ShowGame();
		}
		// Set before the timer check below. If the game is paused during the countdown, the clock
		// stays stopped, and Update resumes it on unpause because GetGamePlaying is now true.
		m_gameStarted = true;
		SystemAudio.Play(Constants.Get.m_soundGameStart);
		if (!Systems.Time.Paused)
		{
			Systems.Match.ResumeMatchTimer();
		}

		if (Systems.Replay != null)
		{
			// Recording starts at kick-off, so a replay only holds this round.
			SystemReplay.StartRecording();
		}

		if (firstRound)
		{
			AddComment(Comment.eCommentType.GameStart);
		}
		if (Systems.Commentator != null)
		{
			Systems.Commentator.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.General);
		}
	}

	void OnDestroy()
	{
		if (Systems.Match != null)
		{
			Systems.Match.CallbackOnWin -= OnMatchComplete;
		}

		// A replay left playing (the goal that ended the match) must not hold the next scene's objects
		if (Systems.Replay != null)
		{
			SystemReplay.StopRecording();
		}

		// A pause left on (GuiGoal's, gone with the arena before it unpaused) must not hold the next arena's clock
		if (Systems.Time != null)
		{
			Systems.Time.UnPauseGame();
		}
	}

	void FixedUpdate()
	{
		UpdateLastMechWithBall();
	}

	void Update()
	{
		UpdateLastMechWithBall();

		// No more spawning once the match is over.
		if (!Systems.Match.GetMatchComplete())
		{
			CreatePlayers();
		}

		// Counts the recording made after the goal, up to the replay start, which the replay
		// window is measured from.
		if (m_goalScored && !m_replayStarted)
		{
			// Same clock as the replay recording
			m_timeSinceGoal += Time.deltaTime;
		}

		// The match clock stops while the game is paused
		if (Systems.Time.Paused != m_timePaused)
		{
			m_timePaused = Systems.Time.Paused;
			if (m_timePaused)
			{
				Systems.Match.PauseMatchTimer();
			}
			else if (GetGamePlaying())
			{
				Systems.Match.ResumeMatchTimer();
			}
		}

		// Pause menu
		if (Systems.Gui.GetGameHasFocus())
		{
			bool pause = Input.GetKeyDown(KeyCode.Escape);
			// In exhibition mode only the Escape key pauses.
			if (!Systems.OptionsData.ExhibitionMode)
			{
				pause = pause || SystemInput.GetMenuInputDown(eInputButton.MenuPause);
			}
			if (pause)
			{
				Systems.Gui.ShowPauseIfPossible();
			}
		}
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Goal
	private void OnGoalImpl(int team)
	{
		// One goal per goal: nothing more this round (the replay moves the ball through the net again)
		if (!m_gameStarted || m_goalScored || Systems.Match.GetMatchComplete())
		{
			return;
		}
		// Must be set before Systems.Match.OnGoal. A winning goal fires CallbackOnWin inside it,
		// and OnMatchComplete relies on this flag to wait for the replay.
		m_goalScored = true;
		m_timeSinceGoal = 0.0f;

		// Own goal: the last mech to hold the ball is the other team's
		int scoringMech = GetLastMechWithBall();
		// A goal no mech touched this round is credited to the scoring team and is never an own
		// goal.
		m_wasOwnGoal = scoringMech >= 0 && scoringMech != team;
		if (scoringMech < 0)
		{
			scoringMech = team;
		}

		Systems.Match.OnGoal(team);
		if (m_wasOwnGoal)
		{
			Systems.Match.OnOwnGoal(scoringMech);
		}
		Systems.Match.PauseMatchTimer();
		SystemAudio.Play(Constants.Get.m_soundGoal);

		if (Systems.Replay != null)
		{
			SystemReplay.OnGoal();
		}

		AddComment(m_wasOwnGoal ? Comment.eCommentType.OwnGoal : Comment.eCommentType.Score,
			team == 0 ? Comment.eCommentTeamFocus.Team1 : Comment.eCommentTeamFocus.Team2);

		if (m_guiGame != null)
		{
			// Read after Systems.Match.OnGoal, so the goal that wins the match goes to OnEndGame.
			if (Systems.Match.GetMatchComplete())
			{
				m_guiGame.OnEndGame();
			}
			else
			{
				m_guiGame.OnGoal();
			}
		}

		// The coroutine runs on this object, so it ends if the arena unloads first.
		GuiGoal.Show(team, scoringMech, m_wasOwnGoal, () => StartCoroutine(CoroutineAfterGoal(team, scoringMech)));
	}

	private IEnumerator CoroutineAfterGoal(int team, int scoringMech)
	{
		Systems.Gui.Remove("GuiGoal");

		// Replay: from a while before the goal to a little after it
		if (Systems.Replay != null)
		{
			m_replayStarted = true;
			// Example: GuiGoal shows for 4 s, so m_timeSinceGoal is 4. Playback starts 4 + 5 = 9 s
			// before the recording's end. It stops once max(0, 4 - 1.5) = 2.5 s remain, which is
			// 1.5 s after the goal.
			float replayEnd = Mathf.Max(0.0f, m_timeSinceGoal - m_replayTimeAfterGoal);
			SystemReplay.SetPlaybackSpeed(1.0f);
			SystemReplay.SetPlaybackTimeFromEnd(m_timeSinceGoal + m_replayTimeBeforeGoal);

			if (CameraGame.Get != null)
			{
				CameraGame.Get.OnReplayStart(team, scoringMech);
			}
			if (m_guiGame != null)
			{
				m_guiGame.OnStartReplay();
			}
			Moments.Recorder gif = StartReplayGif();
			if (Systems.Commentator != null)
			{
				Systems.Commentator.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.Replay);
			}

			// (a frame first: the replay's end flag is only fresh after its next update)
			float timer = 0.0f;
			do
			{
				yield return null;
				timer += Time.deltaTime;
				UpdateReplayGif(gif);
			}
			while (timer < m_replayMaxTime && !SystemReplay.GetPlaybackFinished() && Systems.Replay.GetPlaybackTimeRemaining() > replayEnd);
			// Paused, not saved. Only a Save Gif press during the replay saves it.
			if (gif != null && gif.State == Moments.RecorderState.Recording)
			{
				gif.Pause();
			}
		}

		// Set before the check below. From here a CallbackOnWin shows the match-complete screen
		// instead of waiting.
		m_afterGoalDone = true;
		if (Systems.Match.GetMatchComplete())
		{
			ShowMatchComplete(true);
			yield break;
		}

		// Next round: the owner reloads the arena for everyone
		if (m_guiGame != null)
		{
			m_guiGame.HideReplayGifControls();
			m_guiGame.OnExitScene();
			// A frame so the wipe has started before its completion is polled.
			yield return null;

			float timer = 0.0f;
			while (timer < m_wipeMaxTime && !m_guiGame.GetWipeComplete())
			{
				timer += Time.deltaTime;
				yield return null;
			}
		}

		// The match can still end during the wipe, for example by forfeit. Then OnMatchComplete
		// shows the end screen, because m_afterGoalDone is set, and no reload happens.
		if (Systems.Net.IsOwner && !Systems.Match.GetMatchComplete())
		{
			PhotonNetwork.LoadLevel(Systems.Match.GetArenaScene());
		}
	}

	// The GIF option on: the game camera's recorder records the replay at the option's width
	private Moments.Recorder StartReplayGif()
	{
		// GifRecordingType indexes GIF_SIZES. Entry 0 has width 0, so no recording starts.
		int width = Constants.GIF_SIZES[(int)Systems.OptionsData.GifRecordingType];
		Moments.Recorder recorder = CameraGame.Get != null ? CameraGame.Get.GetComponent<Moments.Recorder>() : null;
		if (width <= 0 || recorder == null)
		{
			return null;
		}
		// Square GIF at the option's width, recording at most m_replayMaxTime seconds, the same
		// cap as the replay loop.
		recorder.Setup(true, width, width, 15, m_replayMaxTime, 0, 15);
		recorder.Record();
		return recorder;
	}

	// Save Gif during the replay: saves what the recorder holds (the replay so far), with its status on screen
	private void UpdateReplayGif(Moments.Recorder recorder)
	{
		if (recorder == null || recorder.State != Moments.RecorderState.Recording || !SystemInput.GetMenuInputDown(eInputButton.SaveGif))
		{
			return;
		}
		recorder.Save();
		if (recorder.State != Moments.RecorderState.PreProcessing)
		{
			return; // nothing recorded yet
		}
		(Systems.Gui.Add("GuiGifStatus") as GuiGifStatus).SetRecorder(recorder);
		Systems.Main.ShowFolderOnDefocus(recorder.SaveFolder);
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Match complete
	// SystemMatch.CallbackOnWin: goal limit or bonus-time goal (inside OnGoal), time up, forfeit, or the owner's sync
	private void OnMatchComplete()
	{
		// A goal ended it: shown after the goal's replay
		if (m_goalScored && !m_afterGoalDone)
		{
			return;
		}
		// If the match ended after a replay began, the screen is shown as in-replay and the camera
		// zoom is skipped.
		ShowMatchComplete(m_replayStarted);
	}

	private void ShowMatchComplete(bool wasInReplay)
	{
		// Shown at most once. Both the goal coroutine and CallbackOnWin can get here.
		if (m_matchCompleteShown)
		{
			return;
		}
		m_matchCompleteShown = true;

		bool forfeit = Systems.Match.GetResult() == SystemMatch.eResult.TeamAForfeit || Systems.Match.GetResult() == SystemMatch.eResult.TeamBForfeit;

		if (m_guiGame != null)
		{
			m_guiGame.OnMatchComplete(forfeit);
		}

		foreach (Mech mech in m_mechComponents)
		{
			if (mech != null)
			{
				mech.OnGameComplete();
			}
		}

		// The camera is left on the replay when that was running.
		if (!wasInReplay && CameraGame.Get != null)
		{
			CameraGame.Get.SetSlowZoomCam(Systems.Match.GetWinningTeam());
		}

		AddComment(Systems.Match.GetResult() == SystemMatch.eResult.Draw ? Comment.eCommentType.DrawGame : Comment.eCommentType.GameEnd);
		if (Systems.Commentator != null)
		{
			Systems.Commentator.SetIdleCommentaryState(SystemCommentator.eIdleCommentaryState.None);
		}

		GuiMatchComplete.Show(wasInReplay, OnMatchCompleteFinished);
	}

	private void OnMatchCompleteFinished()
	{
		GuiPrompt.Show("Match Complete", "Play again?", "Rematch", Rematch, "Quit", QuitMatch);
	}

	private void Rematch()
	{
		Systems.Gui.Remove("GuiMatchComplete");
		Systems.Match.Rematch();
	}

	private void QuitMatch()
	{
		Systems.Gui.Remove("GuiMatchComplete");
		Systems.Match.QuitMatch();
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Private
	private void UpdateLastMechWithBall()
	{
		for (int i = 0; i < m_mechComponents.Length; ++i)
		{
			Mech mech = m_mechComponents[i];
			if (mech == null || !mech.GetHasBall())
			{
				continue;
			}

			// Both hold it: the latest grab wins
			Mech last = m_lastMechWithBall >= 0 ? m_mechComponents[m_lastMechWithBall] : null;
			// If both mechs hold the ball, the smaller time since gaining it wins. For example 0.2
			// s beats 1.0 s.
			if (last == null || !last.GetHasBall() || mech.GetTimeSinceBallGained() < last.GetTimeSinceBallGained())
			{
				m_lastMechWithBall = i;
			}
		}
	}

	// Each client spawns its own local players, as the lobby does
	private void CreatePlayers()
	{
		// m_net is needed to send the spawn RPC.
		if (m_prefabPlayer == null || m_net == null)
		{
			return;
		}

		foreach (PlayerData playerData in SystemPlayers.GetPlayers())
		{
			if (playerData.GetNeedsGameObject() && playerData.GetLocal())
			{
				if (playerData.GetPlayerParts().Count == 0)
				{
					playerData.SelectRandomBodyParts();
				}
				// Update calls this every frame, so a player still reporting GetNeedsGameObject
				// after this would be spawned again.
				playerData.OnCreatingGameObject();
				// The sender allocates the view id and sends it, so the player's PhotonView has
				// the same id on every client.
				m_net.RPC("RpcSpawnPlayer", PhotonTargets.All, new object[] { playerData.GetId(), PhotonNetwork.AllocateViewID() });
			}
		}
	}

	[PunRPC]
	private void RpcSpawnPlayer(int playerId, int photonViewId)
	{
		// An id with no player by the time the RPC arrives spawns nothing.
		PlayerData playerData = SystemPlayers.GetPlayer(playerId);
		if (playerData == null)
		{
			return;
		}

		GameObject playerObject = Instantiate(m_prefabPlayer, GetPlayerSpawnPosition(playerData), Quaternion.identity);
		playerObject.GetComponent<PhotonView>().viewID = photonViewId;
		playerObject.GetComponent<Player>().Initialise(playerId);
	}

	private void AddComment(Comment.eCommentType type, Comment.eCommentTeamFocus focus = Comment.eCommentTeamFocus.Both)
	{
		// Only the owner queues commentary. Other clients add none.
		if (Systems.Commentator != null && Systems.Net.IsOwner)
		{
			Systems.Commentator.AddCommentToQueue(type, focus);
		}
	}
	#endregion
}
