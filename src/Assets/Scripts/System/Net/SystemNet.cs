/*
 * Runs one persistent Photon networking component that tracks matchmaking room state and Steam
 * party state, hands out sync tuning values, and routes custom network events. Matchmaking entry
 * points set m_roomState, m_roomType and m_isRoomHost before starting a connection. The Photon
 * callbacks then read those fields to choose the next step: join a random room, create one, or
 * look up the party host's room. Party members poll in Update until the host's room can be joined.
 * Disconnect resets this state and drops back to Photon offline mode with a local offline room.
 * Events sent through the SendGlobal methods reach OnNetEvent either by a direct call or through
 * PhotonNetwork.RaiseEvent.
 */
using System;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Inherits PunBehaviour so that the Photon callback overrides below are invoked by PUN.
/// </summary>
public class SystemNet : Photon.PunBehaviour
{
    /// <summary>
    /// Gates the reconnect branch in OnConnectionFail and the player time-to-live in CreateRoom.
    /// While it is false, a connection failure during matchmaking or a match goes straight to
    /// DisconnectAndReturnToMenu.
    /// </summary>
    private static readonly bool ALLOW_RECONNECT = false;

    private static readonly bool DEBUG_LOG = true;

    [SerializeField]
    private bool m_drawError;

    /// <summary>
    /// Player property holding a bool that is true when that player's home team is 1. OnJoinedRoom
    /// writes it for the local player, and public joiners read the master client's value to pick
    /// the opposite team.
    /// </summary>
    private static readonly string PROPERTY_PLR_HOMETEAM = "HT";

    /// <summary>
    /// Player property read by GetAllPlayersReady and written by SetPlayerReady.
    /// </summary>
    private static readonly string PROPERTY_PLR_READY = "RDY";

    /// <summary>
    /// Room property holding a bool for "public". The room owner writes it on creation, and
    /// OnPhotonCustomRoomPropertiesChanged turns it back into m_roomType on clients that joined
    /// with the type still Unknown.
    /// </summary>
    private static readonly string PROPERTY_ROOM_ISPUBILC = "IP";

    [Header("Network Settings")]
    [SerializeField]
    private PhotonLogLevel m_logLevel = PhotonLogLevel.Informational;

    [SerializeField]
    private byte m_maxPlayersInRoom = 12;

    [SerializeField]
    private int m_version = 1;

    [SerializeField]
    private int m_quickResendAttempts = 3;

    [SerializeField]
    private int m_maxResendsBeforeDisconnect = 7;

    [Header("Player")]
    [SerializeField]
    private float m_playerSendTimeMin = 0.05f;

    [SerializeField]
    private float m_playerSendTimeMax = 1f;

    [SerializeField]
    private Vector2 m_playerLerpSpeed = Vector2.one;

    [SerializeField]
    private Vector2 m_playerTeleportDist = new Vector2(10f, 10f);

    [Header("Ball")]
    [SerializeField]
    private float m_ballSendTime = 1f;

    [SerializeField]
    private float m_ballLerpOverSendTime = 1f;

    [SerializeField]
    private Vector2 m_ballTeleportDist = new Vector2(10f, 10f);

    [Header("Mech")]
    [SerializeField]
    private float m_mechSendTime = 1f;

    [SerializeField]
    private float m_mechLerpSpeed = 0.5f;

    [SerializeField]
    private float m_mechAngleLerpSpeed = 30f;

    /// <summary>
    /// Set by the first Awake; any later instance destroys itself, so Get returns null only before
    /// that first Awake.
    /// </summary>
    private static SystemNet m_instance;

    /// <summary>
    /// Normally moves None, then Joining or Creating, then Joined. OnPhotonRandomJoinFailed moves
    /// Joining to Creating. Disconnect and OnDisconnectedFromPhoton reset it to None, and most
    /// entry points refuse to act unless it is None.
    /// </summary>
    private SystemNet.eRoomState m_roomState;

    /// <summary>
    /// Unknown after Disconnect and while a party member joins the host's room. There it stays
    /// until the room's public flag arrives through the custom room property callback.
    /// </summary>
    private SystemNet.eRoomType m_roomType;

    /// <summary>
    /// Only shown in the debug state string. It becomes true when this client creates a room or
    /// becomes master client.
    /// </summary>
    private bool m_isRoomHost;

    /// <summary>
    /// Host is set by HostParty and Member by CallbackOnJoinedPartyLobby. CancelParty and
    /// LeaveParty set it back to None.
    /// </summary>
    private SystemNet.ePartyState m_partyState;

    /// <summary>
    /// Nothing in this class clears it, so once SendRPCsImmediately is called Update flushes
    /// outgoing commands on every frame while online.
    /// </summary>
    private bool m_sendRpcsOnUpdate;

    /// <summary>
    /// True while a FindFriends request for the party host is outstanding. Update only polls
    /// PhotonNetwork.Friends while this flag is set and the room state is Joining.
    /// </summary>
    private bool m_requestedFriendData;

    /// <summary>
    /// Seconds since the last FindFriends request; Update repeats the request each time this passes
    /// one second.
    /// </summary>
    private float m_timeSinceRequestedFriendData;

    /// <summary>
    /// Stays -1 until CreateNetPlayerName first runs, then keeps the same nine-digit number for the
    /// process lifetime. GetPlayerName strips those nine characters back off.
    /// </summary>
    private int m_netPlayerNamePrefix = -1;

    private bool m_attemptingReconnect;

    /// <summary>
    /// Team index 0 or 1 for this client's side, or -1 when unknown, offline or in a private room.
    /// </summary>
    private int m_homeTeam = -1;

    public static SystemNet Get
    {
        get
        {
            return m_instance;
        }
    }

    public static bool GetValid()
    {
        return m_instance != null;
    }

    public float GetPlayerSendTimeMin()
    {
        return this.m_playerSendTimeMin;
    }
    public float GetPlayerSendTimeMax()
    {
        return this.m_playerSendTimeMax;
    }
    public Vector2 GetPlayerLerpSpeed()
    {
        return this.m_playerLerpSpeed;
    }
    public Vector2 GetPlayerTeleportDist()
    {
        return this.m_playerTeleportDist;
    }
    public bool GetPlayerDrawError()
    {
        return this.m_drawError;
    }

    public float GetBallSendTime()
    {
        return this.m_ballSendTime;
    }
    public float GetBallLerpOverSampleTime()
    {
        return this.m_ballLerpOverSendTime;
    }
    public Vector2 GetBallTeleportDist()
    {
        return this.m_ballTeleportDist;
    }

    public float GetMechSendTime()
    {
        return this.m_mechSendTime;
    }
    public float GetMechLerpSpeed()
    {
        return this.m_mechLerpSpeed;
    }
    public float GetMechAngleLerpSpeed()
    {
        return this.m_mechAngleLerpSpeed;
    }

    public byte GetMaxPlayersInRoom()
    {
        return this.m_maxPlayersInRoom;
    }

    /// <summary>
    /// Needs a real connection and a room. IsOffline below is its exact negation, so exactly one of
    /// the two is true at any time.
    /// </summary>
    public bool IsOnline
    {
        get
        {
            return !PhotonNetwork.offlineMode && PhotonNetwork.connected && PhotonNetwork.inRoom;
        }
    }

    public bool IsOffline
    {
        get
        {
            return PhotonNetwork.offlineMode || (!PhotonNetwork.connected || !PhotonNetwork.inRoom);
        }
    }

    /// <summary>
    /// True on the master server before any room is joined, unlike IsOnline, which also requires a
    /// room.
    /// </summary>
    public bool IsConnectedToPhoton
    {
        get
        {
            return !PhotonNetwork.offlineMode && PhotonNetwork.connected;
        }
    }

    /// <summary>
    /// Also true while the connection is still being set up. The matchmaking methods use it so they
    /// never call Connect twice.
    /// </summary>
    public bool HasStartedConnectionToPhoton
    {
        get
        {
            return !PhotonNetwork.offlineMode && (PhotonNetwork.connected || PhotonNetwork.connecting);
        }
    }

    /// <summary>
    /// Treats the local machine as the authority in offline mode or outside a room, so
    /// single-player code can use the same checks as the master client.
    /// </summary>
    public bool IsOwner
    {
        get
        {
            return PhotonNetwork.offlineMode || !PhotonNetwork.inRoom || PhotonNetwork.isMasterClient;
        }
    }

    public bool IsHost
    {
        get
        {
            return IsOnline && PhotonNetwork.isMasterClient;
        }
    }

    /// <summary>
    /// True from the moment matchmaking sets a room state or Photon starts connecting, until an
    /// online room is entered. Every eRoomState after None counts, because the check uses the enum
    /// order.
    /// </summary>
    public bool IsJoining
    {
        get
        {
            return IsOffline && (PhotonNetwork.connecting || m_roomState > eRoomState.None);
        }
    }

    public eRoomState RoomState
    {
        get
        {
            return m_roomState;
        }
    }

    public SystemNet.ePartyState PartyState
    {
        get
        {
            return this.m_partyState;
        }
    }

    /// <summary>
    /// Counts members of the Steam lobby, not players in the Photon room.
    /// </summary>
    public int GetPartySize()
    {
        return SystemSteam.GetLobbyPlayerCount();
    }

    public bool IsPublic
    {
        get
        {
            return IsOnline && m_roomType == eRoomType.Public;
        }
    }

    /// <summary>
    /// A public room is hidden by OnJoinedRoom once an opponent joins and shown again by
    /// OnPhotonPlayerDisconnected, so a visible public room means this side is still waiting for an
    /// opponent.
    /// </summary>
    public bool GetSearchingForOpponent()
    {
        bool visible = true;
        if (this.IsPublic == false)
        {
            return false;
        }
        return PhotonNetwork.room.IsVisible == visible;
    }

    public int GetHomeTeam()
    {
        return this.m_homeTeam;
    }
    /// <summary>
    /// Decides a remote player's team from Steam lobby membership. A player in the lobby shares our
    /// team; anyone else gets the other one. For example, with m_homeTeam 1 a stranger gets 0. The
    /// search covers other players only, so the local player's own id, an unknown id or an unknown
    /// home team all return -1.
    /// </summary>
    public int GetHomeTeam(int playerId)
    {
        if (this.m_homeTeam < 0)
        {
            return -1;
        }

        var photonPlayer = Array.Find(PhotonNetwork.otherPlayers, item => item.ID == playerId);
        if (photonPlayer == null) {
            return -1;
        }
        var userId = photonPlayer.UserId;
        // Works because Start gives Photon the Steam id as the user id, so Photon UserIds and
        // Steam lobby ids can be compared directly.
        var inMyParty = Array.Exists(SystemSteam.GetLobbyPlayerIds(), item => item == userId);
        if (inMyParty)
        {
            return this.m_homeTeam;
        }
        return (this.m_homeTeam == 0) ? 1 : 0;
    }

    public bool SpectatorOnly
    {
        get
        {
            // True for an online client that has no local players.
            return IsOnline && SystemPlayers.GetNumLocalPlayers() <= 0;
        }
    }

    public bool GetAttemptingReconnect()
    {
        return m_attemptingReconnect;
    }

    /// <summary>
    /// Starts public matchmaking. It refuses while a room state is already set, and party members
    /// cannot start it because they follow their host.
    /// </summary>
    public void StartMatchmakingPublic()
    {
        if (m_roomState != eRoomState.None)
        {
            SystemDebug.ShowError("Trying to Join or Create a room while already in one. \nJoinState = " + m_roomState, "Error");
            return;
        }
        if (m_partyState == ePartyState.Member)
        {
            SystemDebug.ShowError("Member's of a party cannot join or create a game.", "Error");
            return;
        }
        if (DEBUG_LOG) Debug.Log("JoinOrCreateRoom");
        // State is set before connecting because OnConnectedToMaster reads Joining and Public to
        // decide that a random join is wanted.
        m_roomState = eRoomState.Joining;
        m_roomType = eRoomType.Public;
        m_isRoomHost = false;

        // Right after Connect the client is only connecting, so the random join normally comes
        // from OnConnectedToMaster. The direct call below only runs when the master server was
        // already reached.
        if (!HasStartedConnectionToPhoton)
        {
            Connect();
        }
        if (IsConnectedToPhoton)
        {
            JoinRandomRoom();
        }
    }

    /// <summary>
    /// Only a party host may create a private room. The Creating state with Private type makes
    /// OnConnectedToMaster call CreateRoom once connected.
    /// </summary>
    public void StartMatchmakingPrivate()
    {
        if (m_roomState != eRoomState.None)
        {
            SystemDebug.ShowError("Trying to Join or Create a room while already in one. \n\nJoinState = " + m_roomState, "Error");
            return;
        }
        if (m_partyState != ePartyState.Host)
        {
            SystemDebug.ShowError("Only the party host can create a private room.\n\nPartyState = " + m_partyState, "Error");
            return;
        }
        if (DEBUG_LOG) Debug.Log("CreatePrivateRoom");
        m_roomState = eRoomState.Creating;
        m_roomType = eRoomType.Private;
        m_isRoomHost = true;

        if (!HasStartedConnectionToPhoton)
        {
            Connect();
        }
        if (IsConnectedToPhoton)
        {
            CreateRoom();
        }
    }

    /// <summary>
    /// Leaves any room and connection, then switches to offline mode and opens a local room so code
    /// that expects PhotonNetwork to be in a room keeps working. It then clears room, team and
    /// friend-lookup state and tells the player system. It is safe to call when already offline.
    /// </summary>
    public void Disconnect()
    {
        // Cleared first so that OnDisconnectedFromPhoton, reached through this disconnect, does
        // not try to rejoin.
        m_attemptingReconnect = false;
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.networkingPeer.OnStatusChanged(StatusCode.Disconnect);
        }
        PhotonNetwork.offlineMode = true;
        // In offline mode the offline room is created and entered at once. OnJoinedRoom and
        // OnCreatedRoom ignore it because they return early in offline mode.
        if (!PhotonNetwork.inRoom)
        {
            PhotonNetwork.CreateRoom("Offline Room");
        }
        m_roomState = SystemNet.eRoomState.None;
        m_roomType = SystemNet.eRoomType.Unknown;
        m_homeTeam = -1;
        m_requestedFriendData = false;
        m_timeSinceRequestedFriendData = 0f;
        SystemSteam.SetDontAllowJoin(false);
		Systems.Players.OnNetworkDisconnected ();
        if (DEBUG_LOG) Debug.Log("Disconnect");
    }

    public void OnPartyQuitMatch()
    {
        Systems.Steam.OnPartyQuitMatch();
        Systems.Net.Disconnect();
    }

    /// <summary>
    /// Readiness travels as a custom property on the local Photon player, so every client in the
    /// room sees it through the player list.
    /// </summary>
    public void SetPlayerReady(bool ready)
    {
        PhotonPlayer local = PhotonNetwork.player;
        Hashtable updateData = new Hashtable();
        updateData.Add(PROPERTY_PLR_READY, ready);
        local.SetCustomProperties(updateData);
    }
    /// <summary>
    /// Returns false while still joining, and when any player lacks the ready key or has it set to
    /// false. An empty player list yields true.
    /// </summary>
    public bool GetAllPlayersReady()
    {
        if (IsJoining)
        {
            return false;
        }

        foreach (var player in PhotonNetwork.playerList)
        {
            object obj = false;
            if (!player.CustomProperties.TryGetValue(PROPERTY_PLR_READY, out obj))
            {
                return false;
            }
            if ((bool)obj == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Marks this client as party host before the Steam lobby exists. CallbackOnCreatedPartyLobby
    /// relies on this state and cancels the lobby if it is missing.
    /// </summary>
    public void HostParty()
    {
        if (m_partyState != ePartyState.Host)
        {
            m_partyState = ePartyState.Host;
            SystemSteam.CreateLobby();
        }
        else
        {
            SystemDebug.ShowError("Attempted to host a party when already hosting one", "Error");
        }
    }
    /// <summary>
    /// Disconnects only when no matchmaking or match is in progress, so a host already in a room
    /// keeps playing after dropping the party.
    /// </summary>
    private void CancelParty()
    {
        m_partyState = ePartyState.None;
        SystemSteam.CancelLobby();
        if (m_roomState == SystemNet.eRoomState.None)
        {
            Disconnect();
        }
    }
    /// <summary>
    /// The member path also stops the friend lookup so Update no longer polls for the host's room.
    /// It disconnects only when idle and connected.
    /// </summary>
    public void LeaveParty()
    {
        if (DEBUG_LOG) Debug.Log("LeaveParty() with state: " + m_partyState);
        if (m_partyState == ePartyState.Host)
        {
            CancelParty();
        }
        else if (m_partyState == ePartyState.Member)
        {
            m_partyState = ePartyState.None;
            m_requestedFriendData = false;
            m_timeSinceRequestedFriendData = 0f;
            
            SystemSteam.LeaveLobby();
            if (m_roomState == SystemNet.eRoomState.None && IsConnectedToPhoton)
            {
                Disconnect();
            }
        }
        else
        {
            if (DEBUG_LOG) Debug.Log("Left party when we weren't in one");
        }
    }
    public bool GetPartyAllowJoin()
    {
        return SystemSteam.GetFriendsCanJoin();
    }
    public void SetPartyAllowJoin(bool allowJoin)
    {
        SystemSteam.SetFriendsCanJoin(allowJoin);
    }
    /// <summary>
    /// True while any Steam lobby member other than ourselves has not yet appeared among the Photon
    /// players. Ids are compared as Steam ids because those are the Photon user ids.
    /// </summary>
    public bool GetWaitingForPartyToJoin()
    {
        if (!IsOnline || m_partyState == ePartyState.None) {
            return false;
        }
        var friendIds = SystemSteam.GetLobbyPlayerIds();
        foreach (var friendId in friendIds)
        {
            if (friendId != SystemSteam.GetSteamId() &&
                !Array.Exists(PhotonNetwork.otherPlayers, item => item.UserId == friendId))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns -1 when the user is not among the other players in the room, which includes the
    /// local user.
    /// </summary>
    public int GetFriendNetworkId(string friendUserId)
    {
        var photonPlayer = Array.Find(PhotonNetwork.otherPlayers, item => item.UserId == friendUserId);
        if (photonPlayer != null) {
            return photonPlayer.ID;
        }
        return -1;
    }

    /// <summary>
    /// A local target is handled by a direct call with sender id -1 and never touches the network.
    /// A remote target gets a reliable event addressed only to its actor number.
    /// </summary>
    public void SendGlobalEvent(eNetEvent eventId, PhotonPlayer target, params object[] objs)
    {
        if (target.IsLocal)
        {
            OnNetEvent((byte)eventId, objs, -1);
        }
        else
        {
            RaiseEventOptions options = new RaiseEventOptions();
            options.TargetActors = new int[] { target.ID };
            PhotonNetwork.RaiseEvent((byte)eventId, objs, true, options);
        }
    }

    /// <summary>
    /// Unlike the overload above, always raises a network event, even when the target is the local
    /// player.
    /// </summary>
    public void SendGlobalEventViaServer(eNetEvent eventId, PhotonPlayer target, params object[] objs)
    {
        RaiseEventOptions options = new RaiseEventOptions();
        options.TargetActors = new int[] { target.ID };
        PhotonNetwork.RaiseEvent((byte)eventId, objs, true, options);
    }

    /// <summary>
    /// objs[0] must be a boxed int player index. An unknown player drops the event silently. The
    /// event runs locally when we are master and it targets the master, or when that player has no
    /// network id yet; otherwise it goes to the ReceiverGroup overload of SendGlobalEvent.
    /// </summary>
    public void SendGlobalPlayerEvent(eNetEvent rfcId, ReceiverGroup target, params object[] objs)
    {
        PlayerData data = SystemPlayers.GetPlayer((int)objs[0]);
        if (data == null)
        {
            return;
        }
        bool runLocal = (PhotonNetwork.isMasterClient && target == ReceiverGroup.MasterClient) || !data.HasNetworkId();
        if (runLocal)
        {
            OnNetEvent((byte)rfcId, objs, -1);
        }
        else
        {
            SendGlobalEvent(rfcId, target, objs);
        }
    }

    /// <summary>
    /// Target All runs locally and is then sent to Others, so each client handles it once.
    /// MasterClient on the master runs only locally. Others goes only over the network. When not
    /// online, only the local part runs, so Others then does nothing.
    /// </summary>
    public void SendGlobalEvent(eNetEvent rfcId, ReceiverGroup target, params object[] objs)
    {
        bool runLocal = PhotonNetwork.isMasterClient && target == ReceiverGroup.MasterClient;
        if (target == ReceiverGroup.All || runLocal)
        {
            OnNetEvent((byte)rfcId, objs, -1);
        }
        if (IsOnline && !runLocal)
        {
            if (target == ReceiverGroup.All)
            {
                target = ReceiverGroup.Others;
            }
            RaiseEventOptions options = new RaiseEventOptions();
            options.Receivers = target;
            PhotonNetwork.RaiseEvent((byte)rfcId, objs, true, options);
        }
    }

    /// <summary>
    /// Same local and remote routing as SendGlobalEvent, but the network part is cached in the
    /// room. A removal for this event code is raised first, then the new payload is added with
    /// global caching, so players joining later receive only the latest payload.
    /// </summary>
    public void SendGlobalEventCached(eNetEvent rfcId, ReceiverGroup target, params object[] objs)
    {
        bool runLocal = PhotonNetwork.isMasterClient && target == ReceiverGroup.MasterClient;
        if (target == ReceiverGroup.All || runLocal)
        {
            OnNetEvent((byte)rfcId, objs,-1);
        }
        if (IsOnline && !runLocal)
        {
            if (target == ReceiverGroup.All)
            {
                target = ReceiverGroup.Others;
            }
            RaiseEventOptions options = new RaiseEventOptions();
            options.CachingOption = EventCaching.RemoveFromRoomCache;
            options.Receivers = target;
            PhotonNetwork.RaiseEvent((byte)rfcId, null, true, options);

            options = new RaiseEventOptions();
            options.CachingOption = EventCaching.AddToRoomCacheGlobal;
            options.Receivers = target;
            PhotonNetwork.RaiseEvent((byte)rfcId, objs, true, options);
        }
    }

    /// <summary>
    /// Sets the flag that makes Update send queued outgoing commands on every frame from then on.
    /// </summary>
    public void SendRPCsImmediately()
    {
        m_sendRpcsOnUpdate = true;
    }

    /// <summary>
    /// Drops the nine-digit prefix that CreateNetPlayerName adds: "123456789Alex" becomes "Alex".
    /// Names of nine characters or fewer return an empty string.
    /// </summary>
    public string GetPlayerName()
    {
        if (PhotonNetwork.playerName.Length > 9)
        {
            return PhotonNetwork.playerName.Substring(9);
        }
        return string.Empty;
    }

    /// <summary>
    /// Strips the same nine-character prefix from the nickname of the player with that network id.
    /// An unknown id returns an empty string.
    /// </summary>
    public string GetPlayerName(int networkId)
    {
        var photonPlayer = Array.Find(PhotonNetwork.playerList, item => item.ID == networkId);
        if (photonPlayer != null)
        {
            return photonPlayer.NickName.Substring(9);
        }
        return string.Empty;
    }

    /// <summary>
    /// The Steam host name is used while a party lobby is created or joined; otherwise the local
    /// name without its prefix.
    /// </summary>
    public string GetHostPlayerName()
    {
        if (SystemSteam.GetLobbyState() == SystemSteam.eLobbyState.Created || SystemSteam.GetLobbyState() == SystemSteam.eLobbyState.Joined)
        {
            return SystemSteam.GetHostPlayerName();
        }
        return GetPlayerName();
    }

    public void RfcTest(string str)
    {
        Debug.Log("Test rfc worked: " + str);
        if (DEBUG_LOG) Debug.Log(("RFC: " + str));
    }

    /// <summary>
    /// Maps a height from 0 to 1 onto the full ushort range, then shifts it into a signed short.
    /// For example, 0.5 gives RoundToInt(32767.5) = 32768, which ConvertShort turns into 0.
    /// Decoding 0 gives 32768 / 65535, about 0.50001, clamped to 0 to 1.
    /// </summary>
    public static short ConvertHeight(float value)
    {
        return ConvertShort((ushort)Mathf.RoundToInt(value * 65535f));
    }
    public static float ConvertHeight(short value)
    {
        return Mathf.Clamp01((float)ConvertShort(value) / 65535f);
    }

    /// <summary>
    /// The angle goes through SystemReplay's ushort encoding and is then shifted into the signed
    /// range, so both directions stay inverse pairs.
    /// </summary>
    public static short ConvertAngle(float value)
    {
        return ConvertShort(SystemReplay.ConvertAngle(value));
    }
    public static float ConvertAngle(short value)
    {
        return SystemReplay.ConvertAngle(ConvertShort(value));
    }

    /// <summary>
    /// Shifts unsigned into signed range by subtracting 32768: 0 becomes -32768, 65535 becomes
    /// 32767, and 40000 becomes 7232. The overload below adds 32768 back.
    /// </summary>
    public static short ConvertShort(ushort value)
    {
        return (short)(value + -32768);
    }
    public static ushort ConvertShort(short value)
    {
        return (ushort)(value - -32768);
    }

    /// <summary>
    /// Rebuilds the name on every connection. The prefix is kept in m_netPlayerNamePrefix, so only
    /// the persona or user name part can change.
    /// </summary>
    public override void OnConnectedToPhoton()
    {
        if (DEBUG_LOG) Debug.Log("OnConnectedToPhoton");
        PhotonNetwork.playerName = CreateNetPlayerName();
    }

    /// <summary>
    /// Only reports the failure when matchmaking was in progress; a failed background connection
    /// stays silent.
    /// </summary>
    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        if (DEBUG_LOG) Debug.Log("Failed to connect: " + cause);
        if (m_roomState != SystemNet.eRoomState.None)
        {
            DisconnectAndReturnToMenu();
            SystemDebug.ShowError("Unable to connect to the network\nfor online play.\nCheck your connection and try again. \n\nCause: " + GetDisconnectCauseString(cause), "Failed to connect");
        }
    }

    /// <summary>
    /// In the reconnect path, a successful rejoin request loads the loading scene and returns with
    /// the room state kept. Otherwise the room state is cleared, and a party host tells Steam it
    /// has left its room.
    /// </summary>
    public override void OnDisconnectedFromPhoton()
    {
        if (m_attemptingReconnect)
        {
            if (PhotonNetwork.ReconnectAndRejoin())
            {
                PhotonNetwork.LoadLevel("SceneLoad");
                return;
            }
            else
            {
                Debug.Log("Failed to reconnect");
                DisconnectAndReturnToMenu();
            }
        }
        m_roomState = eRoomState.None;
        if (m_partyState == ePartyState.Host)
        {
            SystemSteam.OnPartyHostLeftRoom();
        }
    }
    
    /// <summary>
    /// Only reacts while a room state is set. Because ALLOW_RECONNECT is false, every such failure
    /// takes the second branch, returns to the menu and shows the cause.
    /// </summary>
    public override void OnConnectionFail(DisconnectCause cause)
    {
        if (m_roomState != eRoomState.None)
        {
            if (ALLOW_RECONNECT && !m_attemptingReconnect)
            {
                m_attemptingReconnect = true;
                SystemDebug.ShowError("You have disconnected from the network. \nAttempting to reconnect. \n\nCause: " + GetDisconnectCauseString(cause), "Disconnected");
            }
            else
            {
                DisconnectAndReturnToMenu();
                m_attemptingReconnect = false;
                SystemDebug.ShowError("You have disconnected from the network. \nCheck your connection and try again. \n\nCause: " + GetDisconnectCauseString(cause), "Disconnected");
            }
        }
    }

    /// <summary>
    /// Gives five causes a readable text; any other cause falls back to its enum name.
    /// </summary>
    private string GetDisconnectCauseString(DisconnectCause cause) {
        string causeStr = cause.ToString();
        switch (cause)
        {
            case DisconnectCause.DisconnectByServerTimeout:
                causeStr = "Connection Lost";
                break;
            case DisconnectCause.DisconnectByServerLogic:
                causeStr = "Insufficent Bandwidth";
                break;
            case DisconnectCause.InvalidRegion:
                causeStr = "Invalid Region";
                break;
            case DisconnectCause.DisconnectByServerUserLimit:
                causeStr = "Server User Limit Reached";
                break;
            case DisconnectCause.MaxCcuReached:
                causeStr = "Server Full";
                break;
        }
        return causeStr;
    }

    /// <summary>
    /// Only reports when the player was trying to go online, mirroring OnFailedToConnectToPhoton.
    /// </summary>
    public override void OnPhotonMaxCccuReached() {
        if (m_roomState != eRoomState.None)
        {
            DisconnectAndReturnToMenu();
            SystemDebug.ShowError("Unable to connect to the network\nfor online play.\nAll servers are currently full.\nPlease try again later.", "Failed to Connect");
        }
    }

    /// <summary>
    /// Picks the next matchmaking step from the state saved before connecting. Private creation
    /// calls CreateRoom. Public joining, party hosts and non-party players join a random room. A
    /// party member, whose room type JoinPartyRoom set to Unknown, starts looking up the host's
    /// room. In offline mode it returns early.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        if (!IsConnectedToPhoton)
        {
            return;
        }
        
        if (m_roomState == eRoomState.Creating && m_roomType == eRoomType.Private)
        {
            if (DEBUG_LOG) Debug.Log("OnConnectedToMaster: Party Host Private");
            CreateRoom();
        }
        if (m_roomState == eRoomState.Joining)
        {
            if (m_roomType == eRoomType.Public)
            {
                if (DEBUG_LOG) Debug.Log("OnConnectedToMaster: Joining Random Public");
                JoinRandomRoom();
            }
            else if (m_partyState == ePartyState.Member)
            {
                if (DEBUG_LOG) Debug.Log("OnConnectedToMaster: Party Member");
                RequestPartyRoomFriendData();
            }
            else if (m_partyState == ePartyState.Host)
            {
                if (DEBUG_LOG) Debug.Log("OnConnectedToMaster: Party Host");
                JoinRandomRoom();
            }
            else
            {
                if (DEBUG_LOG) Debug.Log("OnConnectedToMaster: Not in party");
                JoinRandomRoom();
            }
        }
    }

    /// <summary>
    /// When a random join finds no room, this client becomes the creator of a public room and its
    /// host. In any other state it resets to offline and offers a retry. Disconnect sets the state
    /// back to None first, so StartMatchmakingPublic's guard passes on retry.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if (m_roomState == eRoomState.Joining)
        {
            m_roomState = eRoomState.Creating;
            m_roomType = eRoomType.Public;
            m_isRoomHost = true;

            CreateRoom();
        }
        else
        {
            if (DEBUG_LOG) Debug.Log("OnPhotonRandomJoinFailed: " + codeAndMsg[0] + ": " + codeAndMsg[1]);
            Disconnect();
            Systems.Gui.ShowPrompt("Error", "Failed to join room.\n\n" + GetDebugStringRoomState() + "\n\n" + codeAndMsg[0] + ": " + codeAndMsg[1], "Retry", StartMatchmakingPublic, "Cancel");
        }
    }

    /// <summary>
    /// A party member retries the host lookup for every error code; the two codes checked only
    /// change how the failure is logged. Other joiners or creators drop their party, disconnect and
    /// see the error.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        if (DEBUG_LOG) Debug.Log("OnPhotonJoinRoomFailed: " + codeAndMsg[0] + ": " + codeAndMsg[1] + ", " + this.GetDebugStringRoomState());

        if (m_roomState == SystemNet.eRoomState.Joining && m_partyState == SystemNet.ePartyState.Member)
        {
			RequestPartyRoomFriendData();

            //If joining Party, keep requesting the host's room until it can be joined
            if ((short)codeAndMsg[0] == 32758)
            {
                if (DEBUG_LOG) Debug.Log("Error: Tried to join game that doesn't exist, calling RequestPartyRoomFriendData() again");
            }
            else if ((short)codeAndMsg[0] == 32765 && DEBUG_LOG)
            {
                Debug.LogError("Error: Tried to join game that doesn't exist, calling RequestPartyRoomFriendData() again");
            }
        }
        else if (m_roomState == SystemNet.eRoomState.Joining || m_roomState == SystemNet.eRoomState.Creating)
        {
            if (m_partyState != ePartyState.Member)
            {
                //Failed to join game via matchmaking, show error and go to main menu
                LeaveParty();
                Disconnect();

                SystemDebug.ShowError("Failed to join game.\n\nError details:\n\n" + GetDebugStringRoomState() + "\n\n" + codeAndMsg[0] + ": " + codeAndMsg[1], "Error");
            }
        }
    }

    /// <summary>
    /// In a debug build both messages can appear for the same failure. Only the Creating state
    /// disconnects.
    /// </summary>
    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        if (DEBUG_LOG)
            Debug.Log("OnPhotonCreateRoomFailed: " + GetDebugStringRoomState() + "\n\n" + codeAndMsg[0] + ": " + codeAndMsg[1]);

        if (Debug.isDebugBuild)
        {
            SystemDebug.ShowError("Failed to create network room.\n\n" + GetDebugStringRoomState() + "\n\n" + codeAndMsg[0] + ": " + codeAndMsg[1], "Error");
        }
        if (m_roomState == SystemNet.eRoomState.Creating)
        {
            SystemDebug.ShowError("An error occurred attempting to host a match.\n\nError details:\n\n" + GetDebugStringRoomState() + "\n\n" + codeAndMsg[0] + ": " + codeAndMsg[1], "Error");
            Disconnect();
        }
    }
    
    /// <summary>
    /// Runs after joining or creating an online room. It fixes the home team, publishes it, adjusts
    /// room visibility and size, and only then marks the state Joined and tells the player system.
    /// Joins in any unexpected state are reported and ignored, except during a reconnect.
    /// </summary>
    public override void OnJoinedRoom()
    {
        if (PhotonNetwork.offlineMode)
        {
            return;
        }
        if (m_roomState != eRoomState.Joining && m_roomState != eRoomState.Creating)
        {
            if (m_attemptingReconnect)
            {
                //Ignore, did reconnect
            }
            else 
            {
                SystemDebug.ShowError("Joined Room unexpectedly. \n\n" + GetDebugStringRoomState(), "Error");
            }
            return;
        }

        if (DEBUG_LOG) Debug.Log("OnJoinedRoom: " + GetDebugStringRoomState());

        // Reset each join, so private rooms keep -1 and publish false as their home-team flag.
        m_homeTeam = -1;
        if (m_roomType == eRoomType.Public)
        {
            if (PhotonNetwork.isMasterClient)
            {
                // The first player in a public room picks a team at random. Other players derive
                // theirs from it, either from the party through Steam or from the master's HT
                // property.
                m_homeTeam = ((UnityEngine.Random.value > 0.5f) ? 0 : 1);
            }
            else if (m_partyState == ePartyState.Member)
            {
                m_homeTeam = SystemSteam.GetPartyHomeTeam();
            }
            else
            {
                object obj;
                if (PhotonNetwork.masterClient.CustomProperties.TryGetValue(PROPERTY_PLR_HOMETEAM, out obj))
                {
                    // Takes the opposite of the master's team. A master on team 1 publishes true,
                    // so this joiner becomes team 0.
                    m_homeTeam = ((bool)obj ? 0 : 1);
                }
            }
        }

        PhotonPlayer local = PhotonNetwork.player;
        Hashtable updateData = new Hashtable();
        updateData.Add(PROPERTY_PLR_HOMETEAM, m_homeTeam == 1);
        local.SetCustomProperties(updateData);

        // The opponent entering a public room, or the host of its party, hides the room from
        // random joins and sets the full player limit. A party host also reserves slots for its
        // Steam lobby members as expected users.
        if (m_roomType == eRoomType.Public && PhotonNetwork.isMasterClient == false && m_partyState != ePartyState.Member)
        {
            PhotonNetwork.room.IsVisible = false;
            PhotonNetwork.room.MaxPlayers = GetMaxPlayersInRoom();
            if (m_partyState == ePartyState.Host)
            {
                string[] friendIds = SystemSteam.GetLobbyPlayerIds();
                DebugPrintFriendIds("Adding friends to public match we joined. ", friendIds);
                PhotonNetwork.room.SetExpectedUsers(friendIds);
            }
        }

        // The master of a public room who hosts a party tracks party size so the room's reserved
        // slots can follow it. It subscribes only when no handler is registered yet.
        if (m_roomType == eRoomType.Public && PhotonNetwork.isMasterClient && m_partyState == ePartyState.Host)
        {
            if (DEBUG_LOG) Debug.Log("Registered for party change callback");
            if (Systems.Steam.CallbackOnPartySizeChanged == null)
            {
                Systems.Steam.CallbackOnPartySizeChanged += CallbackOnPartySizeChanged;
            }
        }

        // Passes this room's region and team to Steam. Party members later read a region through
        // GetPartyRegion in JoinPartyRoom and a team through GetPartyHomeTeam in OnJoinedRoom.
        if (m_partyState == ePartyState.Host)
        {
            SystemSteam.OnPartyHostJoinedRoom(PhotonNetwork.CloudRegion.ToString(), this.m_homeTeam);
        }

        m_roomState = eRoomState.Joined;
        Systems.Players.OnNetJoinedRoom();
    }
    
    /// <summary>
    /// Photon calls this before OnJoinedRoom for the creator. Here the owner only publishes the
    /// public flag, and room state changes wait for OnJoinedRoom.
    /// </summary>
    public override void OnCreatedRoom()
    {
        if (PhotonNetwork.offlineMode)
        {
            return;
        }
        if (m_roomState == eRoomState.Creating)
        {
            SetRoomPropertiesOnCreated();
            if (m_roomType == eRoomType.Public)
            {
                if (DEBUG_LOG) Debug.Log("OnCreatedRoom: Public");
            }
            else
            {
                if (DEBUG_LOG) Debug.Log("OnCreatedRoom: Private");
            }
        }
        else
        {
            SystemDebug.ShowError("Created Room unexpectedly. \n\n" + GetDebugStringRoomState(), "Error");
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (DEBUG_LOG) Debug.Log("Player Joined: " + player.ID + " " + player.NickName);

        Systems.Players.OnNetPlayerJoin(player);
        Systems.Match.OnNetPlayerJoin(player);
    }

    /// <summary>
    /// When hosting a public match and the leaver was not a party member, checks whether any
    /// non-party player remains. If none remain, the room is reopened for random joins. A solo host
    /// goes back to two players with no reserved slots. A party host reserves slots for the lobby
    /// and allows at least two players, for example Max(2, 0 + 1) = 2 for an empty lobby.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (DEBUG_LOG) Debug.Log("Player Left: " + player.ID + " " + player.NickName);

        Systems.Players.OnNetworkPlayerDisconnected(player.ID);
        if (m_roomType == eRoomType.Public && PhotonNetwork.isMasterClient && PhotonNetwork.player.ID != player.ID)
        {
            string lobbyId = player.UserId;
            if (!Array.Exists(SystemSteam.GetLobbyPlayerIds(), item => item == lobbyId))
            {
                bool anyOtherPlayers = false;
                foreach (var otherPlayer in PhotonNetwork.otherPlayers)
                {
                    lobbyId = otherPlayer.UserId;
                    if (otherPlayer != player && !Array.Exists(SystemSteam.GetLobbyPlayerIds(), item => item == lobbyId))
                    {
                        anyOtherPlayers = true;
                        break;
                    }
                }
                if (!anyOtherPlayers)
                {
                    if (DEBUG_LOG) Debug.Log("Last player of other team left public match we're hosting. Making room visible again.");
                    if (m_partyState == ePartyState.None)
                    {
                        PhotonNetwork.room.ClearExpectedUsers();
                        PhotonNetwork.room.MaxPlayers = 2;
                    }
                    else
                    {
                        PhotonNetwork.room.SetExpectedUsers(SystemSteam.GetLobbyPlayerIds());
                        PhotonNetwork.room.MaxPlayers = Mathf.Max(2, SystemSteam.GetLobbyPlayerCount() + 1);
                    }
                    PhotonNetwork.room.IsVisible = true;
                }
                else
                {
                    if (DEBUG_LOG) Debug.Log("Player of other team left public match we're hosting. (But there's others still on the team, so doing nothing.)");
                }
            }
        }
    }

    /// <summary>
    /// Only reacts when this client becomes master. It marks itself as room host and reports if the
    /// room was not fully joined.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient == PhotonNetwork.player)
        {
            if (m_roomState != SystemNet.eRoomState.Joined)
            {
                SystemDebug.ShowError("Master client switched to player with unexpected state. " + GetDebugStringRoomState(), "Error");
            }
            this.m_isRoomHost = true;
        }
    }

    /// <summary>
    /// Converts the public flag back into m_roomType, then forwards every changed property to the
    /// match system when that system exists.
    /// </summary>
    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        object obj;
        if (propertiesThatChanged.TryGetValue(PROPERTY_ROOM_ISPUBILC, out obj))
        {
            m_roomType = ((bool)obj ? eRoomType.Public : eRoomType.Private);
        }
        if (Singleton<SystemMatch>.GetValid())
        {
            Systems.Match.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
        }
    }

    /// <summary>
    /// Keeps a single instance across scene loads and configures PhotonNetwork. It subscribes to
    /// Photon events and starts in offline mode with a local room, so PUN calls work before any
    /// online matchmaking.
    /// </summary>
    private void Awake()
    {
        if (m_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        m_instance = this;
        DontDestroyOnLoad(this);

        PhotonNetwork.logLevel = m_logLevel;
        PhotonNetwork.QuickResends = m_quickResendAttempts;
        PhotonNetwork.MaxResendsBeforeDisconnect = m_maxResendsBeforeDisconnect;
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.automaticallySyncScene = true;

        PhotonNetwork.OnEventCall += OnNetEvent;

        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("Offline Room");
    }

    /// <summary>
    /// Registers save syncing and Steam party callbacks. With Steam running, the Steam id becomes
    /// the Photon user id, which the lobby and Photon player comparisons in this class depend on.
    /// </summary>
    private void Start()
    {
        Systems.Save.CallbackSync += Sync;
        PhotonNetwork.logLevel = m_logLevel;
        PhotonNetwork.playerName = CreateNetPlayerName();
        if (SystemSteam.Initialized)
        {
            AuthenticationValues steamAuth = new AuthenticationValues(SystemSteam.GetSteamId());
            PhotonNetwork.AuthValues = steamAuth;
        }

        Systems.Steam.CallbackOnCreatedPartyLobby += CallbackOnCreatedPartyLobby;
        Systems.Steam.CallbackOnJoinedPartyLobby += CallbackOnJoinedPartyLobby;
        Systems.Steam.CallbackOnLeftPartyLobby += CallbackOnLeftPartyLobby;
        Systems.Steam.CallbackOnPartySizeChanged += CallbackOnPartySizeChanged;
    }

    /// <summary>
    /// The prefix is drawn once from 100000000 to 999999998, because Random.Range's int maximum is
    /// exclusive. It therefore always has nine digits, matching the nine characters GetPlayerName
    /// strips.
    /// </summary>
    private string CreateNetPlayerName()
    {
        if (m_netPlayerNamePrefix <= 0)
        {
            m_netPlayerNamePrefix = UnityEngine.Random.Range(100000000, 999999999);
        }

        if (SystemSteam.Initialized)
        {
            return m_netPlayerNamePrefix.ToString() + SystemSteam.GetPersonaName();
        }
        return m_netPlayerNamePrefix.ToString() + Environment.UserName;
    }

    /// <summary>
    /// Each frame it refreshes the log level and debug readouts, flushes commands if requested, and
    /// drives a party member toward the host's room. It also drops a Member state that no longer
    /// matches a Steam lobby, runs sanity checks and handles the lag simulation toggle.
    /// </summary>
    private void Update()
    {
        PhotonNetwork.logLevel = m_logLevel;
        if (IsOnline)
        {
            if (DEBUG_LOG) SystemDebug.Log(0, "Ping: " + PhotonNetwork.GetPing());

            if (m_sendRpcsOnUpdate)
            {
                PhotonNetwork.SendOutgoingCommands();
            }
            if (DEBUG_LOG && Application.isEditor)
            {
                SystemDebug.Log(1, "Room visible: " + PhotonNetwork.room.IsVisible);
                SystemDebug.Log(2, "Room open: " + PhotonNetwork.room.IsOpen);
                SystemDebug.Log(3, "Room maxPlrs: " + PhotonNetwork.room.MaxPlayers);
            }
        }

        if (m_partyState == ePartyState.Member)
        {
            if (m_roomState == eRoomState.None)
            {
                //Keep trying to join until room is allowed to be joined

                //Request party id from steam
                string ownerId = SystemSteam.GetPartyId();
                // A member with a known lobby owner starts JoinPartyRoom once it is neither
                // joining nor online. Because this repeats every frame, a member keeps trying
                // after each reset to None.
                if (string.IsNullOrEmpty(ownerId) == false)
                {
                    if (IsJoining == false && IsOnline == false)
                    {
                        if (DEBUG_LOG) Debug.Log("Got LobbyOwnerId: " + ownerId);
                        JoinPartyRoom();
                    }
                    else
                    {
                        if (DEBUG_LOG) Debug.Log("Got LobbyOwnerId: " + ownerId + " and already joining ");
                    }
                }
            }
            else if (m_roomState == eRoomState.Joining && IsConnectedToPhoton && m_requestedFriendData)
            {
                //Find host friend data, join it's room if it's there
                FriendInfo friend = null;

                if (PhotonNetwork.Friends != null)
                {
                    friend = PhotonNetwork.Friends.Find(item => item.UserId == SystemSteam.GetPartyId());
                }

                if (friend == null || !friend.IsInRoom)
                {
                    if (friend == null && PhotonNetwork.Friends != null)
                    {
                        string str = "Joining Party: can't find friend (" + SystemSteam.GetPartyId() + ") in list: ";
                        foreach (FriendInfo f in PhotonNetwork.Friends)
                        {
                            str += f.UserId + ", ";
                        }
                        if (DEBUG_LOG) Debug.Log(str);
                    }

                    //Couldn't find friend in found friend data, or friend isn't in a room yet, try again
                    m_timeSinceRequestedFriendData += Time.deltaTime;
                    if (m_timeSinceRequestedFriendData > 1.0f)
                    {
                        m_timeSinceRequestedFriendData = 0f;
                        PhotonNetwork.FindFriends(new string[] { SystemSteam.GetPartyId() });
                        if (DEBUG_LOG) Debug.Log("Joining Party: Still searching for friend: " + SystemSteam.GetPartyId());
                    }
                }
                else if (friend.IsInRoom)
                {
                    // Waits while Steam reports that joining is not allowed. Clearing the request
                    // flag stops polling; a failed join comes back through OnPhotonJoinRoomFailed,
                    // which requests again.
                    if (!SystemSteam.GetDontAllowJoin())
                    {
                        //Join friend's room
                        if (DEBUG_LOG) Debug.Log("Joining Party: Found Party Host room- Joining it");
                        m_requestedFriendData = false;
                        PhotonNetwork.JoinRoom(friend.Room);
                    }
                }
            }
        }

        
        if (m_partyState == ePartyState.Member)
        {
            // A Member whose Steam lobby is neither joined nor joining is treated as having left
            // the lobby.
            if (SystemSteam.GetLobbyState() != SystemSteam.eLobbyState.Joined && SystemSteam.GetLobbyState() != SystemSteam.eLobbyState.Joining)
            {
                if (DEBUG_LOG) Debug.Log("Party State is Member, but aren't in/joining a steam lobby. Leaving Party.");
                this.CallbackOnLeftPartyLobby();
            }
        }

        this.UpdateSanityChecks();

        // With debug enabled, holding backquote and pressing N toggles the lag simulation overlay,
        // and the cursor's visibility follows it.
        if (SystemDebug.GetEnabled() && UnityEngine.Input.GetKey(KeyCode.BackQuote) && UnityEngine.Input.GetKeyDown(KeyCode.N)) {
            GetComponent<PhotonLagSimulationGui>().Visible = !GetComponent<PhotonLagSimulationGui>().Visible;
            Cursor.visible = GetComponent<PhotonLagSimulationGui>().Visible;
        }
    }

    /// <summary>
    /// Switches out of offline mode and connects. Without an explicit region it uses the player's
    /// preferred region; for public matchmaking, usw and cae are folded into us. The
    /// region-specific call is used only when the chosen region differs from the settings'
    /// preferred region.
    /// </summary>
    private void Connect(CloudRegionCode region = CloudRegionCode.none)
    {
        if (IsOnline)
        {
            return;
        }
        PhotonNetwork.offlineMode = false;

        if (region == CloudRegionCode.none)
        {
            region = Systems.OptionsData.PreferredRegion;
            if (this.m_roomType == eRoomType.Public)
            {
                if (region == CloudRegionCode.usw || region == CloudRegionCode.cae)
                {
                    region = CloudRegionCode.us;
                }
            }
        }

        if (region != CloudRegionCode.none && region != PhotonNetwork.PhotonServerSettings.PreferredRegion)
        {
            PhotonNetwork.ConnectToRegion(region, Get.m_version.ToString());
        }
        else
        {
            PhotonNetwork.ConnectUsingSettings(Get.m_version.ToString());
        }
    }
    
    /// <summary>
    /// Refuses when not connected or already in a room. A party host sizes the room for its Steam
    /// lobby ids plus two, for example 4 for two ids, publishes user ids and reserves slots for
    /// those ids. The room is visible only when public. Anyone else gets a two-player room with no
    /// reserved slots.
    /// </summary>
    private bool CreateRoom()
    {
        if (!IsConnectedToPhoton)
        {
            SystemDebug.ShowError("Attempted to create room when not connected", "Error");
            return false;
        }
        if (PhotonNetwork.inRoom)
        {
            SystemDebug.ShowError("Attempted to create room when already in one", "Error");
            return false;
        }
        bool createDone = false;
        if (m_partyState == ePartyState.Host)
        {
            var friendIds = SystemSteam.GetLobbyPlayerIds();
            RoomOptions options = new RoomOptions()
            {
                MaxPlayers = (byte)(friendIds.Length + 2),
                IsVisible = (this.m_roomType == eRoomType.Public),
                PublishUserId = true,
            };
            if (ALLOW_RECONNECT)
            {
                // Player time-to-live in milliseconds, so a dropped player's slot is held for 10
                // seconds.
                options.PlayerTtl = 10 * 1000;
            }
            createDone = PhotonNetwork.CreateRoom(null, options, null, friendIds);
            DebugPrintFriendIds("Creating room for party. ", friendIds);
        }
        else
        {
            if (m_roomType == eRoomType.Private)
            {
                Debug.LogWarning("Attempted to create private room without being host, this shouldn't happen afaik (no one else would be able to join, may as well be offline)");
            }

            RoomOptions options = new RoomOptions();
            options.MaxPlayers = 2;
            createDone = PhotonNetwork.CreateRoom(null, options, null, new string[0]);
        }
        return createDone;
    }

    private void JoinRandomRoom() {
        PhotonNetwork.JoinRandomRoom();
    }

    /// <summary>
    /// Joins the party host's room as a member. The host's region comes from Steam and is used for
    /// the connection. An unexpected room state or a connection already in another region resets to
    /// offline and offers a retry. The room type is set to Unknown so OnConnectedToMaster takes the
    /// party member branch.
    /// </summary>
    private void JoinPartyRoom()
    {
        if (DEBUG_LOG) Debug.Log("JoinPartyRoom");
        if (m_roomState != eRoomState.None)
        {
            Disconnect();
            Systems.Gui.ShowPrompt("Error", "Failed to join room.\n\nUnhandled room state in JoinPartyRoom: " + GetDebugStringRoomState(), "Retry", JoinPartyRoom, "Cancel");
            return;
        }

        CloudRegionCode region = CloudRegionCode.none;
        if (PartyState == ePartyState.Member)
        {
            region = (CloudRegionCode)Enum.Parse(typeof(CloudRegionCode), SystemSteam.GetPartyRegion());
        }

        if (HasStartedConnectionToPhoton && region != CloudRegionCode.none && region != PhotonNetwork.CloudRegion)
        {

            Disconnect();
            Debug.LogWarning("Joining party when already in a match. Shouldn't get here!");
            Systems.Gui.ShowPrompt("Error", "Failed to join room.\n\nAlready connected to another region", "Retry", JoinPartyRoom, "Cancel");
            return;
        }

        m_roomState = eRoomState.Joining;
        m_isRoomHost = false;
        m_roomType = eRoomType.Unknown;
        m_requestedFriendData = false;

        if (!HasStartedConnectionToPhoton)
        {
            Connect(region);
        }
        if (IsConnectedToPhoton)
        {
            RequestPartyRoomFriendData();
        }
    }

    /// <summary>
    /// FindFriends answers asynchronously into PhotonNetwork.Friends, which Update inspects.
    /// Resetting the timer gives the answer a full second before the next request.
    /// </summary>
    private void RequestPartyRoomFriendData()
    {
        if (DEBUG_LOG) Debug.Log("RequestPartyRoomFriendData: HostId: " + SystemSteam.GetPartyId());
        PhotonNetwork.FindFriends(new string[] { SystemSteam.GetPartyId() });
        m_requestedFriendData = true;
        m_timeSinceRequestedFriendData = 0f;
    }

    /// <summary>
    /// The match is quit only after a full join. Leaving the party comes before the final
    /// Disconnect, which always ends offline.
    /// </summary>
    private void DisconnectAndReturnToMenu()
    {
        if (m_roomState == eRoomState.Joined)
        {
            Systems.Match.QuitMatchViaNetwork();
        }
        LeaveParty();
        Disconnect();
    }

    /// <summary>
    /// Receives both direct local calls and Photon events. The content must be an object array
    /// whose element types match the handler chosen by the event code. The sender id is not used,
    /// and unknown codes are ignored.
    /// </summary>
    private void OnNetEvent(byte eventcode, object content, int senderId) {
        object[] arr = (object[])content;
        switch ((eNetEvent)eventcode)
        {
            case eNetEvent.Test: RfcTest((string)arr[0]); break;
            case eNetEvent.RequestPlayerId: Systems.Players.NetRequestPlayerId((int)arr[0], (int)arr[1]); break;
            case eNetEvent.AssignPlayerId: Systems.Players.NetAssignPlayerId((int)arr[0], (int)arr[1], (int)arr[2]); break;
            case eNetEvent.RemovePlayer: Systems.Players.NetRemovePlayer((int)arr[0]); break;
            case eNetEvent.SetPlayerReady: Systems.Players.NetSetPlayerReady((int)arr[0], (bool)arr[1]); break;
            case eNetEvent.SetPlayerTeam: Systems.Players.NetSetPlayerTeam((int)arr[0], (int)arr[1]); break;
            case eNetEvent.SetPlayerParts: Systems.Players.NetSetPlayerParts((int)arr[0], (byte[])arr[1], (short)arr[2]); break;
            case eNetEvent.MatchSync: Systems.Match.RfcMatchSync((float)arr[0], (byte)arr[1], (byte)arr[2], (byte)arr[3]); break;
            case eNetEvent.PartyQuitMatch: Systems.Match.RfcPartyQuitMatch(); break;
        }
    }

    private string GetDebugStringRoomState()
    {
        return "JoinState: " + m_roomState + ", " + m_roomType + (this.m_isRoomHost ? " Room Host" : " Room Client");
    }

    /// <summary>
    /// Logs the ids with a prefix and returns the same array; a null array only logs the prefix.
    /// </summary>
    private string[] DebugPrintFriendIds(string prefix, string[] friendIds)
    {
        string str = prefix + " Friend ids: ";
        if (friendIds != null)
        {
            foreach (string friend in friendIds)
            {
                str += friend + ", ";
            }
        }
        Debug.Log(str);
        return friendIds;
    }

    /// <summary>
    /// Saves and loads the Steam friends-can-join setting under one key. On load the stored value
    /// is pushed back to Steam.
    /// </summary>
    private void Sync(SaveHelper save)
    {
        bool friendsCanJoin = SystemSteam.GetFriendsCanJoin();
        save.Sync("net.pj", ref friendsCanJoin);
        if (save.IsLoading)
        {
            SetPartyAllowJoin(friendsCanJoin);
        }
    }

    /// <summary>
    /// A lobby created without HostParty having set the Host state is cancelled at once.
    /// </summary>
    private void CallbackOnCreatedPartyLobby()
    {
        if (m_partyState != ePartyState.Host)
        {
            SystemDebug.ShowError("Created party lobby when not hosting, canceling party lobby", "Error");
            SystemSteam.CancelLobby();
        }
    }

    /// <summary>
    /// Joining a Steam lobby makes this client a member and ends any current online session and
    /// match. With the room state back at None, Update then starts JoinPartyRoom.
    /// </summary>
    private void CallbackOnJoinedPartyLobby()
    {
        m_partyState = ePartyState.Member;
        Disconnect();
        Systems.Match.QuitMatchViaNetwork();
    }

    /// <summary>
    /// A member who loses the lobby is told the leader left and is returned to the menu. Any
    /// remaining party state is then cleared through LeaveParty.
    /// </summary>
    private void CallbackOnLeftPartyLobby()
    {
        if (DEBUG_LOG) Debug.Log("LeftPartyLobby: PartyState = " + m_partyState);
        if (Systems.Lobby != null && m_partyState == ePartyState.Member)
        {
            Systems.Gui.ShowPrompt("Disconnected", "Your party leader left! Returned to main menu", "ok", null, null);
            Disconnect();
            Systems.Match.QuitMatchViaNetwork();
        }
        if (m_partyState != ePartyState.None)
        {
            LeaveParty();
        }
    }

    /// <summary>
    /// Only while hosting a joined, still visible public room: the reserved slots and player limit
    /// follow the lobby size plus one.
    /// </summary>
    private void CallbackOnPartySizeChanged()
    {
        //Host-only
        if (m_roomState == SystemNet.eRoomState.Joined &&
            PhotonNetwork.isMasterClient && m_roomType == eRoomType.Public && PhotonNetwork.room.IsVisible)
        {
            if (DEBUG_LOG) Debug.Log("Num friends changed, updating host's expected and max players to " + (SystemSteam.GetLobbyPlayerCount() + 1));

            PhotonNetwork.room.SetExpectedUsers(SystemSteam.GetLobbyPlayerIds());
            PhotonNetwork.room.MaxPlayers = SystemSteam.GetLobbyPlayerCount() + 1;
        }
    }

    /// <summary>
    /// A hidden public room hosted here must use the full player limit; any other value is logged
    /// and corrected.
    /// </summary>
    private void UpdateSanityChecks()
    {
        if (IsOnline)
        {
            if (m_roomState == SystemNet.eRoomState.Joined &&
                PhotonNetwork.isMasterClient && m_roomType == eRoomType.Public && PhotonNetwork.room.IsVisible == false)
            {
                if (PhotonNetwork.room.MaxPlayers != GetMaxPlayersInRoom())
                {
                    Debug.LogError("SanityCheck fail: Invisible public room with wrong max players");
                    PhotonNetwork.room.MaxPlayers = GetMaxPlayersInRoom();
                }
            }
        }
    }

    /// <summary>
    /// Only the owner writes the public flag, which other clients read in
    /// OnPhotonCustomRoomPropertiesChanged.
    /// </summary>
    private void SetRoomPropertiesOnCreated()
    {
        if (Systems.Net.IsOwner)
        {
            Room room = PhotonNetwork.room;
            Hashtable properties = new Hashtable();
            properties.Add(PROPERTY_ROOM_ISPUBILC, m_roomType == eRoomType.Public);
            room.SetCustomProperties(properties);
        }
    }

    public enum ePartyState
    {
        None,
        Host,
        Member
    }

    /// <summary>
    /// The member order matters: IsJoining treats every state after None as a join in progress.
    /// </summary>
    public enum eRoomState
    {
        None,
        Joining,
        Creating,
        Joined
    }

    public enum eRoomType
    {
        Unknown,
        Public,
        Private
    }
}
