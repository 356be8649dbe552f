// The buttons of a PlayerInput (PlayerInput.GetPlayerAction)
public enum eInputButton
{
	Left,
	Right,
	Up,
	Down,
	ButtonA,
	ButtonB,
	MenuOk,
	MenuBack,
	MenuPause,
	PartyInvite,
	PartyLeave,
	SaveGif
}
