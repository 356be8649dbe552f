// Stand-in for Photon PUN classic's enums (values as in PUN 1.x).

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

public enum EventCaching : byte
{
	DoNotCache = 0, MergeCache = 1, ReplaceCache = 2, RemoveCache = 3, AddToRoomCache = 4, AddToRoomCacheGlobal = 5,
	RemoveFromRoomCache = 6, RemoveFromRoomCacheForActorsLeft = 7, SliceIncreaseIndex = 10, SliceSetIndex = 11,
	SlicePurgeIndex = 12, SlicePurgeUpToIndex = 13
}

public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

public enum StatusCode
{
	SecurityExceptionOnConnect = 1022, ExceptionOnConnect = 1023, Connect = 1024, Disconnect = 1025, Exception = 1026,
	QueueOutgoingReliableWarning = 1027, QueueOutgoingUnreliableWarning = 1029, SendError = 1030, QueueOutgoingAcksWarning = 1031,
	QueueIncomingReliableWarning = 1033, QueueIncomingUnreliableWarning = 1035, QueueSentWarning = 1037, ExceptionOnReceive = 1039,
	TimeoutDisconnect = 1040, DisconnectByServer = 1041, DisconnectByServerUserLimit = 1042, DisconnectByServerLogic = 1043,
	EncryptionEstablished = 1048, EncryptionFailedToEstablish = 1049
}

public enum DisconnectCause
{
	DisconnectByServerUserLimit = StatusCode.DisconnectByServerUserLimit,
	ExceptionOnConnect = StatusCode.ExceptionOnConnect,
	DisconnectByServerTimeout = StatusCode.DisconnectByServer,
	DisconnectByServerLogic = StatusCode.DisconnectByServerLogic,
	Exception = StatusCode.Exception,
	InvalidAuthentication = 32767,
	MaxCcuReached = 32757,
	InvalidRegion = 32756,
	SecurityExceptionOnConnect = StatusCode.SecurityExceptionOnConnect,
	DisconnectByClientTimeout = StatusCode.TimeoutDisconnect,
	InternalReceiveException = StatusCode.ExceptionOnReceive,
	AuthenticationTicketExpired = 32753
}
