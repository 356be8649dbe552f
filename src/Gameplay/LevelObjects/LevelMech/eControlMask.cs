// Inspector labels for masks of eControl bits ([BitMask(typeof(eControlMask))] int fields): bit i is eControl i
[System.Flags]
public enum eControlMask
{
	WheelsLeft = 1 << (int)eControl.WheelsLeft,
	WheelsRight = 1 << (int)eControl.WheelsRight,
	BodyUp = 1 << (int)eControl.BodyUp,
	BodyDown = 1 << (int)eControl.BodyDown,
	MagnetLeft = 1 << (int)eControl.MagnetLeft,
	MagnetRight = 1 << (int)eControl.MagnetRight,
	LevelA = 1 << (int)eControl.LevelA
}
