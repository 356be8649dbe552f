// Stand-in for Steamworks.NET's ids, enums, callback structs and Callback<T>/CallResult<T> (dispatched by SteamAPI.RunCallbacks).
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public struct CSteamID : IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public bool IsValid() { return m_SteamID != 0; }
		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object other) { return other is CSteamID && Equals((CSteamID)other); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
		public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
		public static explicit operator ulong(CSteamID id) { return id.m_SteamID; }
	}

	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public override string ToString() { return m_SteamAPICall.ToString(); }
		public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall == b.m_SteamAPICall; }
		public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall != b.m_SteamAPICall; }
		public override bool Equals(object other) { return other is SteamAPICall_t && ((SteamAPICall_t)other).m_SteamAPICall == m_SteamAPICall; }
		public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
	}

	public struct AppId_t
	{
		public static readonly AppId_t Invalid = new AppId_t(0);
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3, k_EResultAccessDenied = 15, k_EResultTimeout = 16, k_EResultLimitExceeded = 25 }
	public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2, k_ELobbyTypeInvisible = 3 }
	[Flags]
	public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagBlocked = 1, k_EFriendFlagFriendshipRequested = 2, k_EFriendFlagImmediate = 4, k_EFriendFlagAll = 0xFFFF }
	[Flags]
	public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2, k_EChatMemberStateChangeDisconnected = 4, k_EChatMemberStateChangeKicked = 8, k_EChatMemberStateChangeBanned = 16 }
	public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseNotAllowed = 3, k_EChatRoomEnterResponseFull = 4, k_EChatRoomEnterResponseError = 5 }
	public enum EPersonaState { k_EPersonaStateOffline = 0, k_EPersonaStateOnline = 1 }

	public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
	public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_rgfChatPermissions; public bool m_bLocked; public uint m_EChatRoomEnterResponse; }
	public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDUserChanged; public ulong m_ulSteamIDMakingChange; public uint m_rgfChatMemberStateChange; }
	public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }
	public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }
	public struct PersonaStateChange_t { public ulong m_ulSteamID; public int m_nChangeFlags; }

	public abstract class SteamCallbackBase
	{
		internal abstract void Dispatch(object data, ulong apiCall);
	}

	// A listener for every posted result of type T.
	public sealed class Callback<T> : SteamCallbackBase
	{
		public delegate void DispatchDelegate(T param);
		DispatchDelegate m_func;

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

		public Callback(DispatchDelegate func, bool bGameServer = false)
		{
			m_func = func;
			SteamAPI.s_listeners.Add(this);
		}

		public void Register(DispatchDelegate func) { m_func = func; if (!SteamAPI.s_listeners.Contains(this)) SteamAPI.s_listeners.Add(this); }
		public void Unregister() { SteamAPI.s_listeners.Remove(this); }
		public void Dispose() { Unregister(); }

		internal override void Dispatch(object data, ulong apiCall)
		{
			if (data is T && m_func != null) m_func((T)data);
		}
	}

	// A listener for the result of one API call (Set with the call's handle).
	public sealed class CallResult<T> : SteamCallbackBase
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		APIDispatchDelegate m_func;
		ulong m_call;

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

		public CallResult(APIDispatchDelegate func = null)
		{
			m_func = func;
			SteamAPI.s_listeners.Add(this);
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) m_func = func;
			m_call = hAPICall.m_SteamAPICall;
		}

		public bool IsActive() { return m_call != 0; }
		public void Cancel() { m_call = 0; }
		public void Dispose() { Cancel(); SteamAPI.s_listeners.Remove(this); }

		internal override void Dispatch(object data, ulong apiCall)
		{
			if (apiCall == 0 || apiCall != m_call || !(data is T)) return;
			m_call = 0;
			if (m_func != null) m_func((T)data, false);
		}
	}
}
