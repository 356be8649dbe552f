// The controls of a mech (bits of its control mask, which is sent as 16 bits).
// The 10 mech controls come first (Mech loops COUNT-1..0); the ready-room levers LevelA-D are bits 11-14
// (Control.MASK_LEVEL_CONTROLS = 30720).
public enum eControl
{
	WheelsLeft,
	WheelsRight,
	BodyUp,
	BodyDown,
	ThrusterLeft,
	ThrusterRight,
	ThrusterOn,
	MagnetLeft,
	MagnetRight,
	MagnetOn,
	COUNT,

	LevelA = 11,
	LevelB,
	LevelC,
	LevelD,
	MAX_ENUM
}
