using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PowerTools;
public class SystemLobby : Singleton<SystemLobby>
{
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
		SystemLobby instance = Singleton<SystemLobby>.m_instance;
		return instance.m_cameraGame;
	}
	
	public static Camera GetCameraGUI()
	{
		SystemLobby instance = Singleton<SystemLobby>.m_instance;
		return instance.m_cameraGui;
	}
	
	public static LevelControls GetLevelControls()
	{
		SystemLobby instance = Singleton<SystemLobby>.m_instance;
		return instance.m_levelControls;
	}
	
	public SystemLobby.eReadyState GetReadyState()
	{
		return this.m_readyState;
	}
	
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
		UnityEngine.Camera[] allCameras = Camera.allCameras;
		for (int i = 0; i < allCameras.Length; i++)
		{
			bool flag = this.m_cameraGame == null;
			if (flag)
			{
				this.m_cameraGame = allCameras[i].GetComponent<CameraGame>();
			}
			bool flag2 = this.m_cameraGui == null && allCameras[i].GetComponent<CameraGame>() == null;
			if (flag2)
			{
				this.m_cameraGui = allCameras[i];
			}
		}
		this.m_levelControls = UnityEngine.Object.FindObjectOfType<LevelControls>();
		UnityEngine.Camera camera = System.Array.Find<UnityEngine.Camera>(Camera.allCameras, (UnityEngine.Camera cam) => cam.GetComponent<CameraGame>() != null);
		bool flag3 = camera != null;
		if (flag3)
		{
			this.m_cameraGame = camera.GetComponent<CameraGame>();
		}
		this.m_states = base.GetComponent<StateMachine>();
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
			GameObject gameObject = teamSelectObjects[i];
			gameObject.SetActive(!Systems.Net.IsPublic);
		}
		bool isPublic = Systems.Net.IsPublic;
		if (isPublic)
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
		bool valid = Singleton<SystemPool>.GetValid();
		if (valid)
		{
			SystemPool.OnGameLevelDeload();
		}
		bool valid2 = SingletonAuto<SystemAudio>.GetValid();
		if (valid2)
		{
			SystemAudio.Stop(this.m_audioSourceAmbient, 0.2f);
		}
	}
	
	protected void Update()
	{
		bool flag = this.m_readyState < SystemLobby.eReadyState.Ready && this.m_states.GetState() < this.m_states.GetStateIndex("End");
		if (flag)
		{
			Singleton<SystemPlayers>.Get.UpdateAssignPlayersOnButtonPress();
			this.CreatePlayers();
		}
		bool flag2 = this.m_readyState <= SystemLobby.eReadyState.ReadyTimer;
		if (flag2)
		{
			this.UpdateReady();
		}
		bool focus = Systems.Gui.GetGameHasFocus();
		if (focus)
		{
			bool flag3 = Input.GetKeyDown(KeyCode.Escape);
			bool exhibitionMode = Systems.OptionsData.ExhibitionMode;
			if (!exhibitionMode)
			{
				flag3 = (flag3 || SystemInput.GetMenuInputDown(eInputButton.MenuPause));
			}
			bool flag4 = flag3;
			if (flag4)
			{
				Systems.Gui.ShowPauseIfPossible();
			}
		}
	}
	
	private void UpdateReady()
	{
		bool flag = false;
		bool teamSelected = true;
		bool teamIdValid = true;
		bool teamLeftHasPlayers = false;
		bool teamRightHasPlayers = false;
		bool controlMechanicallyOn = this.m_levelControls.GetControlMechanicallyOn(eControl.LevelA);
		bool waitingForPartyToJoin = Systems.Net.GetWaitingForPartyToJoin();
		foreach (PlayerData current in SystemPlayers.GetPlayers())
		{
			bool local = current.GetLocal();
			if (local)
			{
				flag = true;
				bool flag2 = current.GetTeamId() < 0;
				if (flag2)
				{
					teamIdValid = false;
				}
			}
			bool flag3 = current.GetTeamId() == 0;
			if (flag3)
			{
				teamLeftHasPlayers = true;
			}
			bool flag4 = current.GetTeamId() == 1;
			if (flag4)
			{
				teamRightHasPlayers = true;
			}
		}
		bool flag5 = !flag || !teamIdValid || waitingForPartyToJoin;
		if (flag5)
		{
			teamSelected = false;
		}
		bool flag6 = teamSelected != this.m_localPlayerReady || this.m_localPlayerReadyFirstTime;
		if (flag6)
		{
			this.m_localPlayerReadyFirstTime = false;
			this.m_localPlayerReady = teamSelected;
			Systems.Net.SetPlayerReady(teamSelected);
		}
		bool flag7 = !flag || (SystemPlayers.GetNumPlayers() < 2 && !Systems.Net.IsOnline);
		if (flag7)
		{
			this.m_readyState = SystemLobby.eReadyState.NotEnoughLocalPlayers;
		}
		else
		{
			bool searchingForOpponent = Systems.Net.GetSearchingForOpponent();
			if (searchingForOpponent)
			{
				this.m_readyState = SystemLobby.eReadyState.SearchingForOpponent;
			}
			else
			{
				bool flag8 = waitingForPartyToJoin;
				if (flag8)
				{
					this.m_readyState = SystemLobby.eReadyState.WaitingForFriends;
				}
				else
				{
					bool isPublic = Systems.Net.IsPublic;
					bool flag9 = teamIdValid && teamLeftHasPlayers && teamRightHasPlayers;
					if (!isPublic && !flag9)
					{
						this.m_readyState = SystemLobby.eReadyState.ChoosingTeams;
					}
					else
					{
						bool flag10 = Systems.Net.IsOnline && !Systems.Net.GetAllPlayersReady();
						if (flag10)
						{
							this.m_readyState = SystemLobby.eReadyState.WaitingForNetPlayers;
						}
						else
						{
							bool flag11 = !controlMechanicallyOn;
							if (flag11)
							{
								this.m_readyState = SystemLobby.eReadyState.WaitingForReadyButton;
							}
							else
							{
								bool flag12 = this.m_readyTimer < this.m_readyWaitTime;
								if (flag12)
								{
									this.m_readyTimer += Time.deltaTime;
									this.m_readyState = SystemLobby.eReadyState.ReadyTimer;
								}
								else
								{
									this.m_readyState = SystemLobby.eReadyState.Ready;
									this.m_states.SetState<SystemLobby.eState>(SystemLobby.eState.EndWait);
								}
							}
						}
					}
				}
			}
		}
		bool flag14 = this.m_readyState < SystemLobby.eReadyState.ReadyTimer;
		if (flag14)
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
				bool isOwner = Systems.Net.IsOwner;
				if (isOwner)
				{
					this.m_arenaId = -1;
					int count = Singleton<Constants>.Get.m_arenas.Count;
					float num = 360f / (float)(count + 1);
					float directionAngle = this.m_arenaSelectWheel.eulerAngles.z + num * 0.5f;
					for (int i = 0; i < count + 1; i++)
					{
						bool flag = Utils.IsWithinAngle(directionAngle, -i * num, (-i + 1) * num);
						if (flag)
						{
							this.m_arenaId = i - 1;
							Debug.Log("ArenaId: " + this.m_arenaId);
							break;
						}
					}
					bool isMasterClient = PhotonNetwork.isMasterClient;
					if (isMasterClient)
					{
						PhotonPlayer[] playerList = PhotonNetwork.playerList;
						for (int j = 0; j < playerList.Length; j++)
						{
							PhotonPlayer photonPlayer = playerList[j];
							bool flag2 = photonPlayer != null;
							if (flag2)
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
			GuiWipe.WipeIn(false, new System.Action(this.OnWipeOutComplete));
			bool controlCOn = this.m_levelControls.GetControlVisuallyOn(eControl.LevelC);
			if (controlCOn)
			{
				this.m_levelControls.GetControl(eControl.LevelC).ToggleSwitch(false);
			}
			bool controlDOn = this.m_levelControls.GetControlVisuallyOn(eControl.LevelD);
			if (controlDOn)
			{
				this.m_levelControls.GetControl(eControl.LevelD).ToggleSwitch(false);
			}
		}
	}
	
	private void OnUpdateState(string state)
	{
		SystemLobby.eState state2 = this.m_states.GetState<SystemLobby.eState>();
		if (state2 != SystemLobby.eState.Start)
		{
			if (state2 == SystemLobby.eState.EndWait)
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
		bool flag = !this.m_net.isMine && Time.timeSinceLevelLoad < 0.2f;
		if (!flag)
		{
			for (int i = 0; i < SystemPlayers.GetPlayers().Count; i++)
			{
				PlayerData playerData = SystemPlayers.GetPlayers()[i];
				bool flag2 = playerData.GetNeedsGameObject() && playerData.GetLocal();
				if (flag2)
				{
					bool flag3 = !playerData.GetReady();
					if (flag3)
					{
						playerData.SetReady(true);
					}
					bool flag4 = playerData.GetPlayerParts().Count == 0;
					if (flag4)
					{
						playerData.SelectRandomBodyParts();
					}
					Player player = null;
					bool flag5 = Application.isEditor && Systems.Net.IsOffline;
					if (flag5)
					{
						Player[] array = UnityEngine.Object.FindObjectsOfType<Player>();
						player = System.Array.Find<Player>(array, (Player plr) => !plr.GetInitialised());
						bool flag6 = player != null;
						if (flag6)
						{
							player.Initialise(playerData.GetId());
						}
					}
					bool flag7 = player == null;
					if (flag7)
					{
						Vector2 playerSpawnVel = this.GetPlayerSpawnVel(playerData);
						playerData.OnCreatingGameObject();
						int num = PhotonNetwork.AllocateViewID();
						this.m_net.RPC("RpcSpawnPlayer", PhotonTargets.AllBuffered, new object[]
						{
							playerSpawnVel,
							playerData.GetId(),
							num
						});
						SystemDebug.Log(string.Concat(new object[]
						{
							"Sent RpcSpawnPlayer. player id: ",
							playerData.GetId(),
							", photonViewId: ",
							num
						}));
					}
				}
			}
		}
	}
	
	private void SetState(SystemLobby.eState state)
	{
		bool isOwner = Systems.Net.IsOwner;
		if (isOwner)
		{
			this.m_states.SetState<SystemLobby.eState>(state);
		}
	}
	
	private void SetState(string stateName)
	{
		bool isOwner = Systems.Net.IsOwner;
		if (isOwner)
		{
			this.m_states.SetState(stateName);
		}
	}
	
	private void OnQuit()
	{
		this.SetState(SystemLobby.eState.EndWait);
	}
	
	public Vector2 GetPlayerSpawnPosition(PlayerData playerData)
	{
		int num = 0;
		bool flag = playerData.GetTeamId() < 0;
		if (flag)
		{
			num = SystemPlayers.GetNumPlayers() / 2;
		}
		else
		{
			foreach (PlayerData current in SystemPlayers.GetPlayers())
			{
				bool flag2 = current == playerData;
				if (flag2)
				{
					break;
				}
				bool flag3 = current.GetTeam() == playerData.GetTeam();
				if (flag3)
				{
					num++;
				}
			}
		}
		float num2 = this.m_playerSpawnFirstOffset + (float)num * this.m_playerSpawnOffset;
		bool flag4 = playerData.GetTeamId() == 0 || flag;
		if (flag4)
		{
			num2 = -num2;
		}
		return new Vector2(num2, this.m_playerSpawnHeight);
	}
	
	public Vector2 GetPlayerSpawnVel(PlayerData playerData)
	{
		float num = 2f;
		int num2 = 0;
		bool flag = playerData.GetTeamId() < 0;
		if (flag)
		{
			num2 = SystemPlayers.GetNumPlayers() / 2;
		}
		else
		{
			foreach (PlayerData current in SystemPlayers.GetPlayers())
			{
				bool flag2 = current == playerData;
				if (flag2)
				{
					break;
				}
				bool flag3 = current.GetTeam() == playerData.GetTeam();
				if (flag3)
				{
					num2++;
				}
			}
		}
		bool flag4 = (float)num2 > num;
		if (flag4)
		{
			num2 = 0;
		}
		float num3 = 0.5f + (float)num2 / num * 0.5f;
		bool flag5 = playerData.GetTeamId() == 0 || (flag && SystemPlayers.GetNumPlayers() % 2 == 0);
		if (flag5)
		{
			num3 = 1f - num3;
		}
		float z = Mathf.Lerp(this.m_playerSpawnAngleMin, this.m_playerSpawnAngleMax, num3);
		return Quaternion.Euler(0f, 0f, z) * (Vector2.right * this.m_playerSpawnSpeed);
	}
	
	private IEnumerator CoroutineCrushPlayer(PlayerData playerData)
	{
		bool crushing = this.m_crushing;
		if (!crushing && this.m_crusher != null)
		{
			this.m_crusher.Play(this.m_animCrusher, 1f);
		}
		SystemAudio.Play("SoundLobbyCrusher", this.m_crusher != null ? this.m_crusher.transform : null);
		this.m_crushing = true;
		yield return new WaitForSeconds(Random.Range(0.01f, 0.16f));
		CameraGame.Get.GetComponent<ScreenShake2D>().Shake(1f);
		bool flag = playerData != null && playerData.GetLocal() && this.m_states.GetState<SystemLobby.eState>() < SystemLobby.eState.EndWait && this.m_readyState < SystemLobby.eReadyState.Ready;
		if (flag)
		{
			Singleton<SystemPlayers>.Get.UnassignPlayer(playerData);
		}
		yield return new WaitForSeconds(0.2f);
		this.m_crushing = false;
		yield break;
	}
	
	public void RespawnBall(Transform ball)
	{
		Vector2 a = Vector2.Lerp(this.m_playerSpawnPositionMax, this.m_playerSpawnPositionMin, 0.5f);
		ball.transform.position = a.WithZ(ball.transform.position.z);
		Rigidbody2D component = ball.GetComponent<Rigidbody2D>();
		component.velocity = new Vector2(4f, -2f);
		bool flag = this.m_prefabPipeSpawnEffect != null;
		if (flag)
		{
			this.m_prefabPipeSpawnEffect.Spawn();
		}
		SystemAudio.Play("SoundLobbySpawn", ball);
	}
	
	[PunRPC]
	private void RpcSpawnPlayer(Vector2 vel, int playerId, int photonViewId)
	{
		bool flag = SystemPlayers.GetPlayer(playerId) != null && SystemPlayers.GetPlayer(playerId).GetGameObject() != null;
		if (flag)
		{
			Debug.LogWarning("Got duplicate RpcSpawnPlayer call. PlayerId: " + playerId + ", photonViewId: " + photonViewId);
			return;
		}
		float t = Mathf.DeltaAngle(this.m_playerSpawnAngleMin, vel.GetDirectionAngle()) / Mathf.DeltaAngle(this.m_playerSpawnAngleMin, this.m_playerSpawnAngleMax);
		Vector2 a = Vector2.Lerp(this.m_playerSpawnPositionMax, this.m_playerSpawnPositionMin, t);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_prefabPlayer, a.WithZ(0f), Quaternion.identity);
		gameObject.GetComponent<PhotonView>().viewID = photonViewId;
		Player component = gameObject.GetComponent<Player>();
		component.Initialise(playerId);
		component.SetSpawnVel(vel);
		bool flag2 = this.m_prefabPipeSpawnEffect != null;
		if (flag2)
		{
			this.m_prefabPipeSpawnEffect.Spawn();
		}
		SystemAudio.Play("SoundLobbySpawn", component.transform);
	}
}
