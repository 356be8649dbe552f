// Inspector labels for masks of eControl bits ([BitMask(typeof(eControlMask))] int fields): bit i is eControl i
[System.Flags]
public enum eControlMask
{
	WheelsLeft = 1 << (int)eControl.WheelsLeft,
	WheelsRight = 1 << (int)eControl.WheelsRight,
	BodyUp = 1 << (int)eControl.BodyUp,
	BodyDown = 1 << (int)eControl.BodyDown,
	ThrusterLeft = 1 << (int)eControl.ThrusterLeft,
	ThrusterRight = 1 << (int)eControl.ThrusterRight,
	ThrusterOn = 1 << (int)eControl.ThrusterOn,
	MagnetLeft = 1 << (int)eControl.MagnetLeft,
	MagnetRight = 1 << (int)eControl.MagnetRight,
	MagnetOn = 1 << (int)eControl.MagnetOn,
	LevelA = 1 << (int)eControl.LevelA,
	LevelB = 1 << (int)eControl.LevelB,
	LevelC = 1 << (int)eControl.LevelC,
	LevelD = 1 << (int)eControl.LevelD
}
