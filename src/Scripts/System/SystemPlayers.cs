using InControl;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Top level system to manage all Player data/state from online->offline
/// </summary>
public class SystemPlayers : Singleton<SystemPlayers>
{
	public Action<PlayerData> CallbackPlayerAdded;
	public Action<PlayerData> CallbackPlayerRemoved;
	public Action CallbackPlayerNamesChanged;

	public static void Reset()
	{
		if (Singleton<SystemPlayers>.m_instance == null)
		{
			//not created yet
			return;
		}
		Singleton<SystemPlayers>.m_instance.ResetInternal();
	}

	public static void SetAllUnready()
	{
		foreach (PlayerData p in Singleton<SystemPlayers>.m_instance.m_players)
		{
			p.SetReady(false);
		}
	}

	public static void Rematch()
	{
		foreach (PlayerData p in Singleton<SystemPlayers>.m_instance.m_players)
		{
			p.SetReady(true);
		}
	}

	public static int GetNumPlayers()
	{
		return Singleton<SystemPlayers>.m_instance.m_players.Count;
	}

	public static int GetNumLocalPlayers()
	{
		int num = 0;
		foreach (PlayerData i in Singleton<SystemPlayers>.m_instance.m_players)
		{
			if (i.GetLocal())
			{
				num++;
			}
		}
		return num;
	}

	public static int GetNumLocalPlayersInTeam(int team)
	{
		int num = 0;
		foreach (PlayerData i in Singleton<SystemPlayers>.m_instance.m_players)
		{
			if (i.GetLocal() && i.GetTeamId() == team)
			{
				num++;
			}
		}
		return num;
	}

	public static PlayerData GetPlayer(int id)
	{
		return (!Singleton<SystemPlayers>.m_instance.m_playerById.ContainsKey(id)) ? null : Singleton<SystemPlayers>.m_instance.m_playerById[id];
	}

	public static PlayerData GetPlayer(eInputDevice inputId)
	{
		return Singleton<SystemPlayers>.m_instance.m_players.Find((PlayerData item) => item.GetLocal() && item.GetInput().GetDeviceId() == inputId);
	}

	public static GameObject GetPlayerGameObject(int id)
	{
		return (!Singleton<SystemPlayers>.m_instance.m_playerById.ContainsKey(id)) ? null : Singleton<SystemPlayers>.m_instance.m_playerById[id].GetGameObject();
	}

	public static List<PlayerData> GetPlayers()
	{
		return Singleton<SystemPlayers>.m_instance.m_players;
	}

	public static int GetTeamCount(int teamId)
	{
		int num = 0;
		for (int i = 0; i < Singleton<SystemPlayers>.m_instance.m_players.Count; i++)
		{
			if (Singleton<SystemPlayers>.m_instance.m_players[i].GetTeamId() == teamId)
			{
				num++;
			}
		}
		return num;
	}

	#region Local Assignment

	public void UpdateAssignPlayersOnButtonPress()
	{
		bool flag = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXDashboardPlayer;
		for (int i = 0; i < SystemInput.GetPlayerInputs().Count; i++)
		{
			PlayerInput playerInput = SystemInput.GetPlayerInputs()[i];
			if (!this.GetInputsAssigned(playerInput, -1) && playerInput.ButtonA.WasPressed)
			{
				if (flag)
				{
					if (playerInput.GetDeviceId() >= eInputDevice.GenericController || !SystemInput.GetPlayerInputs().Exists((PlayerInput item) => item.GetDeviceId() < eInputDevice.GenericController && this.GetInputsAssigned(item, -1) && item.ButtonA.WasPressed))
					{
						this.AssignInput(i);
					}
				}
				else
				{
					this.AssignInput(i);
				}
			}
		}
	}

	public void UnassignPlayer(PlayerData data)
	{
		if (data == null)
		{
			Debug.LogError("UnassignPlayer on invalid player");
		}
		else
		{
			Systems.Net.SendGlobalPlayerEvent(eNetEvent.RemovePlayer, ReceiverGroup.All, new object[]
			{
				data.GetId()
			});
		}
	}

	public bool GetInputDown(eInputButton input, out PlayerData playerData)
	{
		foreach (PlayerData playerData2 in this.m_players)
		{
			if (playerData2 != null && playerData2.GetLocal())
			{
				if (playerData2.GetInput() != null)
				{
					if (playerData2.GetInput().GetPlayerAction(input).WasPressed)
					{
						playerData = playerData2;
						return true;
					}
				}
			}
		}
		playerData = null;
		return false;
	}

	public bool GetInputState(eInputButton input, out PlayerData playerData)
	{
		foreach (PlayerData playerData2 in this.m_players)
		{
			if (playerData2 != null && playerData2.GetLocal())
			{
				if (playerData2.GetInput() != null)
				{
					if (playerData2.GetInput().GetPlayerAction(input).IsPressed)
					{
						playerData = playerData2;
						return true;
					}
				}
			}
		}
		playerData = null;
		return false;
	}

	#endregion

	#region ExitGames

	public void OnNetworkPlayerDisconnected(int networkPlayerId)
	{
		for (int i = this.m_players.Count - 1; i >= 0; i--)
		{
			if (this.m_players[i].GetNetworkId() == networkPlayerId)
			{
				this.UnassignPlayer(this.m_players[i]);
			}
		}
	}

	public void OnNetworkDisconnected()
	{
		for (int i = this.m_players.Count - 1; i >= 0; i--)
		{
			if (!this.m_players[i].GetLocal())
			{
				this.UnassignPlayer(this.m_players[i]);
			}
		}
	}
	#endregion

	private void Awake()
	{
		this.SetSingleton();
		DontDestroyOnLoad(this);
	}

	#region Networking
	public void OnNetJoinedRoom()
	{
		if (!Systems.Net.IsOnline)
		{
			return;
		}
		foreach (PlayerData playerData in this.m_players)
		{
			if (playerData.GetId() >= SystemPlayers.NET_ID_START)
			{
				Debug.LogError("OnNetJoinedRoom: Player id has already been set over network to " + playerData.GetId());
			}
			if (playerData.GetLocal())
			{
				//request a player id from the master client, which hands out ids to all clients
				//this allows us to keep assignment consistent and handle race conditions between disconnect/reconnect etc
				Systems.Net.SendGlobalEvent(eNetEvent.RequestPlayerId, ReceiverGroup.MasterClient, new object[]
				{
					playerData.GetId(),
					PhotonNetwork.player.ID
				});
			}
		}
	}

	public void OnNetPlayerJoin(PhotonPlayer player)
	{
		foreach (PlayerData playerData in GetPlayers())
		{
			if (player.ID != playerData.GetNetworkId())
			{
				Systems.Net.SendGlobalEvent(eNetEvent.AssignPlayerId, player, new object[]
				{
					-1,
					playerData.GetId(),
					playerData.GetNetworkId()
				});
			}
		}
		foreach (PlayerData playerData2 in GetPlayers())
		{
			if (player.ID != playerData2.GetNetworkId())
			{
				Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerTeam, player, new object[]
				{
					playerData2.GetId(),
					playerData2.GetTeamId()
				});
				Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerReady, player, new object[]
				{
					playerData2.GetId(),
					playerData2.GetReady()
				});
				Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerParts, player, new object[]
				{
					playerData2.GetId(),
					playerData2.GetPlayerPartsByteArray(),
					SystemReplay.ConvertScale(playerData2.GetPlayerScale())
				});
			}
		}
	}

	public void NetRemovePlayer(int playerId)
	{
		PlayerData player = GetPlayer(playerId);
		if (player == null)
		{
			Debug.Log("Attempted to remove player that doesn't exist. Likely, they were removed by user before the assign id message came through. PlayerId: " + playerId);
			return;
		}
		if (Debug.isDebugBuild)
		{
			Debug.Log("Removed Player. PlayerId: " + playerId);
		}
		this.OnRemovePlayer(player);
	}

	public void NetRequestPlayerId(int localId, int networkPlayerId)
	{
		if (SystemPlayers.DEBUG_LOG)
		{
			Debug.Log("RfcRequestAssign");
		}
		int num = this.m_netPlayerIdMax += 1;
		Systems.Net.SendGlobalEvent(eNetEvent.AssignPlayerId, ReceiverGroup.All, new object[]
		{
			localId,
			num,
			networkPlayerId
		});
	}

	public void NetAssignPlayerId(int localId, int playerId, int networkId)
	{
		if (SystemPlayers.DEBUG_LOG)
		{
			Debug.Log("NetAssignPlayerId. playerId: #" + playerId + ", LocalId: #" + localId + ", networkId: #" + networkId);
		}
		if (this.m_playerById.ContainsKey(playerId))
		{
			Debug.LogWarning("Player with id #" + playerId + " already created! " + ("LocalId: #" + localId + ", networkId: #" + networkId));
			return;
		}
		if (playerId > this.m_netPlayerIdMax)
		{
			this.m_netPlayerIdMax = playerId;
		}
		bool flag = PhotonNetwork.player.ID == networkId;
		if (flag)
		{
			if (!this.m_playerById.ContainsKey(localId))
			{
				if (SystemPlayers.DEBUG_LOG)
				{
					Debug.Log("Couldn't find player with local id #" + localId + " in AssignPlayerId! Sending remove player event");
				}
				Systems.Net.SendGlobalEvent(eNetEvent.RemovePlayer, ReceiverGroup.Others, new object[]
				{
					playerId
				});
				return;
			}
			PlayerData playerData = this.m_playerById[localId];
			playerData.AssignNetworkId(playerId, networkId);
			this.m_playerById.Remove(localId);
			this.m_playerById.Add(playerId, playerData);
			Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerTeam, ReceiverGroup.Others, new object[]
			{
				playerId,
				playerData.GetTeamId()
			});
			Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerReady, ReceiverGroup.Others, new object[]
			{
				playerId,
				playerData.GetReady()
			});
			Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerParts, ReceiverGroup.Others, new object[]
			{
				playerId,
				playerData.GetPlayerPartsByteArray(),
				SystemReplay.ConvertScale(playerData.GetPlayerScale())
			});
		}
		else
		{
			if (this.m_playerById.ContainsKey(playerId))
			{
				Debug.LogError("Player with id #" + playerId + " already created!");
				return;
			}
			PlayerData playerData2 = this.CreatePlayerData(playerId);
			playerData2.AssignNetworkId(playerId, networkId);
			this.OnAddPlayer(playerData2);
			if (Debug.isDebugBuild)
			{
				Debug.Log("Added Player #" + playerId + " from network");
			}
		}
		this.UpdatePlayerNames();
	}

	public void NetSetPlayerTeam(int playerId, int teamId)
	{
		PlayerData player = GetPlayer(playerId);
		if (player != null)
		{
			player.NetSetTeam(teamId);
		}
	}

	public void NetSetPlayerReady(int playerId, bool ready)
	{
		PlayerData player = GetPlayer(playerId);
		if (player != null)
		{
			player.NetSetReady(ready);
		}
	}

	public void NetSetPlayerParts(int playerId, byte[] parts, short scale)
	{
		PlayerData player = GetPlayer(playerId);
		if (player != null)
		{
			player.NetSetPlayerParts(parts, scale);
		}
	}
	#endregion

	private void ResetInternal()
	{
		this.m_players.Clear();
		this.m_playerIdMax = SystemPlayers.LOCAL_ID_START;
		this.m_netPlayerIdMax = SystemPlayers.NET_ID_START;
		this.m_playerById.Clear();
	}

	private PlayerData CreatePlayerData(int playerId)
	{
		PlayerData playerData = new PlayerData();
		if (this.m_playerById.ContainsKey(playerId))
		{
			Debug.LogException(new Exception("CreatePlayerData with duplicate playerId "));
		}
		this.m_playerById.Add(playerId, playerData);
		this.m_players.Add(playerData);
		return playerData;
	}

	private void AssignInput(int playerInputId)
	{
		int num = this.m_playerIdMax = this.m_playerIdMax + 1;
		while (this.m_playerById.ContainsKey(num))
		{
			Debug.LogWarning("AssignInput: PlayerIdMax has invalid value");
			this.m_playerIdMax = (num = this.m_playerIdMax + 1);
		}
		PlayerData playerData = this.CreatePlayerData(num);
		PlayerInput playerInput = SystemInput.GetPlayerInputs()[playerInputId];
		playerData.AssignInput(num, playerInput, -1);
		if (Debug.isDebugBuild && playerInput.Device != null)
		{
			Debug.Log(string.Concat(new object[]
			{
				"Added Player ",
				num,
				" using ",
				playerInput.Device.Name
			}));
		}
		if (Systems.Net.IsOnline)
		{
			Systems.Net.SendGlobalEvent(eNetEvent.RequestPlayerId, ReceiverGroup.MasterClient, new object[]
			{
				num,
				PhotonNetwork.player.ID
			});
		}
		int homeTeam = Systems.Net.GetHomeTeam();
		if (homeTeam >= 0)
		{
			playerData.SetTeamId(homeTeam);
		}
		this.UpdatePlayerNames();
		this.OnAddPlayer(playerData);
	}

	private bool GetInputsAssigned(PlayerInput input, int sharedId = -1)
	{
		if (sharedId == -1)
		{
			return this.m_players.Exists((PlayerData item) => item.GetInput() != null && item.GetInput() == input && item.GetLocal());
		}
		return this.m_players.Exists((PlayerData item) => item.GetInput() != null && item.GetInput() == input && (item.GetSharedInputDeviceId() == sharedId || item.GetSharedInputDeviceId() == -1) && item.GetLocal());
	}

	private void OnAddPlayer(PlayerData data)
	{
		if (this.CallbackPlayerAdded != null)
		{
			this.CallbackPlayerAdded(data);
		}
	}

	private void OnRemovePlayer(PlayerData data)
	{
		data.Unassign();
		this.m_players.Remove(data);
		this.m_playerById.Remove(data.GetId());
		this.UpdatePlayerNames();
		if (this.CallbackPlayerRemoved != null)
		{
			this.CallbackPlayerRemoved(data);
		}
	}

	private void UpdatePlayerNames()
	{
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		Dictionary<int, int> dictionary2 = new Dictionary<int, int>();
		foreach (PlayerData playerData in this.m_players)
		{
			int key = -1;
			int num = 0;
			if (!playerData.GetLocal())
			{
				key = playerData.GetNetworkId();
			}
			if (!dictionary.TryGetValue(key, out num))
			{
				dictionary.Add(key, 0);
				dictionary2.Add(key, 0);
			}
			num++;
			dictionary[key] = num;
		}
		foreach (PlayerData playerData2 in this.m_players)
		{
			int key2 = -1;
			int num2 = 0;
			if (!playerData2.GetLocal())
			{
				key2 = playerData2.GetNetworkId();
			}
			num2 = dictionary2[key2] + 1;
			if (playerData2.GetLocal())
			{
				playerData2.SetName("P" + num2);
			}
			else if (dictionary[key2] <= 1)
			{
				playerData2.SetName(Systems.Net.GetPlayerName(key2));
			}
			else
			{
				playerData2.SetName(Systems.Net.GetPlayerName(key2) + " " + num2);
			}
			dictionary2[key2] = num2;
		}
		if (this.CallbackPlayerNamesChanged != null)
		{
			this.CallbackPlayerNamesChanged();
		}
	}

	private Dictionary<int, PlayerData> m_playerById = new Dictionary<int, PlayerData>();

	private List<PlayerData> m_players = new List<PlayerData>();

	private int m_playerIdMax = SystemPlayers.LOCAL_ID_START;

	private int m_netPlayerIdMax = SystemPlayers.NET_ID_START;

	private static readonly bool DEBUG_LOG = true;

	private static readonly int LOCAL_ID_START = -1;

	private static readonly int NET_ID_START = 1073741823;
}
