/*
 * Keeps one PlayerInput per input source and answers menu-button queries across all of them. Start
 * creates four keyboard inputs and keeps the first as the primary keyboard. Update adds a
 * PlayerInput whenever InControl's active device has none yet. The two menu queries ask the
 * players system first, then the active device's PlayerInput, then the primary keyboard, and
 * report the first source that has the button. The static accessors go through the singleton
 * instance that Awake registers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using InControl;
public class SystemInput : Singleton<SystemInput>
{
	/// <summary>
	/// Applied as the left-stick lower dead zone to the devices InControl lists when Start runs.
	/// </summary>
	[SerializeField]
	private float m_lowerDeadZone = 0.4f;
	private List<PlayerInput> m_playerInputs = new List<PlayerInput>();
	private PlayerInput m_primaryKeyboardInput;

	public static List<PlayerInput> GetPlayerInputs()
	{
		return m_instance.m_playerInputs;
	}
	
	/// <summary>
	/// Matches by device reference and returns null when the active device has no PlayerInput yet,
	/// which stays true until Update creates one.
	/// </summary>
	public static PlayerInput GetActivePlayerInput()
	{
		return m_instance.m_playerInputs.Find(delegate(PlayerInput item)
		{
			InputDevice device = item.Device;
			InputDevice activeDevice = InputManager.ActiveDevice;
			return device == activeDevice;
		});
	}
	
	public static PlayerInput GetPrimaryKeyboardPlayerInput()
	{
		return m_instance.m_primaryKeyboardInput;
	}
	
	public static bool GetMenuInputDown(eInputButton input)
	{
		PlayerInput playerInput = null;
		return SystemInput.GetMenuInputDown(input, out playerInput);
	}
	
	/// <summary>
	/// Down means pressed this frame (WasPressed), whereas GetMenuInputState uses the held state
	/// (IsPressed). When the players system reports the button, playerInput is that player's input.
	/// When nothing reports it, playerInput is null and the result is false.
	/// </summary>
	public static bool GetMenuInputDown(eInputButton input, out PlayerInput playerInput)
	{
		PlayerData playerData = null;
		bool result;
		if (Systems.Players && Systems.Players.GetInputDown(input, out playerData))
		{
			playerInput = playerData.GetInput();
			result = true;
		}
		else
		{
			playerInput = SystemInput.GetActivePlayerInput();
			if (playerInput != null && playerInput.GetPlayerAction(input).WasPressed)
			{
				result = true;
			}
			else
			{
				// The primary keyboard is the last fallback, so it still answers menu input while
				// another device is the active one.
				playerInput = SystemInput.GetPrimaryKeyboardPlayerInput();
				if (playerInput != null && playerInput.GetPlayerAction(input).WasPressed)
				{
					result = true;
				}
				else
				{
					playerInput = null;
					result = false;
				}
			}
		}
		return result;
	}
	
	public static bool GetMenuInputState(eInputButton input)
	{
		PlayerInput playerInput = null;
		return SystemInput.GetMenuInputState(input, out playerInput);
	}
	
	public static bool GetMenuInputState(eInputButton input, out PlayerInput playerInput)
	{
		PlayerData playerData = null;
		bool result;
		if (Systems.Players && Systems.Players.GetInputState(input, out playerData))
		{
			playerInput = playerData.GetInput();
			result = true;
		}
		else
		{
			playerInput = SystemInput.GetActivePlayerInput();
			if (playerInput != null && playerInput.GetPlayerAction(input).IsPressed)
			{
				result = true;
			}
			else
			{
				playerInput = SystemInput.GetPrimaryKeyboardPlayerInput();
				if (playerInput != null && playerInput.GetPlayerAction(input).IsPressed)
				{
					result = true;
				}
				else
				{
					playerInput = null;
					result = false;
				}
			}
		}
		return result;
	}
	
	protected void Awake()
	{
		// Keeps this object and its input list alive across scene loads.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		base.SetSingleton(this);
	}
	
	protected void Start()
	{
		// Only the first keyboard scheme is stored as the primary fallback for the menu queries.
		this.m_primaryKeyboardInput = this.CreatePlayerInput(eInputDevice.KeyboardPrimary);
		this.CreatePlayerInput(eInputDevice.KeyboardB);
		this.CreatePlayerInput(eInputDevice.KeyboardC);
		this.CreatePlayerInput(eInputDevice.KeyboardD);
		// Only devices present at this point get the dead zone; CreatePlayerInput does not set it.
		foreach (InputDevice device in InputManager.Devices)
		{
			device.LeftStick.LowerDeadZone = this.m_lowerDeadZone;
		}
	}
	
	protected void Update()
	{
		if (InputManager.ActiveDevice != null)
		{
			bool isNewDevice = !m_instance.m_playerInputs.Exists(delegate(PlayerInput item)
			{
				InputDevice device = item.Device;
				InputDevice activeDevice = InputManager.ActiveDevice;
				return device == activeDevice;
			});
			if (isNewDevice)
			{
				// The device's position in InputManager.Devices is cast straight to eInputDevice,
				// so this relies on that enum's numbering lining up with the device list.
				eInputDevice deviceId = eInputDevice.None;
				for (int i = 0; i < InputManager.Devices.Count; i++)
				{
					if (InputManager.Devices[i] == InputManager.ActiveDevice)
					{
						deviceId = (eInputDevice)i;
					}
				}
				// If the active device is not found in the list, deviceId stays None and nothing
				// is created.
				if (deviceId != eInputDevice.None)
				{
					this.CreatePlayerInput(deviceId);
				}
			}
		}
	}
	
	private PlayerInput CreatePlayerInput(eInputDevice deviceType)
	{
		PlayerInput playerInput = PlayerInput.CreatePlayerInput(deviceType);
		this.m_playerInputs.Add(playerInput);
		return playerInput;
	}
}
