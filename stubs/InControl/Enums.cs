// Stand-in for InControl's Key and InputControlType enums.

namespace InControl
{
	/// <summary>
	/// Only the members this game uses; InControl's enums have many more.
	/// </summary>
	public enum Key
	{
		None, Shift, Alt, Command, Control, Escape,
		A, D, G, H, J, K, S, U, W, Backspace, Tab, Return, Space, Delete,
		LeftArrow, RightArrow, UpArrow, DownArrow,
		Pad4, Pad5, Pad6, Pad8, PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod
	}

	public enum InputControlType
	{
		None = 0,
		LeftStickUp = 1, LeftStickDown, LeftStickLeft, LeftStickRight,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		Action1, Action2, Action3, Action4,
		Back = 100, Start, Menu, Home, Command,
		LeftStickX = 200, LeftStickY
	}
}
