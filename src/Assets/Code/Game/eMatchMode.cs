// How a match ends: on time (Timed, the default) or on a goal count. None = not received yet (SystemMatch).
public enum eMatchMode
{
	Timed,
	Goals,
	None
}
