/*
 * Keeps the match roster: local players bound to input devices and remote players mirrored over
 * Photon, held in a list and an id-keyed dictionary that must stay in step. A local player gets
 * the next local id when an unassigned input presses A. When online, the master client hands out
 * ids above NET_ID_START, and NetAssignPlayerId on every client either rekeys its own entry or
 * creates a remote one. UnassignPlayer only broadcasts a removal, and NetRemovePlayer removes the
 * entry. Names are rebuilt after each add or remove, and callbacks report adds, removals and name
 * changes.
 */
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

	/// <summary>
	/// Does nothing before the singleton exists; otherwise clears both collections and restarts
	/// both id counters without firing any callbacks.
	/// </summary>
	public static void Reset()
	{
		if (m_instance == null)
		{
			//not created yet
			return;
		}
		m_instance.ResetInternal();
	}

	/// <summary>
	/// This and the static helpers below read m_instance directly, so they need the singleton to
	/// exist already.
	/// </summary>
	public static void SetAllUnready()
	{
		foreach (PlayerData p in m_instance.m_players)
		{
			p.SetReady(false);
		}
	}

	public static void Rematch()
	{
		foreach (PlayerData p in m_instance.m_players)
		{
			p.SetReady(true);
		}
	}

	public static int GetNumPlayers()
	{
		return m_instance.m_players.Count;
	}

	public static int GetNumLocalPlayers()
	{
		int count = 0;
		foreach (PlayerData player in m_instance.m_players)
		{
			if (player.GetLocal())
			{
				count++;
			}
		}
		return count;
	}

	public static int GetNumLocalPlayersInTeam(int team)
	{
		int count = 0;
		foreach (PlayerData player in m_instance.m_players)
		{
			if (player.GetLocal() && player.GetTeamId() == team)
			{
				count++;
			}
		}
		return count;
	}

	public static PlayerData GetPlayer(int id)
	{
		// Returns null for an unknown id. A player's key changes from its local id to its network
		// id once NetAssignPlayerId runs, so old ids stop resolving.
		return (!m_instance.m_playerById.ContainsKey(id)) ? null : m_instance.m_playerById[id];
	}

	public static PlayerData GetPlayer(eInputDevice inputId)
	{
		// Only local players are matched; if several share a device id, the first in list order
		// wins.
		return m_instance.m_players.Find((PlayerData item) => item.GetLocal() && item.GetInput().GetDeviceId() == inputId);
	}

	public static GameObject GetPlayerGameObject(int id)
	{
		return (!m_instance.m_playerById.ContainsKey(id)) ? null : m_instance.m_playerById[id].GetGameObject();
	}

	/// <summary>
	/// Returns the live list rather than a copy, so changes made through it skip m_playerById.
	/// </summary>
	public static List<PlayerData> GetPlayers()
	{
		return m_instance.m_players;
	}

	public static int GetTeamCount(int teamId)
	{
		int count = 0;
		for (int i = 0; i < m_instance.m_players.Count; i++)
		{
			if (m_instance.m_players[i].GetTeamId() == teamId)
			{
				count++;
			}
		}
		return count;
	}

	#region Local Assignment

	public void UpdateAssignPlayersOnButtonPress()
	{
		// On macOS, an input whose device id is below GenericController joins only if no
		// already-assigned input of that kind also reported an A press this frame; inputs at or
		// above GenericController always join.
		bool isMac = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXDashboardPlayer;
		for (int i = 0; i < SystemInput.GetPlayerInputs().Count; i++)
		{
			PlayerInput playerInput = SystemInput.GetPlayerInputs()[i];
			// An input already backing a local player is skipped, so each input creates at most
			// one local player.
			if (!this.GetInputsAssigned(playerInput, -1) && playerInput.ButtonA.WasPressed)
			{
				if (isMac)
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
			// Nothing is removed here; the RemovePlayer event goes to all clients, this one
			// included, and NetRemovePlayer does the removal.
			Systems.Net.SendGlobalPlayerEvent(eNetEvent.RemovePlayer, ReceiverGroup.All, new object[]
			{
				data.GetId()
			});
		}
	}

	/// <summary>
	/// Returns the first local player, in list order, whose action went down this frame;
	/// GetInputState below uses IsPressed and so also reports held buttons.
	/// </summary>
	public bool GetInputDown(eInputButton input, out PlayerData playerData)
	{
		foreach (PlayerData player in this.m_players)
		{
			if (player != null && player.GetLocal())
			{
				if (player.GetInput() != null)
				{
					if (player.GetInput().GetPlayerAction(input).WasPressed)
					{
						playerData = player;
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
		foreach (PlayerData player in this.m_players)
		{
			if (player != null && player.GetLocal())
			{
				if (player.GetInput() != null)
				{
					if (player.GetInput().GetPlayerAction(input).IsPressed)
					{
						playerData = player;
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
		// Every player owned by the departed network player gets a RemovePlayer event.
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
			// After this client loses its connection, remote players are dropped and local ones
			// kept.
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
		// Keeps the roster alive across scene loads.
		DontDestroyOnLoad(this);
	}

	#region Networking
	/// <summary>
	/// On joining a room, each local player still holds a local id and asks the master client for a
	/// network id.
	/// </summary>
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

	/// <summary>
	/// Tells a newcomer about every player it doesn't own. The AssignPlayerId messages carry
	/// localId -1 and a network id that isn't the newcomer's own, so the newcomer takes the remote
	/// branch of NetAssignPlayerId. They are all sent before any team, ready or parts message,
	/// because NetSet* methods ignore unknown ids.
	/// </summary>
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
		foreach (PlayerData playerData in GetPlayers())
		{
			if (player.ID != playerData.GetNetworkId())
			{
				Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerTeam, player, new object[]
				{
					playerData.GetId(),
					playerData.GetTeamId()
				});
				Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerReady, player, new object[]
				{
					playerData.GetId(),
					playerData.GetReady()
				});
				Systems.Net.SendGlobalEvent(eNetEvent.SetPlayerParts, player, new object[]
				{
					playerData.GetId(),
					playerData.GetPlayerPartsByteArray(),
					SystemReplay.ConvertScale(playerData.GetPlayerScale())
				});
			}
		}
	}

	/// <summary>
	/// Unknown ids are tolerated, since a player may already be gone when the message arrives.
	/// </summary>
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
		// Runs on the master client. The counter is incremented before use, so after a reset the
		// first id issued is NET_ID_START + 1, which is 1073741824.
		int playerId = this.m_netPlayerIdMax += 1;
		Systems.Net.SendGlobalEvent(eNetEvent.AssignPlayerId, ReceiverGroup.All, new object[]
		{
			localId,
			playerId,
			networkPlayerId
		});
	}

	public void NetAssignPlayerId(int localId, int playerId, int networkId)
	{
		if (SystemPlayers.DEBUG_LOG)
		{
			Debug.Log("NetAssignPlayerId. playerId: #" + playerId + ", LocalId: #" + localId + ", networkId: #" + networkId);
		}
		// A duplicate id is ignored, so a repeated assignment cannot create a second entry.
		if (this.m_playerById.ContainsKey(playerId))
		{
			Debug.LogWarning("Player with id #" + playerId + " already created! " + ("LocalId: #" + localId + ", networkId: #" + networkId));
			return;
		}
		// Tracks the highest id seen, so a later NetRequestPlayerId on this client does not
		// reissue it.
		if (playerId > this.m_netPlayerIdMax)
		{
			this.m_netPlayerIdMax = playerId;
		}
		// This client owns the player. If its local entry was removed before the reply arrived,
		// the other clients are told to drop the new id.
		if (PhotonNetwork.player.ID == networkId)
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
			// Only the dictionary key changes; the same PlayerData stays in m_players, so list
			// order and references held elsewhere are unaffected.
			this.m_playerById.Remove(localId);
			this.m_playerById.Add(playerId, playerData);
			// The owner now pushes its team, ready state and parts under the new id, because other
			// clients only learn of the player from this assignment.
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
			// A player owned by another client is created directly under its network id and
			// announced through CallbackPlayerAdded.
			PlayerData playerData = this.CreatePlayerData(playerId);
			playerData.AssignNetworkId(playerId, networkId);
			this.OnAddPlayer(playerData);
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

	/// <summary>
	/// Registers a new player in both the dictionary and the list; a duplicate id is logged before
	/// Add is attempted.
	/// </summary>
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
		// Local ids count up from LOCAL_ID_START, so after a reset the first local player gets 0.
		// The loop skips any id still in use.
		int playerId = this.m_playerIdMax = this.m_playerIdMax + 1;
		while (this.m_playerById.ContainsKey(playerId))
		{
			Debug.LogWarning("AssignInput: PlayerIdMax has invalid value");
			this.m_playerIdMax = (playerId = this.m_playerIdMax + 1);
		}
		PlayerData playerData = this.CreatePlayerData(playerId);
		PlayerInput playerInput = SystemInput.GetPlayerInputs()[playerInputId];
		playerData.AssignInput(playerId, playerInput, -1);
		if (Debug.isDebugBuild && playerInput.Device != null)
		{
			Debug.Log("Added Player " + playerId + " using " + playerInput.Device.Name);
		}
		// When online, the player keeps its local id until the master's AssignPlayerId reply
		// rekeys it.
		if (Systems.Net.IsOnline)
		{
			Systems.Net.SendGlobalEvent(eNetEvent.RequestPlayerId, ReceiverGroup.MasterClient, new object[]
			{
				playerId,
				PhotonNetwork.player.ID
			});
		}
		// A negative home team leaves the team id as PlayerData set it.
		int homeTeam = Systems.Net.GetHomeTeam();
		if (homeTeam >= 0)
		{
			playerData.SetTeamId(homeTeam);
		}
		// Names are rebuilt before the add callback, so handlers see the new player's name.
		this.UpdatePlayerNames();
		this.OnAddPlayer(playerData);
	}

	private bool GetInputsAssigned(PlayerInput input, int sharedId = -1)
	{
		if (sharedId == -1)
		{
			return this.m_players.Exists((PlayerData item) => item.GetInput() != null && item.GetInput() == input && item.GetLocal());
		}
		// With a shared id, a match also needs that shared id or an unshared (-1) player.
		return this.m_players.Exists((PlayerData item) => item.GetInput() != null && item.GetInput() == input && (item.GetSharedInputDeviceId() == sharedId || item.GetSharedInputDeviceId() == -1) && item.GetLocal());
	}

	private void OnAddPlayer(PlayerData data)
	{
		if (this.CallbackPlayerAdded != null)
		{
			this.CallbackPlayerAdded(data);
		}
	}

	/// <summary>
	/// Removes the player from both collections, rebuilds names, then notifies listeners.
	/// </summary>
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

	/// <summary>
	/// Groups players by owner: key -1 for all local players, otherwise the network id. The first
	/// pass counts each group and the second numbers its members in list order. Local players
	/// become P1, P2 and so on. A lone remote player gets its owner's network name, and several
	/// from one owner get that name plus an index, for example "Name 1" and "Name 2".
	/// </summary>
	private void UpdatePlayerNames()
	{
		Dictionary<int, int> playerCounts = new Dictionary<int, int>();
		Dictionary<int, int> playerNumbers = new Dictionary<int, int>();
		foreach (PlayerData playerData in this.m_players)
		{
			int key = -1;
			int count = 0;
			if (!playerData.GetLocal())
			{
				key = playerData.GetNetworkId();
			}
			if (!playerCounts.TryGetValue(key, out count))
			{
				playerCounts.Add(key, 0);
				playerNumbers.Add(key, 0);
			}
			count++;
			playerCounts[key] = count;
		}
		foreach (PlayerData playerData in this.m_players)
		{
			int key = -1;
			int number = 0;
			if (!playerData.GetLocal())
			{
				key = playerData.GetNetworkId();
			}
			number = playerNumbers[key] + 1;
			if (playerData.GetLocal())
			{
				playerData.SetName("P" + number);
			}
			else if (playerCounts[key] <= 1)
			{
				playerData.SetName(Systems.Net.GetPlayerName(key));
			}
			else
			{
				playerData.SetName(Systems.Net.GetPlayerName(key) + " " + number);
			}
			playerNumbers[key] = number;
		}
		if (this.CallbackPlayerNamesChanged != null)
		{
			this.CallbackPlayerNamesChanged();
		}
	}

	/// <summary>
	/// Keyed by each player's current id, which is its local id until the network assigns one.
	/// </summary>
	private Dictionary<int, PlayerData> m_playerById = new Dictionary<int, PlayerData>();

	private List<PlayerData> m_players = new List<PlayerData>();

	/// <summary>
	/// Last local id handed out by AssignInput.
	/// </summary>
	private int m_playerIdMax = SystemPlayers.LOCAL_ID_START;

	/// <summary>
	/// Last network id issued or seen; network ids are always above NET_ID_START.
	/// </summary>
	private int m_netPlayerIdMax = SystemPlayers.NET_ID_START;

	/// <summary>
	/// Enables the extra network id logging.
	/// </summary>
	private static readonly bool DEBUG_LOG = true;

	private static readonly int LOCAL_ID_START = -1;

	/// <summary>
	/// Local ids stay below this value and network ids above it, which lets OnNetJoinedRoom spot
	/// players that already have a network id.
	/// </summary>
	private static readonly int NET_ID_START = 1073741823;
}
