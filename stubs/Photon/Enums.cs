// Stand-in for Photon PUN classic's enums (values as in PUN 1.x).

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

public enum PhotonLogLevel { ErrorsOnly, Informational }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, AllViaServer, AllBufferedViaServer }

public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

public enum EventCaching : byte { AddToRoomCache = 4, AddToRoomCacheGlobal = 5, RemoveFromRoomCache = 6 }

public enum StatusCode
{
	SecurityExceptionOnConnect = 1022, ExceptionOnConnect = 1023, Disconnect = 1025, Exception = 1026, ExceptionOnReceive = 1039,
	TimeoutDisconnect = 1040, DisconnectByServer = 1041, DisconnectByServerUserLimit = 1042, DisconnectByServerLogic = 1043
}

public enum DisconnectCause
{
	DisconnectByServerUserLimit = StatusCode.DisconnectByServerUserLimit,
	DisconnectByServerTimeout = StatusCode.DisconnectByServer,
	DisconnectByServerLogic = StatusCode.DisconnectByServerLogic,
	MaxCcuReached = 32757,
	InvalidRegion = 32756
}
