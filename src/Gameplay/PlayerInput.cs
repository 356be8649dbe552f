/*
 * Builds InControl action sets for one player. The constructor creates the named actions, and the
 * static factory picks a layout from an eInputDevice value: a controller layout bound to a single
 * device, or one of four keyboard layouts. GetPlayerAction then lets callers look up actions by
 * eInputButton. Only the controller layout and the primary keyboard layout bind the menu, party
 * and gif actions. The other keyboard layouts bind only movement and the two gameplay buttons.
 */
using UnityEngine;
using InControl;

public class PlayerInput : PlayerActionSet
{
	public PlayerAction Left;
	public PlayerAction Right;
	public PlayerAction Up;
	public PlayerAction Down;
	public PlayerTwoAxisAction Direction;

	public PlayerAction ButtonA;
	public PlayerAction ButtonB;

	public PlayerAction MenuOk;
	public PlayerAction MenuBack;
	public PlayerAction MenuPause;
	public PlayerAction PartyInvite;
	public PlayerAction PartyLeave;

	public PlayerAction SaveGif;

	/// <summary>
	/// Stays None until a factory method sets it.
	/// </summary>
	private eInputDevice m_deviceId 	= eInputDevice.None;


	/// <summary>
	/// The four direction actions are created first because Direction is composed from them and
	/// reports their combined state as a two-axis value.
	/// </summary>
	public PlayerInput()
	{
		Left		= CreatePlayerAction("Left");
		Right		= CreatePlayerAction("Right");
		Up			= CreatePlayerAction("Up");
		Down		= CreatePlayerAction("Down");
		Direction 	= CreateTwoAxisPlayerAction(Left, Right, Up, Down);

		ButtonA 	= CreatePlayerAction("Jump");
		ButtonB 	= CreatePlayerAction("Switch");

		MenuOk 		= CreatePlayerAction("Ok");
		MenuBack 	= CreatePlayerAction("Back");
		MenuPause	= CreatePlayerAction("Pause");
		PartyInvite	= CreatePlayerAction("Party Invite");
		PartyLeave 	= CreatePlayerAction("Leave Party");

		SaveGif 	= CreatePlayerAction("Save Gif");
	}

	public eInputDevice GetDeviceId()
	{
		return m_deviceId;
	}

	/// <summary>
	/// Enum values below GenericController are treated as indexes into InputManager.Devices. Values
	/// at or above it go to the switch, and any value no keyboard case matches returns null. For
	/// example, a device value of 1 becomes CreatePlayerInput(1), which binds
	/// InputManager.Devices[1].
	/// </summary>
	public static PlayerInput CreatePlayerInput(eInputDevice deviceType)
	{
		PlayerInput playerInput = null;

		int deviceId = (int)deviceType;

		if (deviceId < (int)eInputDevice.GenericController)
		{
			// The int argument selects the private int overload, so this is not a recursive call.
			playerInput = CreatePlayerInput(deviceId);
		}
		else
		{
			switch (deviceType)
			{
				case eInputDevice.KeyboardPrimary:
					playerInput = CreatePlayerInputKeyboardA();
				break;
				case eInputDevice.KeyboardB:
					playerInput = CreatePlayerInputKeyboardB();
				break;
				case eInputDevice.KeyboardC:
					playerInput = CreatePlayerInputKeyboardC();
				break;
				case eInputDevice.KeyboardD:
					playerInput = CreatePlayerInputKeyboardD();
				break;
			}
		}

		return playerInput;
	}

	/// <summary>
	/// Returns null for any button without a case. Direction has no entry here.
	/// </summary>
	public PlayerAction GetPlayerAction(eInputButton input)
	{
		switch (input)
		{
		case eInputButton.Left:
			return Left;
		case eInputButton.Right:
			return Right;
		case eInputButton.Up:
			return Up;
		case eInputButton.Down:
			return Down;
		case eInputButton.ButtonA:
			return ButtonA;
		case eInputButton.ButtonB:
			return ButtonB;
		case eInputButton.MenuOk:
			return MenuOk;
		case eInputButton.MenuBack:
			return MenuBack;
		case eInputButton.MenuPause:
			return MenuPause;
		case eInputButton.PartyInvite:
			return PartyInvite;
		case eInputButton.PartyLeave:
			return PartyLeave;
		case eInputButton.SaveGif:
			return SaveGif;
		}

		return null;
	}

	/// <summary>
	/// deviceId must be a valid index into InputManager.Devices when this is called. Assigning
	/// Device limits the set to that one controller.
	/// </summary>
	private static PlayerInput CreatePlayerInput(int deviceId)
	{
		PlayerInput playerInput = new PlayerInput();
		playerInput.m_deviceId = (eInputDevice)deviceId;
		playerInput.Device = InputManager.Devices[deviceId];

		// Both the D-pad and the left stick drive the same four direction actions.
		playerInput.Left.AddDefaultBinding(InputControlType.DPadLeft);
		playerInput.Right.AddDefaultBinding(InputControlType.DPadRight);
		playerInput.Up.AddDefaultBinding(InputControlType.DPadUp);
		playerInput.Down.AddDefaultBinding(InputControlType.DPadDown);
		playerInput.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
		playerInput.Right.AddDefaultBinding(InputControlType.LeftStickRight);
		playerInput.Up.AddDefaultBinding(InputControlType.LeftStickUp);
		playerInput.Down.AddDefaultBinding(InputControlType.LeftStickDown);

		// Face buttons are shared across actions: Action1 also drives MenuOk, Action2 drives
		// MenuBack, Action3 drives PartyInvite, and Action4 drives both PartyLeave and SaveGif.
		// One press therefore triggers every action bound to it.
		playerInput.ButtonA.AddDefaultBinding(InputControlType.Action1);
		playerInput.ButtonB.AddDefaultBinding(InputControlType.Action2);
		playerInput.ButtonB.AddDefaultBinding(InputControlType.Action3);

		playerInput.MenuOk.AddDefaultBinding(InputControlType.Action1);
		playerInput.MenuOk.AddDefaultBinding(InputControlType.Start);
		playerInput.MenuBack.AddDefaultBinding(InputControlType.Action2);
		playerInput.MenuBack.AddDefaultBinding(InputControlType.Back);
		// Start and Back also feed MenuOk and MenuBack, so either one reports two actions at once.
		playerInput.MenuPause.AddDefaultBinding(InputControlType.Start);
		playerInput.MenuPause.AddDefaultBinding(InputControlType.Back);
		playerInput.MenuPause.AddDefaultBinding(InputControlType.Menu);
		playerInput.MenuPause.AddDefaultBinding(InputControlType.Command);
		playerInput.MenuPause.AddDefaultBinding(InputControlType.Home);
		playerInput.PartyInvite.AddDefaultBinding(InputControlType.Action3);
		playerInput.PartyLeave.AddDefaultBinding(InputControlType.Action4);

		playerInput.SaveGif.AddDefaultBinding(InputControlType.Action4);

		return playerInput;
	}

	/// <summary>
	/// Unlike the controller layout, this one assigns no Device.
	/// </summary>
	private static PlayerInput CreatePlayerInputKeyboardA()
	{
		PlayerInput playerInput = new PlayerInput();
		playerInput.m_deviceId = eInputDevice.KeyboardPrimary;

		playerInput.Left.AddDefaultBinding(Key.LeftArrow);
		playerInput.Right.AddDefaultBinding(Key.RightArrow);
		playerInput.Up.AddDefaultBinding(Key.UpArrow);
		playerInput.Down.AddDefaultBinding(Key.DownArrow);

		// The Up arrow is both the Up direction and ButtonA, and the Down arrow is both Down and
		// ButtonB.
		playerInput.ButtonA.AddDefaultBinding(Key.UpArrow);
		playerInput.ButtonB.AddDefaultBinding(Key.DownArrow);

		playerInput.MenuOk.AddDefaultBinding(Key.Return);
		playerInput.MenuOk.AddDefaultBinding(Key.Space);
		// Escape is bound to both MenuBack and MenuPause, and Backspace to both MenuBack and
		// PartyLeave.
		playerInput.MenuBack.AddDefaultBinding(Key.Escape);
		playerInput.MenuBack.AddDefaultBinding(Key.Backspace);
		playerInput.MenuPause.AddDefaultBinding(Key.Escape);
		playerInput.PartyInvite.AddDefaultBinding(Key.Tab);
		playerInput.PartyLeave.AddDefaultBinding(Key.Delete);
		playerInput.PartyLeave.AddDefaultBinding(Key.Backspace);

		playerInput.SaveGif.AddDefaultBinding(Key.G);

		return playerInput;
	}

	/// <summary>
	/// Uses the WASD cluster, where W doubles as ButtonA and S as ButtonB. No menu, party or gif
	/// actions are bound.
	/// </summary>
	private static PlayerInput CreatePlayerInputKeyboardB()
	{
		PlayerInput playerInput = new PlayerInput();
		playerInput.m_deviceId = eInputDevice.KeyboardB;

		playerInput.Left.AddDefaultBinding(Key.A);
		playerInput.Right.AddDefaultBinding(Key.D);
		playerInput.Up.AddDefaultBinding(Key.W);
		playerInput.Down.AddDefaultBinding(Key.S);

		playerInput.ButtonA.AddDefaultBinding(Key.W);
		playerInput.ButtonB.AddDefaultBinding(Key.S);

		return playerInput;
	}

	private static PlayerInput CreatePlayerInputKeyboardC()
	{
		PlayerInput playerInput = new PlayerInput();
		playerInput.m_deviceId = eInputDevice.KeyboardC;

		// Uses the U/H/J/K cluster in the same pattern as the WASD layout.
		playerInput.Left.AddDefaultBinding(Key.H);
		playerInput.Right.AddDefaultBinding(Key.K);
		playerInput.Up.AddDefaultBinding(Key.U);
		playerInput.Down.AddDefaultBinding(Key.J);

		playerInput.ButtonA.AddDefaultBinding(Key.U);
		playerInput.ButtonB.AddDefaultBinding(Key.J);


		return playerInput;
	}

	private static PlayerInput CreatePlayerInputKeyboardD()
	{
		PlayerInput playerInput = new PlayerInput();
		playerInput.m_deviceId = eInputDevice.KeyboardD;

		// Uses the number pad with 8 as up and 5 as down, leaving 2 unbound.
		playerInput.Left.AddDefaultBinding(Key.Pad4);
		playerInput.Right.AddDefaultBinding(Key.Pad6);
		playerInput.Up.AddDefaultBinding(Key.Pad8);
		playerInput.Down.AddDefaultBinding(Key.Pad5);

		playerInput.ButtonA.AddDefaultBinding(Key.Pad8);
		playerInput.ButtonB.AddDefaultBinding(Key.Pad5);

		return playerInput;
	}
}
