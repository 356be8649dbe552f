// Photon event codes of the game's global events (SystemNet.SendGlobalEvent*); Photon reserves codes 200 and up
public enum eNetEvent : byte
{
    Test = 1,
    RequestPlayerId,
    AssignPlayerId,
    RemovePlayer,
    SetPlayerReady,
    SetPlayerTeam,
    SetPlayerParts,
    MatchSync,
    PartyQuitMatch
}
