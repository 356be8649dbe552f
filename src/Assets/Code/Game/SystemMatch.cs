/*
 * Tracks one match's state, score, timer and result, and keeps them in step across a Photon room
 * in which the room owner is the authority. The owner counts goals, decides when the match ends,
 * and pushes timer, state and score through NetSendState, which other clients apply in
 * RfcMatchSync. Match mode, its value and the mech part masks travel as room properties, read back
 * in OnPhotonCustomRoomPropertiesChanged and by polling in FixedUpdate. StartMatch resets and
 * loads an arena, OnGameSceneLoad then starts the match with the owner Paused until
 * ResumeMatchTimer, and FixedUpdate ends it on time-up or forfeit.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SystemMatch : Singleton<SystemMatch>
{
	//////////////////////////////////////////////////////////////////////////
	#region Data
	public enum eResult
	{
		None,
		Draw,
		TeamA,
		TeamB,
		/// <summary>
		/// A forfeit value names the team that emptied; GetWinningTeam gives the win to the other
		/// team.
		/// </summary>
		TeamAForfeit,
		TeamBForfeit,
	}

	public enum eState
	{
		New,
		InProgress,
		Paused,
		Complete,
	}

	public enum eMatchCompleteOption
	{
		None,
		Quit,
		Rematch
	}

	public Action CallbackOnStart;
	public Action CallbackOnRoundStart;
	public Action<int> CallbackOnGoal;
	public Action CallbackOnWin;
	public Action CallbackOnTimeUp;
	public Action CallbackOnForfeit;
	public Action<int> CallbackOnOwnGoal;
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Data
	static readonly string[] ROOM_PROP_MECH_RANDOM_PARTS = new string[] { "MP0", "MP1" };
	/// <summary>
	/// Room property keys; only non-owners read them back.
	/// </summary>
	static readonly string ROOM_PROP_MATCHMODE = "MM";
	static readonly string ROOM_PROP_MATCHMODEVALUE = "MV";

	int[] m_goals = new int[2] { 0, 0 };
	/// <summary>
	/// -1 until the first goal; Reset does not clear it.
	/// </summary>
	int m_lastTeamToScore = -1;
	bool m_matchStarted;
	eState m_state = eState.New;
	eMatchCompleteOption m_matchCompleteOption;
	float m_matchTimer = 0.0f;
	eResult m_matchResult = eResult.None;
	/// <summary>
	/// Per team 0 or 1, whether m_mechRandomParts holds this match's mask.
	/// </summary>
	bool[] m_initialisedMechRandomParts = new bool[2];
	BigBadBitMask[] m_mechRandomParts = new BigBadBitMask[2];
	ShuffledIndex m_arenaIndex;

	/// <summary>
	/// Filled from room properties on non-owners; until they arrive the mode is None and the value
	/// 4.
	/// </summary>
	eMatchMode m_netMatchMode = eMatchMode.None;
	int m_netMatchModeValue = 4;
	/// <summary>
	/// Set once both teams have players at the same time; forfeits are only detected after that.
	/// </summary>
	bool m_teamsEverHadPlayers = false;
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Match Interface
	public ArenaData GetArena()
	{
		return Constants.Get.m_arenas[m_arenaIndex];
	}

	public string GetArenaScene()
	{
		return m_arenaIndex >= 0 ? Constants.Get.m_arenas[m_arenaIndex].m_sceneName : string.Empty;
	}

	/// <summary>
	/// The first load of a match starts it and picks a new game track; later loads with the match
	/// already started only switch that track back to its quiet mix.
	/// </summary>
	public void OnGameSceneLoad()
	{
		if (CallbackOnRoundStart != null)
		{
			CallbackOnRoundStart();
		}

		if (!m_matchStarted)
		{
			OnMatchStarted();

			Systems.Main.PlayMusicGame();
		}
		else
		{
			Systems.Main.MusicCrossfadeDown(1.0f);
		}
	}

	/// <summary>
	/// Reset clears m_matchStarted first, so OnGameSceneLoad treats the loaded arena as a new
	/// match.
	/// </summary>
	public void StartMatch(int arenaId = -1)
	{
		Reset();

		// Get next arena
		if (arenaId < 0)
		{
			m_arenaIndex.Next();
		}
		else
		{
			m_arenaIndex.SetCurrent(arenaId);
		}

		PhotonNetwork.LoadLevel(GetArenaScene());
	}

	/// <summary>
	/// A host with other party members only broadcasts the party quit, including to itself via the
	/// server, and the teardown runs when RfcPartyQuitMatch arrives. Everyone else resets, leaves
	/// any party, disconnects, saves and loads the main menu directly.
	/// </summary>
	public void QuitMatch()
	{
		if (Systems.Net.PartyState == SystemNet.ePartyState.Host && Systems.Net.GetPartySize() > 1)
		{
			NetSendPartyQuitMatch();
		}
		else
		{
			m_matchCompleteOption = eMatchCompleteOption.Quit;
			Reset();
			if (Systems.Net.PartyState == SystemNet.ePartyState.Member)
			{
				Systems.Net.LeaveParty();
			}
			Systems.Net.Disconnect();
			SystemPlayers.Reset();
			Systems.Main.OnSeenSplash();

			Systems.Save.Save();

			PhotonNetwork.LoadLevel("SceneMenuMain");
		}
	}

	/// <summary>
	/// Exhibition mode starts the next arena at once; otherwise only the owner loads the lobby.
	/// </summary>
	public void Rematch()
	{
		m_matchCompleteOption = eMatchCompleteOption.Rematch;
		Reset();
		SystemPlayers.Rematch();

		Systems.Save.Save();

		if (Systems.OptionsData.ExhibitionMode)
		{
			StartMatch();
		}
		else if(Systems.Net.IsOwner)
		{
			PhotonNetwork.LoadLevel("SceneLobby");
		}
	}

	public void QuitMatchViaNetwork()
	{
		Systems.Save.Save();

		m_matchCompleteOption = eMatchCompleteOption.Quit;
		Reset();
		SystemPlayers.Reset();
		Systems.Main.OnSeenSplash();

		if (Systems.Game != null || Systems.Lobby != null)
		{
			PhotonNetwork.LoadLevel("SceneMenuMain");
		}
	}

	/// <summary>
	/// Only InProgress becomes Paused here, and only Paused becomes InProgress in ResumeMatchTimer,
	/// but the owner sends state either way.
	/// </summary>
	public void PauseMatchTimer()
	{
		if (m_state == eState.InProgress)
		{
			m_state = eState.Paused;
		}

		if (Systems.Net.IsOwner)
		{
			NetSendState();
		}
	}

	public void ResumeMatchTimer()
	{
		if (m_state == eState.Paused)
		{
			m_state = eState.InProgress;
		}

		if (Systems.Net.IsOwner)
		{
			NetSendState();
		}
	}

	/// <summary>
	/// Public rooms are always timed; otherwise the owner uses its own options and other clients
	/// use the room's mode.
	/// </summary>
	public eMatchMode GetMode()
	{
		if (Systems.Net.IsPublic)
		{
			return eMatchMode.Timed;
		}
		return Systems.Net.IsOwner ? Systems.OptionsData.MatchMode : m_netMatchMode;
	}

	public bool GetIsFirstRound()
	{
		return m_goals[0] == 0 && m_goals[1] == 0;
	}

	/// <summary>
	/// Returns the live array; Reset replaces it, so a reference kept across Reset stops following
	/// the score.
	/// </summary>
	public int[] GetGoals()
	{
		return m_goals;
	}

	public float GetTimeRemaining()
	{
		return GetTimeLimit() - m_matchTimer;
	}

	/// <summary>
	/// E.g. with a 300 second limit and 30 seconds of bonus time, bonus time starts after 270
	/// seconds.
	/// </summary>
	public bool GetInBonusTime()
	{
		return m_matchTimer > GetTimeLimit() - Constants.Get.m_matchBonusTime;
	}

	public eState GetMatchState()
	{
		return m_state;
	}

	public eResult GetResult()
	{
		return m_matchResult;
	}
	
	public eMatchCompleteOption GetMatchCompleteOption()
	{
		return m_matchCompleteOption;
	}

	/// <summary>
	/// Options and room value are in minutes: an owner limit of 5 gives 300 seconds, a non-owner
	/// with the default value 4 gives 240.
	/// </summary>
	public float GetTimeLimit()
	{
		if(Systems.Net.IsPublic)
		{
			return Constants.Get.m_publicMatchTimeLimit;
		}

		return (Systems.Net.IsOwner ? Systems.OptionsData.MatchModeTimeLimit : m_netMatchModeValue) * 60.0f;
	}

	private float GetGoalLimit()
	{
		return Systems.Net.IsOwner ? Systems.OptionsData.MatchModeGoalLimit : m_netMatchModeValue;
	}

	public float GetMatchTimer()
	{
		return m_matchTimer;
	}

	public bool GetMatchComplete()
	{
		return GetMatchState() >= eState.Complete;
	}

	// Not valid for games that end with a sudden death goal
	public int GetWinningTeam()
	{
		// In progress, the leader by goals wins and a tie gives -1; otherwise the result decides,
		// with Draw or None giving -1.
		if (m_state == eState.InProgress)
		{
			if (m_goals[0] > m_goals[1])
				return 0;
			else if (m_goals[1] > m_goals[0])
				return 1;
		}
		else
		{
			if (m_matchResult == eResult.TeamA || m_matchResult == eResult.TeamBForfeit)
				return 0;
			if (m_matchResult == eResult.TeamB || m_matchResult == eResult.TeamAForfeit)
				return 1;
		}

		return -1;
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Match Events
	public void OnGoal(int team)
	{
		// Only the owner increments the score; other clients get counts from RfcMatchSync, so
		// their goal callbacks run before the new count arrives.
		m_lastTeamToScore = team;

		if (Systems.Net.IsOwner)
		{
			m_goals[team]++;
		}

		if (CallbackOnGoal != null)
		{
			CallbackOnGoal(team);
		}

		if (Systems.Net.IsOwner)
		{
			bool endMatch = false;
			// In timed mode any goal during bonus time ends the match; otherwise reaching the
			// limit does, e.g. a limit of 3 ends it on a team's third goal.
			if (GetMode() == eMatchMode.Timed)
			{
				endMatch = GetInBonusTime();
			}
			else
			{
				endMatch = m_goals[team] >= GetGoalLimit();
			}
	
			if (endMatch)
			{
				EndMatch();
			}
			else
			{
				NetSendState();
			}	
		}
	}

	public void RegisterMatchCompleteCallback(Action onWin)
	{
		CallbackOnWin += onWin;
	}

	public void RegisterTimeUpCallback(Action onTimeUp)
	{
		CallbackOnTimeUp += onTimeUp;
	}

	public void OnNetPlayerJoin(PhotonPlayer player)
	{
		if (Systems.Net.IsOwner)
		{
			NetSendState();
		}
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region RFC
	public void RfcMatchSync(float time, byte state, byte goals0, byte goals1)
	{
		// EndMatch runs only on the change into Complete, so repeated snapshots don't fire the win
		// callback again. The result is worked out from the received goals, since the snapshot
		// carries none.
		m_matchTimer = time;
		eState oldState = m_state;
		m_state = (eState)state;
		m_goals[0] = goals0;
		m_goals[1] = goals1;

		if (oldState != m_state && m_state == eState.Complete)
		{
			EndMatch();
		}
	}

	/// <summary>
	/// Non-hosts get a prompt whose text depends on whether a game was running.
	/// </summary>
	public void RfcPartyQuitMatch()
	{
		Systems.Save.Save();

		m_matchCompleteOption = eMatchCompleteOption.Quit;
		Reset();
		Systems.Net.OnPartyQuitMatch();
		SystemPlayers.Reset();
		Systems.Main.OnSeenSplash();

		Systems.Save.Save();

		if (Systems.Net.PartyState != SystemNet.ePartyState.Host)
		{
			if (Systems.Game != null)
			{
				GuiPrompt.Show("Returned to Main Menu", "Your party leader left the match");
			}
			else
			{
				GuiPrompt.Show("Returned to Main Menu", "Your party leader returned to the main menu");
			}
		}

		PhotonNetwork.LoadLevel("SceneMenuMain");
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Events
	public void SyncMechParts(Mech mech, GameObject[] optionalParts)
	{
		// The owner builds each team's mask once per match, setting bit i for each active optional
		// part i; null entries stay unset. Masks are published only once both teams are built.
		// After that, and on non-owners once a mask has arrived, the stored mask is applied to the
		// mech instead.
		int team = mech.GetTeam();

		// New match, calculate for the first time
		if (!m_initialisedMechRandomParts[team] && Systems.Net.IsOwner)
		{
			m_mechRandomParts[team] = new BigBadBitMask();
			for (int partsIndex = 0; partsIndex < optionalParts.Length; partsIndex++)
			{
				GameObject part = optionalParts[partsIndex];

				if (part == null)
				{
					Debug.LogError("Null optional part in mech, update mech parts");
					continue;
				}

				if (part != null && part.activeSelf)
				{
					m_mechRandomParts[team].SetAt(partsIndex, true);
				}
			}
			m_initialisedMechRandomParts[team] = true;

			// Send network updates if teams are initialised
			if (m_initialisedMechRandomParts[0] && m_initialisedMechRandomParts[1])
			{
				NetSendMechParts();
			}
		}
		else if (m_initialisedMechRandomParts[team])
		{
			// Update mech
			mech.SetRandomParts(m_mechRandomParts[team]);
		}
	}

	public int GetLastTeamToScore()
	{
		return m_lastTeamToScore;
	}

	public void OnOwnGoal(int team)
	{
		if (CallbackOnOwnGoal != null)
		{
			CallbackOnOwnGoal(team);
		}
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region MonoBehaviour
	void Awake()
	{
		// Opening an arena scene directly starts the match here.
		SetSingleton();

		DontDestroyOnLoad(this);

		m_arenaIndex = new ShuffledIndex(Constants.Get.m_arenas.Count);

		if (!m_matchStarted && SystemMain.GetIsGameScene())
		{
			OnMatchStarted();
		}
	}

	void Update()
	{
		// Debugging
		if (SystemDebug.GetEnabled() && Input.GetKey(KeyCode.BackQuote) && Input.GetKey(KeyCode.T))
		{
			// Debug keys move the timer 30 seconds per second, backwards with Shift held.
			if (Input.GetKey(KeyCode.LeftShift))
			{
				m_matchTimer -= 30.0f * Time.deltaTime;
			}
			else
			{
				m_matchTimer += 30.0f * Time.deltaTime;
			}
		}

		if (Systems.OptionsData.ExhibitionMode || Application.isEditor)
		{
			if(Input.GetKeyDown(KeyCode.F5))
			{
				// In a tested game scene the scene reloads with part masks cleared so they are
				// built again.
				if (SystemMain.GetTestingGameScene())
				{
					m_initialisedMechRandomParts = new bool[2];
					PhotonNetwork.LoadLevel(SceneManager.GetActiveScene().name);
				}
				else
				{
					PhotonNetwork.LoadLevel("SceneLoad");
				}
			}

			if (Input.GetKeyDown(KeyCode.F10))
			{
				Rematch();
			}
		}
	}

	void FixedUpdate()
	{
		SyncMechPartsOnUpdate();

		// Every client runs the timer while InProgress; the owner's snapshots correct it.
		if (m_state == eState.InProgress)
		{
			m_matchTimer += Time.fixedDeltaTime;

			// Time-up waits while the ball may still score: it ends only with no ball, a held
			// ball, or one that has hit the ground or its own mech since it was held, and the
			// timer keeps running meanwhile.
			if (GetMode() == eMatchMode.Timed && m_matchTimer > GetTimeLimit())
			{
				// Check we're not currently scoring a goal
				Ball ball = SystemGame.GetBall();
				if (ball == null || ball.GetHeld() || ball.GetHitGroundSinceHeld() || ball.GetHitOwnMechSinceHeld())
				{
					EndMatch();
					SystemAudio.Play(Constants.Get.m_soundMatchOver);
					if (CallbackOnTimeUp != null)
					{
						CallbackOnTimeUp();
					}
				}
			}
			else
			{
				// Sync each time tick
				if (Utils.GetTimeIncrementPassed(1.112f) && Systems.Net.IsOwner)
				{
					// Owner snapshots go out when the helper reports another 1.112 step has
					// passed.
					NetSendState();
				}

				// Forfeit detection
				if (!m_teamsEverHadPlayers && SystemPlayers.GetTeamCount(0) > 0 && SystemPlayers.GetTeamCount(1) > 0)
				{
					m_teamsEverHadPlayers = true;
				}

				// If team 0 is empty the result is TeamAForfeit, even when team 1 is empty too.
				if (m_teamsEverHadPlayers && (SystemPlayers.GetTeamCount(0) == 0 || SystemPlayers.GetTeamCount(1) == 0))
				{
					EndMatch(SystemPlayers.GetTeamCount(0) == 0 ? eResult.TeamAForfeit : eResult.TeamBForfeit);
					SystemAudio.Play(Constants.Get.m_soundMatchOver);

					if (CallbackOnForfeit != null)
					{
						CallbackOnForfeit();
					}
				}
			}
		}
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Private
	private void OnMatchStarted()
	{
		// Finding the arena by active scene name keeps the index right however the scene was
		// loaded. Other clients keep their state until a snapshot arrives.
		m_matchStarted = true;

		int arenaIndex = Constants.Get.m_arenas.FindIndex(item => item.m_sceneName == SceneManager.GetActiveScene().name);
		if (arenaIndex >= 0)
		{
			m_arenaIndex.SetCurrent(arenaIndex);
		}
		else
		{
			Debug.LogWarning("Arena Data not found");
		}

		if (Systems.Net.IsOwner)
		{
			m_state = eState.Paused;

			NetSendStartMatch();
		}

		if(CallbackOnStart != null)
		{
			CallbackOnStart();
		}
	}

	/// <summary>
	/// Clears per-match state, including part masks, but not m_lastTeamToScore or the arena index.
	/// </summary>
	private void Reset()
	{
		m_matchStarted = false;
		m_state = eState.New;
		m_matchResult = eResult.None;
		m_goals = new int[2] { 0, 0 };
		m_matchTimer = 0.0f;
		m_teamsEverHadPlayers = false;

		for (int team = 0; team < 2; team++)
		{
			m_initialisedMechRandomParts[team] = false;
			m_mechRandomParts[team] = null;
		}
	}

	/// <summary>
	/// A given result such as a forfeit is kept; otherwise goals decide between TeamA, TeamB and
	/// Draw.
	/// </summary>
	private void EndMatch(eResult result = eResult.None)
	{
		m_state = eState.Complete;
		m_matchResult = result;

		// Work out winner
		if (m_matchResult == eResult.None)
		{
			if (m_goals[0] > m_goals[1])
			{
				m_matchResult = eResult.TeamA;
			}
			else if (m_goals[0] < m_goals[1])
			{
				m_matchResult = eResult.TeamB;
			}
			else
			{
				m_matchResult = eResult.Draw;
			}
		}

		// Send network state
		if (Systems.Net.IsOwner)
		{
			NetSendState();
		}

		if (CallbackOnWin != null)
		{
			CallbackOnWin();
		}

		// Unready all players
		SystemPlayers.SetAllUnready();
	}

	private void NetSendStartMatch()
	{
		if (Systems.Net.IsOwner)
		{
			Room room = PhotonNetwork.room;
			ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
			// Sent as bytes, so mode and value must lie in 0..255.
			prop.Add(ROOM_PROP_MATCHMODE, (byte)GetMode());
			prop.Add(ROOM_PROP_MATCHMODEVALUE, (byte)Systems.OptionsData.MatchModeValue);
			room.SetCustomProperties(prop);
		}
	}

	private void NetSendState()
	{
		// Order must match RfcMatchSync: timer, state, team 0 goals, team 1 goals; goals are sent
		// as bytes.
		Systems.Net.SendGlobalEventCached(eNetEvent.MatchSync, ReceiverGroup.Others, new object[] { m_matchTimer, (byte)m_state, (byte)m_goals[0], (byte)m_goals[1] });
	}

	private void NetSendPartyQuitMatch()
	{
		// Only other room players listed as lobby members get the event.
		var partyMemberIds = SystemSteam.GetLobbyPlayerIds();
		foreach (var plr in PhotonNetwork.otherPlayers)
		{
			if (Array.Exists(partyMemberIds, item => item == plr.UserId))
			{
				Systems.Net.SendGlobalEventViaServer(eNetEvent.PartyQuitMatch, plr);
			}
		}

		Systems.Steam.OnPartyQuitMatch();
		Systems.Net.SendGlobalEventViaServer(eNetEvent.PartyQuitMatch, PhotonNetwork.player);
	}

	private void NetSendMechParts()
	{
		if (Systems.Net.IsOwner)
		{
			Room room = PhotonNetwork.room;
			ExitGames.Client.Photon.Hashtable prop = new ExitGames.Client.Photon.Hashtable();
			prop.Add(ROOM_PROP_MECH_RANDOM_PARTS[0], m_mechRandomParts[0].m_masks);
			prop.Add(ROOM_PROP_MECH_RANDOM_PARTS[1], m_mechRandomParts[1].m_masks);
			
			room.SetCustomProperties(prop);
		}
	}

	private void SyncMechPartsOnUpdate(bool forceUpdate = false)
	{
		// Only non-owners can receive updates
		if (Systems.Net.IsOwner || PhotonNetwork.room == null)
			return;

		// Polls the full room properties each fixed step; without a forced update only teams with
		// no mask are filled.
		NetUpdateMechParts(PhotonNetwork.room.CustomProperties, false);
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////
	#region Photon
	public void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
	{
		// Owners write these properties, so they ignore changes to them.
		if (Systems.Net.IsOwner)
			return;

		NetUpdateMechParts(propertiesThatChanged, true);

		object valueObj;
		if (propertiesThatChanged.TryGetValue(ROOM_PROP_MATCHMODE, out valueObj))
		{
			m_netMatchMode = (eMatchMode)(byte)valueObj;
		}

		if (propertiesThatChanged.TryGetValue(ROOM_PROP_MATCHMODEVALUE, out valueObj))
		{
			m_netMatchModeValue = (byte)valueObj;
		}
	}

	public void NetUpdateMechParts(ExitGames.Client.Photon.Hashtable propertiesThatChanged, bool forceUpdate)
	{
		if (Systems.Net.IsOwner)
			return;

		for (int team = 0; team < 2; ++team)
		{
			// A property change overwrites an existing mask; polling only fills empty ones. A
			// running game takes the mask at once, otherwise SyncMechParts applies it later.
			if (forceUpdate || !m_initialisedMechRandomParts[team])
			{
				object value;

				if (propertiesThatChanged.TryGetValue(ROOM_PROP_MECH_RANDOM_PARTS[team], out value))
				{
					m_mechRandomParts[team] = new BigBadBitMask(value as int[]);
					m_initialisedMechRandomParts[team] = true;

					// If the game is loaded, update mechs immediately
					if (SystemGame.GetValid() && SystemGame.GetMech(team) != null)
					{
						SystemGame.GetMech(team).SetRandomParts(m_mechRandomParts[team]);
					}
				}
			}
		}
	}
	#endregion
}
