// Stand-in for Photon PUN classic's enums (values as in PUN 1.x).

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

public enum PhotonLogLevel { ErrorsOnly, Informational }

/// <summary>
/// AllBuffered is 2 here but 3 in PUN.
/// </summary>
public enum PhotonTargets { All, Others, AllBuffered }

public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

public enum EventCaching : byte { AddToRoomCache = 4, AddToRoomCacheGlobal = 5, RemoveFromRoomCache = 6 }

public enum StatusCode { Disconnect }

public enum DisconnectCause { DisconnectByServerUserLimit, DisconnectByServerTimeout, DisconnectByServerLogic, MaxCcuReached, InvalidRegion }
