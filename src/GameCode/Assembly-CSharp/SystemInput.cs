using UnityEngine;
using System.Collections.Generic;
using System;
using InControl;
public class SystemInput : Singleton<SystemInput>
{
	[SerializeField]
	private float m_lowerDeadZone = 0.4f;
	private List<PlayerInput> m_playerInputs = new List<PlayerInput>();
	private PlayerInput m_primaryKeyboardInput;

	public static List<PlayerInput> GetPlayerInputs()
	{
		SystemInput instance = Singleton<SystemInput>.m_instance;
		return instance.m_playerInputs;
	}
	
	public static PlayerInput GetActivePlayerInput()
	{
		SystemInput instance = Singleton<SystemInput>.m_instance;
		return instance.m_playerInputs.Find(delegate(PlayerInput item)
		{
			InputDevice device = item.Device;
			InputDevice activeDevice = InputManager.ActiveDevice;
			return device == activeDevice;
		});
	}
	
	public static PlayerInput GetPrimaryKeyboardPlayerInput()
	{
		SystemInput instance = Singleton<SystemInput>.m_instance;
		return instance.m_primaryKeyboardInput;
	}
	
	public static bool GetMenuInputDown(eInputButton input)
	{
		PlayerInput playerInput = null;
		return SystemInput.GetMenuInputDown(input, out playerInput);
	}
	
	public static bool GetMenuInputDown(eInputButton input, out PlayerInput playerInput)
	{
		PlayerData playerData = null;
		bool flag = Systems.Players && Systems.Players.GetInputDown(input, out playerData);
		bool result;
		if (flag)
		{
			playerInput = playerData.GetInput();
			result = true;
		}
		else
		{
			playerInput = SystemInput.GetActivePlayerInput();
			bool flag2 = playerInput != null && playerInput.GetPlayerAction(input).WasPressed;
			if (flag2)
			{
				result = true;
			}
			else
			{
				playerInput = SystemInput.GetPrimaryKeyboardPlayerInput();
				bool flag3 = playerInput != null && playerInput.GetPlayerAction(input).WasPressed;
				if (flag3)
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
		bool flag = Systems.Players && Systems.Players.GetInputState(input, out playerData);
		bool result;
		if (flag)
		{
			playerInput = playerData.GetInput();
			result = true;
		}
		else
		{
			playerInput = SystemInput.GetActivePlayerInput();
			bool flag2 = playerInput != null && playerInput.GetPlayerAction(input).IsPressed;
			if (flag2)
			{
				result = true;
			}
			else
			{
				playerInput = SystemInput.GetPrimaryKeyboardPlayerInput();
				bool flag3 = playerInput != null && playerInput.GetPlayerAction(input).IsPressed;
				if (flag3)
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
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		base.SetSingleton(this);
	}
	
	protected void Start()
	{
		this.m_primaryKeyboardInput = this.CreatePlayerInput(eInputDevice.KeyboardPrimary);
		this.CreatePlayerInput(eInputDevice.KeyboardB);
		this.CreatePlayerInput(eInputDevice.KeyboardC);
		this.CreatePlayerInput(eInputDevice.KeyboardD);
		foreach (InputDevice current in InputManager.Devices)
		{
			current.LeftStick.LowerDeadZone = this.m_lowerDeadZone;
		}
	}
	
	protected void Update()
	{
		bool flag = InputManager.ActiveDevice == null;
		if (!flag)
		{
			SystemInput instance = Singleton<SystemInput>.m_instance;
			bool flag2 = !instance.m_playerInputs.Exists(delegate(PlayerInput item)
			{
				InputDevice device = item.Device;
				InputDevice activeDevice = InputManager.ActiveDevice;
				return device == activeDevice;
			});
			if (flag2)
			{
				eInputDevice eInputDevice = eInputDevice.None;
				for (int i = 0; i < InputManager.Devices.Count; i++)
				{
					bool flag3 = InputManager.Devices[i] == InputManager.ActiveDevice;
					if (flag3)
					{
						eInputDevice = (eInputDevice)i;
					}
				}
				bool flag4 = eInputDevice == eInputDevice.None;
				if (!flag4)
				{
					this.CreatePlayerInput(eInputDevice);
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
