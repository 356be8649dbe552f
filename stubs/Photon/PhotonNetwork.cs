// Stand-in for Photon PUN classic's PhotonNetwork and NetworkingPeer: a plain in-process game server (no network; the only rooms are those this process creates).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Imitates PUN's PhotonNetwork with no real network. Rooms are kept in a list inside this process,
/// so the local player is the only member of any room. Server answers are queued by Deliver and run
/// by RunPending on a later frame, but only if the epoch still matches, so answers queued before a
/// disconnect or an offline switch are dropped. In offline mode, answers run at once. Callbacks
/// reach scene objects by name through SendToAll.
/// </summary>
public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);
	public static EventCallback OnEventCall;

	public const int MAX_VIEW_IDS = 1000;
	public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
	public static bool autoJoinLobby = true;
	public static bool automaticallySyncScene;
	public static ServerSettings PhotonServerSettings = new ServerSettings();
	public static NetworkingPeer networkingPeer = new NetworkingPeer();
	public static AuthenticationValues AuthValues;
	public static List<FriendInfo> Friends;

	enum Conn { Disconnected, Connecting, Connected }
	static Conn s_conn;
	static bool s_offline;
	static bool s_busy;            // a create/join operation waits for the server's answer
	static bool s_leaving;         // left a room, OnLeftRoom not delivered yet
	static Room s_room;            // the room the local player is in (the offline room or one on the server)
	static string s_lastRoomName;
	static CloudRegionCode s_region = CloudRegionCode.none;
	static PhotonPlayer s_player = new PhotonPlayer(true, -1, "");
	static int s_lastViewSubId;
	static int s_epoch;            // bumped on disconnect / offline switch: answers queued before are dropped
	static readonly List<Room> s_serverRooms = new List<Room>();
	static readonly List<PendingCall> s_pending = new List<PendingCall>();
	static PhotonHandler s_handler;

	struct PendingCall { public int epoch; public int frame; public Action call; }

	static PhotonNetwork()
	{
		Engine.OnReset += Reset;
	}

	static void Reset()
	{
		OnEventCall = null;
		logLevel = PhotonLogLevel.ErrorsOnly;
		autoJoinLobby = true;
		automaticallySyncScene = false;
		PhotonServerSettings = new ServerSettings();
		networkingPeer = new NetworkingPeer();
		AuthValues = null;
		Friends = null;
		s_conn = Conn.Disconnected;
		s_offline = s_busy = s_leaving = false;
		s_room = null;
		s_lastRoomName = null;
		s_region = CloudRegionCode.none;
		s_player = new PhotonPlayer(true, -1, "");
		s_lastViewSubId = 0;
		s_epoch++;
		s_serverRooms.Clear();
		s_pending.Clear();
		s_handler = null;
	}

	// ---- state ----
	public static bool offlineMode
	{
		get { return s_offline; }
		set
		{
			if (value == s_offline) return;
			if (value && s_conn != Conn.Disconnected)
			{
				Debug.LogError("offlineMode: disconnect first");
				return;
			}
			s_offline = value;
			s_epoch++;
			s_pending.Clear();
			s_room = null;
			s_player.ID = -1;
			if (value) SendToAll("OnConnectedToMaster");
		}
	}

	public static bool connected { get { return s_offline || s_conn == Conn.Connected; } }
	public static bool connecting { get { return !s_offline && s_conn == Conn.Connecting; } }
	public static bool inRoom { get { return s_room != null; } }
	public static Room room { get { return s_room; } }
	public static PhotonPlayer player { get { return s_player; } }
	public static string playerName { get { return s_player.NickName; } set { s_player.NickName = value ?? ""; } }

	public static PhotonPlayer[] playerList
	{
		get { return s_room != null ? s_room.m_players.ToArray() : new PhotonPlayer[] { s_player }; }
	}

	public static PhotonPlayer[] otherPlayers
	{
		get { return s_room != null ? s_room.m_players.Where(p => p != s_player).ToArray() : new PhotonPlayer[0]; }
	}

	public static PhotonPlayer masterClient
	{
		get
		{
			if (s_offline) return s_player;
			return s_room == null ? null : s_room.m_players.Find(p => p.ID == s_room.m_masterClientId);
		}
	}

	public static bool isMasterClient
	{
		get { return s_offline || (s_room != null && s_room.m_masterClientId == s_player.ID); }
	}

	// The region of the current connection (none when offline or not connected).
	public static CloudRegionCode CloudRegion
	{
		get { return (!s_offline && s_conn != Conn.Disconnected) ? s_region : CloudRegionCode.none; }
	}

	// Round trip time to the region's server: the in-process server answers after a delay that grows with the region index.
	public static int GetPing()
	{
		return (!s_offline && s_conn == Conn.Connected) ? PingOf(s_region) : 0;
	}

	static int PingOf(CloudRegionCode region)
	{
		return 20 + 9 * (int)region;
	}

	static CloudRegionCode BestRegion()
	{
		CloudRegionCode best = CloudRegionCode.eu;
		foreach (CloudRegionCode code in Enum.GetValues(typeof(CloudRegionCode)))
		{
			if (code != CloudRegionCode.none && PingOf(code) < PingOf(best)) best = code;
		}
		return best;
	}

	public static int QuickResends
	{
		get { return networkingPeer.QuickResendAttempts; }
		set { networkingPeer.QuickResendAttempts = (byte)Mathf.Clamp(value, 0, 3); }
	}

	public static int MaxResendsBeforeDisconnect
	{
		get { return networkingPeer.SentCountAllowance; }
		set { networkingPeer.SentCountAllowance = Mathf.Clamp(value, 3, 10); }
	}

	// ---- connection ----
	public static bool ConnectUsingSettings(string gameVersion)
	{
		CloudRegionCode region = PhotonServerSettings.PreferredRegion;
		return StartConnect(region == CloudRegionCode.none ? BestRegion() : region);
	}

	public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
	{
		return StartConnect(region == CloudRegionCode.none ? BestRegion() : region);
	}

	static bool StartConnect(CloudRegionCode region)
	{
		if (s_offline) offlineMode = false;
		if (s_conn != Conn.Disconnected) return false;
		s_conn = Conn.Connecting;
		s_region = region;
		Deliver(() =>
		{
			s_conn = Conn.Connected;
			s_player.UserId = (AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId)) ? AuthValues.UserId : Guid.NewGuid().ToString();
			SendToAll("OnConnectedToPhoton");
			ArriveOnMaster();
		});
		return true;
	}

	static void ArriveOnMaster()
	{
		if (autoJoinLobby)
		{
			SendToAll("OnJoinedLobby");
		}
		else
		{
			SendToAll("OnConnectedToMaster");
		}
	}

	public static void Disconnect()
	{
		if (s_offline)
		{
			s_offline = false;
			s_epoch++;
			s_pending.Clear();
			s_room = null;
			s_player.ID = -1;
			SendToAll("OnDisconnectedFromPhoton");
			return;
		}
		if (s_conn == Conn.Disconnected) return;
		DropConnection();
		SendToAll("OnDisconnectedFromPhoton");
	}

	// Ends the connection at once; sends OnLeftRoom when a room was left (or being left).
	static void DropConnection()
	{
		bool wasInRoom = s_room != null || s_leaving;
		if (s_room != null) LeaveServerRoom();
		s_conn = Conn.Disconnected;
		s_busy = s_leaving = false;
		s_epoch++;
		s_pending.Clear();
		if (wasInRoom) SendToAll("OnLeftRoom");
	}

	public static bool ReconnectAndRejoin()
	{
		if (s_offline || s_conn != Conn.Disconnected || s_lastRoomName == null) return false;
		string roomName = s_lastRoomName;
		if (!s_serverRooms.Exists(r => r.Name == roomName)) return false;
		s_conn = Conn.Connecting;
		s_busy = true;
		Deliver(() =>
		{
			s_conn = Conn.Connected;
			s_busy = false;
			SendToAll("OnConnectedToPhoton");
			JoinServerRoom(s_serverRooms.Find(r => r.Name == roomName), "OnPhotonJoinRoomFailed");
		});
		return true;
	}

	/// <summary>
	/// This stub does nothing here, while PUN's SendOutgoingCommands sends the queued outgoing
	/// commands to the server at once.
	/// </summary>
	public static void SendOutgoingCommands()
	{
		// Messages go to the in-process server when they are made: nothing waits in an outgoing queue.
	}

	// ---- rooms ----
	static bool CanCallServer(string operation)
	{
		if (s_conn != Conn.Connected || s_room != null || s_busy || s_leaving)
		{
			Debug.LogError(operation + ": not connected, or in a room or on the way to one");
			return false;
		}
		return true;
	}

	public static bool CreateRoom(string roomName)
	{
		return CreateRoom(roomName, null, null, null);
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
	{
		if (s_offline) return EnterOfflineRoom("CreateRoom", roomName, roomOptions);
		if (!CanCallServer("CreateRoom")) return false;
		s_busy = true;
		string[] expected = expectedUsers == null ? null : (string[])expectedUsers.Clone();
		Deliver(() =>
		{
			s_busy = false;
			string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
			if (s_serverRooms.Exists(r => r.Name == name))
			{
				SendToAll("OnPhotonCreateRoomFailed", new object[] { (short)32766, "a room of that name exists" });
				return;
			}
			Room created = new Room(name, roomOptions);
			created.SetExpectedUsers(expected);
			s_serverRooms.Add(created);
			EnterRoom(created);
			SendToAll("OnCreatedRoom");
			SendToAll("OnJoinedRoom");
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (s_offline) return EnterOfflineRoom("JoinRoom", roomName, null);
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom: no room name");
			return false;
		}
		if (!CanCallServer("JoinRoom")) return false;
		s_busy = true;
		Deliver(() =>
		{
			s_busy = false;
			JoinServerRoom(s_serverRooms.Find(r => r.Name == roomName), "OnPhotonJoinRoomFailed");
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (s_offline) return EnterOfflineRoom("JoinRandomRoom", "offline room", null);
		if (!CanCallServer("JoinRandomRoom")) return false;
		s_busy = true;
		Deliver(() =>
		{
			s_busy = false;
			JoinServerRoom(s_serverRooms.Find(r => r.IsOpen && r.IsVisible && r.HasSlotFor(s_player.UserId)), "OnPhotonRandomJoinFailed");
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		if (s_room == null)
		{
			Debug.LogWarning("LeaveRoom: not in a room");
			return false;
		}
		if (s_offline)
		{
			s_room = null;
			s_player.ID = -1;
				SendToAll("OnLeftRoom");
			return true;
		}
		LeaveServerRoom();
		s_leaving = true;
		Deliver(() =>
		{
			s_leaving = false;
			SendToAll("OnLeftRoom");
			ArriveOnMaster();
		});
		return true;
	}

	// Offline, creating or joining a room makes a new local room at once (the local player is its master).
	static bool EnterOfflineRoom(string operation, string roomName, RoomOptions options)
	{
		if (s_room != null)
		{
			Debug.LogError(operation + ": leave the offline room first");
			return false;
		}
		s_room = new Room(roomName, options);
		s_player.ID = 1;
		s_room.m_players.Add(s_player);
		s_room.m_masterClientId = 1;
		s_room.m_nextActorId = 2;
		SendToAll("OnCreatedRoom");
		SendToAll("OnJoinedRoom");
		return true;
	}

	// The server's answer to a join: the player enters the room, or the failure callback gets a code and a reason
	// (SystemNet reads the codes 32758, no room, and 32765, full).
	static void JoinServerRoom(Room found, string failedCallback)
	{
		object[] failure = found == null ? new object[] { (short)32758, "no room to join" }
			: !found.IsOpen ? new object[] { (short)32764, "the room is closed" }
			: !found.HasSlotFor(s_player.UserId) ? new object[] { (short)32765, "the room is full" }
			: null;
		if (failure != null)
		{
			SendToAll(failedCallback, failure);
			return;
		}
		EnterRoom(found);
		SendToAll("OnJoinedRoom");
	}

	static void EnterRoom(Room target)
	{
		s_player.ID = target.m_nextActorId++;
		target.m_players.Add(s_player);
		if (target.m_players.Count == 1) target.m_masterClientId = s_player.ID;
		s_room = target;
		s_lastRoomName = target.Name;
	}

	// Takes the local player out of its server room; an empty room ends (nobody could come back).
	static void LeaveServerRoom()
	{
		Room left = s_room;
		left.m_players.Remove(s_player);
		if (left.m_players.Count == 0) s_serverRooms.Remove(left);
		else if (left.m_masterClientId == s_player.ID) left.m_masterClientId = left.m_players[0].ID;
		s_player.ID = -1;
		s_room = null;
	}

	public static void LoadLevel(string levelName)
	{
		// This stub ignores automaticallySyncScene and only loads the scene locally, while in PUN
		// a call by the master client also makes the other clients in the room load that level.
		SceneManager.LoadScene(levelName);
	}

	// ---- friends ----
	// The server knows only the users connected to it: the local user. Others are answered offline.
	public static bool FindFriends(string[] friendsToFind)
	{
		if (s_offline || s_conn != Conn.Connected || s_room != null || s_busy || friendsToFind == null) return false;
		string[] ids = (string[])friendsToFind.Clone();
		Deliver(() =>
		{
			List<FriendInfo> list = new List<FriendInfo>();
			foreach (string id in ids)
			{
				FriendInfo info = new FriendInfo { UserId = id };
				if (id == s_player.UserId && s_conn == Conn.Connected)
				{
					info.IsOnline = true;
					info.Room = s_room != null ? s_room.Name : "";
				}
				list.Add(info);
			}
			Friends = list;
			SendToAll("OnUpdatedFriendList");
		});
		return true;
	}

	// ---- events ----
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		if (s_offline || s_room == null || eventCode >= 200)
		{
			if (!s_offline) Debug.LogWarning("RaiseEvent " + eventCode + ": not in a room, or a code of 200 or more");
			return false;
		}
		if (options == null) options = RaiseEventOptions.Default;
		int senderId = s_player.ID;
		object content = eventContent is object[] ? ((object[])eventContent).Clone() : eventContent;
		if (options.CachingOption == EventCaching.RemoveFromRoomCache)
		{
			s_room.m_eventCache.RemoveAll(e => (byte)e[0] == eventCode && (content == null || Equals(e[1], content)));
			return true;
		}
		if (options.CachingOption == EventCaching.AddToRoomCache || options.CachingOption == EventCaching.AddToRoomCacheGlobal)
		{
			s_room.m_eventCache.Add(new object[] { eventCode, content, options.CachingOption == EventCaching.AddToRoomCacheGlobal ? 0 : senderId });
		}
		bool toLocal = options.TargetActors != null
			? Array.IndexOf(options.TargetActors, senderId) >= 0
			: options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && isMasterClient);
		if (toLocal)
		{
			Deliver(() => { if (OnEventCall != null) OnEventCall(eventCode, content, senderId); });
		}
		return true;
	}

	// ---- views and RPCs ----
	public static int AllocateViewID()
	{
		int owner = s_player.ID < 1 ? 0 : s_player.ID;
		for (int i = 0; i < MAX_VIEW_IDS - 1; i++)
		{
			s_lastViewSubId = s_lastViewSubId % (MAX_VIEW_IDS - 1) + 1;
			int id = owner * MAX_VIEW_IDS + s_lastViewSubId;
			bool used = UnityEngine.Object.FindObjectsOfType<PhotonView>().Any(v => v.viewID == id);
			if (!used) return id;
		}
		throw new Exception("AllocateViewID: player " + owner + " has no free view id");
	}

	public static void RemoveRPCs(PhotonPlayer targetPlayer)
	{
		// Buffered RPCs are not kept (no other client can join later), so there is nothing to remove.
		if (targetPlayer != null && !isMasterClient && targetPlayer != s_player)
			Debug.LogError("RemoveRPCs: only the master client removes another player's RPCs");
	}

	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
	{
		if (s_room == null)
		{
			Debug.LogWarning("RPC " + methodName + ": not in a room");
			return;
		}
		if (target != PhotonTargets.Others)    // (the others are nobody here)
			ExecuteRpc(view, methodName, parameters ?? new object[0]);
	}

	// Calls the [PunRPC] method by name on the MonoBehaviours of the view's GameObject.
	static void ExecuteRpc(PhotonView view, string methodName, object[] args)
	{
		if (view == null) return;
		bool found = false;
		foreach (UnityEngine.MonoBehaviour behaviour in view.GetComponents<UnityEngine.MonoBehaviour>())
		{
			if (behaviour == null) continue;
			for (Type type = behaviour.GetType(); type != null && type != typeof(UnityEngine.MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
					if (method.GetParameters().Length != args.Length) continue;
					found = true;
					method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
				}
			}
		}
		if (!found)
		{
			Debug.LogError("RPC " + methodName + ": no [PunRPC] method of that name and " + args.Length + " arguments on view " + view.viewID);
		}
	}

	// ---- delivery ----
	// Offline answers come at once (as PUN's offline mode does); server answers come on a later frame.
	internal static void Deliver(Action call)
	{
		if (s_offline)
		{
			call();
			return;
		}
		s_pending.Add(new PendingCall { epoch = s_epoch, frame = Time.frameCount, call = call });
		if (s_handler == null)
		{
			GameObject go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_handler = go.AddComponent<PhotonHandler>();
		}
	}

	internal static void RunPending()
	{
		int frame = Time.frameCount;
		List<PendingCall> due = s_pending.Where(p => p.frame < frame).ToList();
		s_pending.RemoveAll(p => p.frame < frame);
		foreach (PendingCall p in due)
		{
			if (p.epoch != s_epoch) continue;
			try { p.call(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}

	// Sends a PUN callback by name to every MonoBehaviour of every active GameObject that has it.
	internal static void SendToAll(string methodName, object arg = null)
	{
		foreach (GameObject go in GameObject.AllLive().ToList())
		{
			if (go != null && go.activeInHierarchy) UnityEngine.MonoBehaviour.SendToObject(go, methodName, arg);
		}
	}
}

public class NetworkingPeer
{
	public byte QuickResendAttempts;
	public int SentCountAllowance = 7;

	// The connection layer's report; the game passes only Disconnect, which ends an online connection.
	public void OnStatusChanged(StatusCode statusCode)
	{
		if (!PhotonNetwork.offlineMode) PhotonNetwork.Disconnect();
	}
}
