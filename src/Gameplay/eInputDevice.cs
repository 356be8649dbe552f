// The device of a PlayerInput. Values 0-10 are gamepads: the index in InputManager.Devices
// (SystemInput casts the index; None is never an index). The keyboards come after the pads
// (PlayerInput treats >= 11 as a keyboard); SystemPlayers treats devices below GenericController as gamepads.
public enum eInputDevice
{
	None = -1,
	GenericController = 11,
	KeyboardPrimary,
	KeyboardB,
	KeyboardC,
	KeyboardD
}
