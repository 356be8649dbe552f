// Size of the GIF saved from a replay; indexes Constants.GIF_TEXT / GIF_SIZES
public enum eReplayGifType
{
	Disabled,
	XSmall,
	Small,
	Medium,
	Large,
	XLarge,
	Full
}
