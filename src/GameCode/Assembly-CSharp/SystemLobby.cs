/*
 * Runs the lobby: it spawns local players over the network, works out each frame how close the
 * lobby is to starting, and hands off to the match. CreatePlayers sends a buffered RpcSpawnPlayer
 * for each local player that needs a body, and every client then instantiates it with the same
 * view ID. UpdateReady walks a fixed order of conditions to set m_readyState. Once the countdown
 * finishes, the state machine moves to EndWait, which wipes the screen and then sets End. On End
 * the owner reads the arena from the wheel's rotation and starts the match.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PowerTools;
public class SystemLobby : Singleton<SystemLobby>
{
	/// <summary>
	/// Order matters: Update, UpdateReady and CoroutineCrushPlayer compare these values with &lt;
	/// and &lt;=, so anything below ReadyTimer resets the countdown.
	/// </summary>
	public enum eReadyState
	{
		NotEnoughLocalPlayers,
		SearchingForOpponent,
		WaitingForFriends,
		WaitingForNetPlayers,
		ChoosingTeams,
		WaitingForReadyButton,
		ReadyTimer,
		Ready
	}
	
	/// <summary>
	/// Order matters: CoroutineCrushPlayer only unassigns players while the state is below EndWait.
	/// </summary>
	private enum eState
	{
		None,
		Start,
		EndWait,
		End
	}
	
	[SerializeField]
	private GameObject m_prefabPlayer;
	[SerializeField]
	private Vector2 m_playerSpawnPositionMin = Vector2.zero;
	[SerializeField]
	private Vector2 m_playerSpawnPositionMax = Vector2.zero;
	[SerializeField]
	private float m_playerSpawnSpeed = 20f;
	[SerializeField]
	private float m_playerSpawnAngleMin = -90f;
	[SerializeField]
	private float m_playerSpawnAngleMax = -20f;
	[SerializeField]
	private float m_playerSpawnFirstOffset = 3f;
	[SerializeField]
	private float m_playerSpawnOffset = 1f;
	[SerializeField]
	private float m_playerSpawnHeight;
	[SerializeField]
	private float m_readyWaitTime = 3f;
	[SerializeField]
	private Transform m_arenaSelectWheel;
	[SerializeField]
	private GameObject[] m_teamSelectObjects;
	[SerializeField]
	private Animator[] m_teamSelectAnims;
	[SerializeField]
	private GameObject m_prefabPipeSpawnEffect;
	[SerializeField]
	private SpriteAnim m_crusher;
	[SerializeField]
	private AnimationClip m_animCrusher;
	private CameraGame m_cameraGame;
	private Camera m_cameraGui;
	private LevelControls m_levelControls;
	private int m_arenaId = -1;
	private AudioSource m_audioSourceAmbient;
	private StateMachine m_states;
	private SystemLobby.eReadyState m_readyState;
	private PhotonView m_net;
	private float m_readyTimer;
	private bool m_localPlayerReady;
	private bool m_localPlayerReadyFirstTime = true;
	private bool m_crushing;

	public static CameraGame GetCameraGame()
	{
		return m_instance.m_cameraGame;
	}
	
	public static Camera GetCameraGUI()
	{
		return m_instance.m_cameraGui;
	}
	
	public static LevelControls GetLevelControls()
	{
		return m_instance.m_levelControls;
	}
	
	public SystemLobby.eReadyState GetReadyState()
	{
		return this.m_readyState;
	}
	
	/// <summary>
	/// Seconds left in the countdown. For example, a wait of 3 with 1.2 elapsed gives 1.8.
	/// </summary>
	public float GetCountdownTimer()
	{
		return this.m_readyWaitTime - this.m_readyTimer;
	}
	
	public void CrushPlayer(PlayerData playerData)
	{
		base.StartCoroutine(this.CoroutineCrushPlayer(playerData));
	}
	
	protected void Awake()
	{
		base.SetSingleton();
		this.m_net = base.GetComponent<PhotonView>();
		// Takes the first camera with a CameraGame as the game camera and the first camera without
		// one as the GUI camera.
		UnityEngine.Camera[] allCameras = Camera.allCameras;
		for (int i = 0; i < allCameras.Length; i++)
		{
			if (this.m_cameraGame == null)
			{
				this.m_cameraGame = allCameras[i].GetComponent<CameraGame>();
			}
			if (this.m_cameraGui == null && allCameras[i].GetComponent<CameraGame>() == null)
			{
				this.m_cameraGui = allCameras[i];
			}
		}
		this.m_levelControls = UnityEngine.Object.FindObjectOfType<LevelControls>();
		// Repeats the game-camera search and only replaces the loop's result when a CameraGame
		// camera exists.
		UnityEngine.Camera camera = System.Array.Find<UnityEngine.Camera>(Camera.allCameras, (UnityEngine.Camera cam) => cam.GetComponent<CameraGame>() != null);
		if (camera != null)
		{
			this.m_cameraGame = camera.GetComponent<CameraGame>();
		}
		this.m_states = base.GetComponent<StateMachine>();
		// Callbacks are registered here so they are in place before any state change.
		this.m_states.RegisterEnterCallback(new System.Action<string, string>(this.OnEnterState));
		this.m_states.RegisterUpdateCallback(new System.Action<string>(this.OnUpdateState));
		this.m_localPlayerReadyFirstTime = true;
		SystemSteam.SetDontAllowJoin(false);
	}
	
	protected void Start()
	{
		GuiWipe.WipeOut(true, null);
		this.CreatePlayers();
		this.m_audioSourceAmbient = SystemAudio.Play(Singleton<Constants>.Get.m_soundAmbient);
		GameObject[] teamSelectObjects = this.m_teamSelectObjects;
		for (int i = 0; i < teamSelectObjects.Length; i++)
		{
			GameObject teamSelectObject = teamSelectObjects[i];
			// Team-select props are hidden in public games, and their animators are frozen as
			// well.
			teamSelectObject.SetActive(!Systems.Net.IsPublic);
		}
		if (Systems.Net.IsPublic)
		{
			Animator[] teamSelectAnims = this.m_teamSelectAnims;
			for (int j = 0; j < teamSelectAnims.Length; j++)
			{
				Animator animator = teamSelectAnims[j];
				animator.speed = 0f;
			}
		}
	}
	
	protected void OnDestroy()
	{
		// The singletons are checked first because they may no longer be valid during teardown.
		if (Singleton<SystemPool>.GetValid())
		{
			SystemPool.OnGameLevelDeload();
		}
		if (SingletonAuto<SystemAudio>.GetValid())
		{
			SystemAudio.Stop(this.m_audioSourceAmbient, 0.2f);
		}
	}
	
	protected void Update()
	{
		// Players can join and be spawned only until the lobby is Ready and the state machine has
		// not reached End.
		if (this.m_readyState < SystemLobby.eReadyState.Ready && this.m_states.GetState() < this.m_states.GetStateIndex("End"))
		{
			Singleton<SystemPlayers>.Get.UpdateAssignPlayersOnButtonPress();
			this.CreatePlayers();
		}
		// Once Ready is reached, UpdateReady stops running, so the state stays Ready.
		if (this.m_readyState <= SystemLobby.eReadyState.ReadyTimer)
		{
			this.UpdateReady();
		}
		if (Systems.Gui.GetGameHasFocus())
		{
			bool pause = Input.GetKeyDown(KeyCode.Escape);
			if (!Systems.OptionsData.ExhibitionMode)
			{
				// Escape always pauses, but the mapped pause button is ignored in exhibition mode.
				pause = (pause || SystemInput.GetMenuInputDown(eInputButton.MenuPause));
			}
			if (pause)
			{
				Systems.Gui.ShowPauseIfPossible();
			}
		}
	}
	
	/// <summary>
	/// The ready flag is true only when a local player exists, every local player has a team, and
	/// no party is still joining. The checks below run in priority order, and the first failing
	/// check sets the state.
	/// </summary>
	private void UpdateReady()
	{
		bool hasLocalPlayer = false;
		bool teamSelected = true;
		bool teamIdValid = true;
		bool teamLeftHasPlayers = false;
		bool teamRightHasPlayers = false;
		bool controlMechanicallyOn = this.m_levelControls.GetControlMechanicallyOn(eControl.LevelA);
		bool waitingForPartyToJoin = Systems.Net.GetWaitingForPartyToJoin();
		foreach (PlayerData player in SystemPlayers.GetPlayers())
		{
			if (player.GetLocal())
			{
				hasLocalPlayer = true;
				if (player.GetTeamId() < 0)
				{
					teamIdValid = false;
				}
			}
			if (player.GetTeamId() == 0)
			{
				teamLeftHasPlayers = true;
			}
			if (player.GetTeamId() == 1)
			{
				teamRightHasPlayers = true;
			}
		}
		if (!hasLocalPlayer || !teamIdValid || waitingForPartyToJoin)
		{
			teamSelected = false;
		}
		// The flag is sent to the network only when it changes, plus once on the first call.
		if (teamSelected != this.m_localPlayerReady || this.m_localPlayerReadyFirstTime)
		{
			this.m_localPlayerReadyFirstTime = false;
			this.m_localPlayerReady = teamSelected;
			Systems.Net.SetPlayerReady(teamSelected);
		}
		// Offline play needs at least two players; online play needs just one local player.
		if (!hasLocalPlayer || (SystemPlayers.GetNumPlayers() < 2 && !Systems.Net.IsOnline))
		{
			this.m_readyState = SystemLobby.eReadyState.NotEnoughLocalPlayers;
		}
		else
		{
			if (Systems.Net.GetSearchingForOpponent())
			{
				this.m_readyState = SystemLobby.eReadyState.SearchingForOpponent;
			}
			else
			{
				if (waitingForPartyToJoin)
				{
					this.m_readyState = SystemLobby.eReadyState.WaitingForFriends;
				}
				else
				{
					bool isPublic = Systems.Net.IsPublic;
					// Both team 0 and team 1 must hold at least one player, local or remote.
					// Public games skip this check.
					bool teamsChosen = teamIdValid && teamLeftHasPlayers && teamRightHasPlayers;
					if (!isPublic && !teamsChosen)
					{
						this.m_readyState = SystemLobby.eReadyState.ChoosingTeams;
					}
					else
					{
						if (Systems.Net.IsOnline && !Systems.Net.GetAllPlayersReady())
						{
							this.m_readyState = SystemLobby.eReadyState.WaitingForNetPlayers;
						}
						else
						{
							if (!controlMechanicallyOn)
							{
								this.m_readyState = SystemLobby.eReadyState.WaitingForReadyButton;
							}
							else
							{
								// Time accumulates only while the LevelA control is mechanically
								// on. With a wait of 3, this is about 180 frames at 60 fps.
								if (this.m_readyTimer < this.m_readyWaitTime)
								{
									this.m_readyTimer += Time.deltaTime;
									this.m_readyState = SystemLobby.eReadyState.ReadyTimer;
								}
								else
								{
									this.m_readyState = SystemLobby.eReadyState.Ready;
									// This sets EndWait directly on the state machine, not through
									// the owner-only SetState wrapper.
									this.m_states.SetState<SystemLobby.eState>(SystemLobby.eState.EndWait);
								}
							}
						}
					}
				}
			}
		}
		// Falling back below ReadyTimer, for example when the switch is turned off, restarts the
		// countdown from zero.
		if (this.m_readyState < SystemLobby.eReadyState.ReadyTimer)
		{
			this.m_readyTimer = 0f;
		}
	}
	
	private void OnEnterState(string oldState, string newState)
	{
		SystemLobby.eState state = this.m_states.GetState<SystemLobby.eState>();
		if (state != SystemLobby.eState.EndWait)
		{
			if (state == SystemLobby.eState.End)
			{
				if (Systems.Net.IsOwner)
				{
					// The arena stays -1 unless a sector matches.
					this.m_arenaId = -1;
					int count = Singleton<Constants>.Get.m_arenas.Count;
					// The wheel has one extra sector, and sector i maps to arena i - 1, so sector
					// 0 yields -1. For example, 3 arenas give 4 sectors of 90 degrees. The
					// half-sector offset measures from the middle of a sector.
					float sectorAngle = 360f / (float)(count + 1);
					float directionAngle = this.m_arenaSelectWheel.eulerAngles.z + sectorAngle * 0.5f;
					for (int i = 0; i < count + 1; i++)
					{
						if (Utils.IsWithinAngle(directionAngle, -i * sectorAngle, (-i + 1) * sectorAngle))
						{
							this.m_arenaId = i - 1;
							Debug.Log("ArenaId: " + this.m_arenaId);
							break;
						}
					}
					// The master client removes every player's buffered RPCs, including the
					// AllBuffered RpcSpawnPlayer calls, so they are not replayed after the match
					// starts.
					if (PhotonNetwork.isMasterClient)
					{
						PhotonPlayer[] playerList = PhotonNetwork.playerList;
						for (int j = 0; j < playerList.Length; j++)
						{
							PhotonPlayer photonPlayer = playerList[j];
							if (photonPlayer != null)
							{
								PhotonNetwork.RemoveRPCs(photonPlayer);
							}
						}
					}
					Systems.Match.StartMatch(this.m_arenaId);
				}
			}
		}
		else
		{
			// After the wipe completes, OnWipeOutComplete moves the machine to End, and the LevelC
			// and LevelD switches are turned off.
			GuiWipe.WipeIn(false, new System.Action(this.OnWipeOutComplete));
			if (this.m_levelControls.GetControlVisuallyOn(eControl.LevelC))
			{
				this.m_levelControls.GetControl(eControl.LevelC).ToggleSwitch(false);
			}
			if (this.m_levelControls.GetControlVisuallyOn(eControl.LevelD))
			{
				this.m_levelControls.GetControl(eControl.LevelD).ToggleSwitch(false);
			}
		}
	}
	
	private void OnUpdateState(string state)
	{
		SystemLobby.eState currentState = this.m_states.GetState<SystemLobby.eState>();
		if (currentState != SystemLobby.eState.Start)
		{
			if (currentState == SystemLobby.eState.EndWait)
			{
			}
		}
	}
	
	private void OnWipeOutComplete()
	{
		this.SetState(SystemLobby.eState.End);
	}
	
	private void CreatePlayers()
	{
		// A client that does not own the lobby view waits 0.2 s after level load before spawning.
		bool tooEarlyForClient = !this.m_net.isMine && Time.timeSinceLevelLoad < 0.2f;
		if (!tooEarlyForClient)
		{
			for (int i = 0; i < SystemPlayers.GetPlayers().Count; i++)
			{
				PlayerData playerData = SystemPlayers.GetPlayers()[i];
				if (playerData.GetNeedsGameObject() && playerData.GetLocal())
				{
					if (!playerData.GetReady())
					{
						playerData.SetReady(true);
					}
					if (playerData.GetPlayerParts().Count == 0)
					{
						playerData.SelectRandomBodyParts();
					}
					Player player = null;
					// In the editor when offline, an uninitialised Player already in the scene is
					// reused instead of spawning a new one.
					if (Application.isEditor && Systems.Net.IsOffline)
					{
						Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();
						player = System.Array.Find<Player>(players, (Player plr) => !plr.GetInitialised());
						if (player != null)
						{
							player.Initialise(playerData.GetId());
						}
					}
					if (player == null)
					{
						Vector2 playerSpawnVel = this.GetPlayerSpawnVel(playerData);
						playerData.OnCreatingGameObject();
						// The view ID is allocated here and sent in the RPC, so every client gives
						// the new player the same PhotonView ID. AllBuffered also delivers the
						// spawn to clients that join later.
						int photonViewId = PhotonNetwork.AllocateViewID();
						this.m_net.RPC("RpcSpawnPlayer", PhotonTargets.AllBuffered, new object[]
						{
							playerSpawnVel,
							playerData.GetId(),
							photonViewId
						});
						SystemDebug.Log("Sent RpcSpawnPlayer. player id: " + playerData.GetId() + ", photonViewId: " + photonViewId);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Only the owner changes state; on other clients this call does nothing.
	/// </summary>
	private void SetState(SystemLobby.eState state)
	{
		if (Systems.Net.IsOwner)
		{
			this.m_states.SetState<SystemLobby.eState>(state);
		}
	}
	
	private void SetState(string stateName)
	{
		if (Systems.Net.IsOwner)
		{
			this.m_states.SetState(stateName);
		}
	}
	
	private void OnQuit()
	{
		this.SetState(SystemLobby.eState.EndWait);
	}
	
	/// <summary>
	/// The index counts players earlier in the list on the same team, and a player with no team
	/// uses half the player count. For example, with offsets 3 and 1, the third team-1 player has
	/// index 2, giving x = 5; on team 0 this mirrors to -5.
	/// </summary>
	public Vector2 GetPlayerSpawnPosition(PlayerData playerData)
	{
		int index = 0;
		bool noTeam = playerData.GetTeamId() < 0;
		if (noTeam)
		{
			index = SystemPlayers.GetNumPlayers() / 2;
		}
		else
		{
			foreach (PlayerData other in SystemPlayers.GetPlayers())
			{
				if (other == playerData)
				{
					break;
				}
				if (other.GetTeam() == playerData.GetTeam())
				{
					index++;
				}
			}
		}
		float x = this.m_playerSpawnFirstOffset + (float)index * this.m_playerSpawnOffset;
		if (playerData.GetTeamId() == 0 || noTeam)
		{
			x = -x;
		}
		return new Vector2(x, this.m_playerSpawnHeight);
	}
	
	/// <summary>
	/// An index above 2 wraps to 0. Index 0, 1 and 2 give a ratio of 0.5, 0.75 and 1.0, mirrored
	/// for team 0, or for no team when the player count is even. With the default angles, index 1
	/// on team 1 gives -90 + 70 × 0.75 = -37.5 degrees. The ratio is then lerped into an angle that
	/// rotates a rightward speed vector.
	/// </summary>
	public Vector2 GetPlayerSpawnVel(PlayerData playerData)
	{
		float spread = 2f;
		int index = 0;
		bool noTeam = playerData.GetTeamId() < 0;
		if (noTeam)
		{
			index = SystemPlayers.GetNumPlayers() / 2;
		}
		else
		{
			foreach (PlayerData other in SystemPlayers.GetPlayers())
			{
				if (other == playerData)
				{
					break;
				}
				if (other.GetTeam() == playerData.GetTeam())
				{
					index++;
				}
			}
		}
		if ((float)index > spread)
		{
			index = 0;
		}
		float ratio = 0.5f + (float)index / spread * 0.5f;
		if (playerData.GetTeamId() == 0 || (noTeam && SystemPlayers.GetNumPlayers() % 2 == 0))
		{
			ratio = 1f - ratio;
		}
		float z = Mathf.Lerp(this.m_playerSpawnAngleMin, this.m_playerSpawnAngleMax, ratio);
		return Quaternion.Euler(0f, 0f, z) * (Vector2.right * this.m_playerSpawnSpeed);
	}
	
	private IEnumerator CoroutineCrushPlayer(PlayerData playerData)
	{
		// The crusher animation starts only when no crush is already running, but the sound plays
		// for every call.
		if (!this.m_crushing && this.m_crusher != null)
		{
			this.m_crusher.Play(this.m_animCrusher, 1f);
		}
		SystemAudio.Play("SoundLobbyCrusher", this.m_crusher != null ? this.m_crusher.transform : null);
		this.m_crushing = true;
		yield return new WaitForSeconds(Random.Range(0.01f, 0.16f));
		CameraGame.Get.GetComponent<ScreenShake2D>().Shake(1f);
		// Only local players are unassigned, and only while the lobby has not reached EndWait or
		// Ready.
		if (playerData != null && playerData.GetLocal() && this.m_states.GetState<SystemLobby.eState>() < SystemLobby.eState.EndWait && this.m_readyState < SystemLobby.eReadyState.Ready)
		{
			Singleton<SystemPlayers>.Get.UnassignPlayer(playerData);
		}
		yield return new WaitForSeconds(0.2f);
		// m_crushing clears 0.2 s after the shake, which lets the next crush replay the animation.
		this.m_crushing = false;
		yield break;
	}
	
	public void RespawnBall(Transform ball)
	{
		// The ball respawns midway between the two spawn positions, keeps its z, and gets a fixed
		// launch velocity of (4, -2).
		Vector2 position = Vector2.Lerp(this.m_playerSpawnPositionMax, this.m_playerSpawnPositionMin, 0.5f);
		ball.transform.position = position.WithZ(ball.transform.position.z);
		Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
		body.velocity = new Vector2(4f, -2f);
		if (this.m_prefabPipeSpawnEffect != null)
		{
			this.m_prefabPipeSpawnEffect.Spawn();
		}
		SystemAudio.Play("SoundLobbySpawn", ball);
	}
	
	[PunRPC]
	private void RpcSpawnPlayer(Vector2 vel, int playerId, int photonViewId)
	{
		// Ignores the spawn if this player already has a GameObject.
		if (SystemPlayers.GetPlayer(playerId) != null && SystemPlayers.GetPlayer(playerId).GetGameObject() != null)
		{
			Debug.LogWarning("Got duplicate RpcSpawnPlayer call. PlayerId: " + playerId + ", photonViewId: " + photonViewId);
			return;
		}
		// The spawn position is recovered from the velocity's angle, taken as a fraction between
		// the min and max angles. For example, -37.5 degrees with the defaults gives t = 52.5 / 70
		// = 0.75, which places the player 75% of the way from the max position toward the min.
		float t = Mathf.DeltaAngle(this.m_playerSpawnAngleMin, vel.GetDirectionAngle()) / Mathf.DeltaAngle(this.m_playerSpawnAngleMin, this.m_playerSpawnAngleMax);
		Vector2 position = Vector2.Lerp(this.m_playerSpawnPositionMax, this.m_playerSpawnPositionMin, t);
		GameObject playerObject = UnityEngine.Object.Instantiate<GameObject>(this.m_prefabPlayer, position.WithZ(0f), Quaternion.identity);
		// Assigning the sender's allocated ID links this instance to the same network object on
		// every client.
		playerObject.GetComponent<PhotonView>().viewID = photonViewId;
		Player player = playerObject.GetComponent<Player>();
		player.Initialise(playerId);
		player.SetSpawnVel(vel);
		if (this.m_prefabPipeSpawnEffect != null)
		{
			this.m_prefabPipeSpawnEffect.Spawn();
		}
		SystemAudio.Play("SoundLobbySpawn", player.transform);
	}
}
