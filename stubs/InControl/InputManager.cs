// Stand-in for InControl's InputManager: the pads the host attaches; the active one is the one last used.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		static readonly List<InputDevice> s_devices = new List<InputDevice>();
		public static readonly ReadOnlyCollection<InputDevice> Devices = s_devices.AsReadOnly();
		internal static ulong s_tick;
		// Every action is sampled each frame, as InControl's manager updates them, so WasPressed compares with the frame before.
		internal static readonly List<PlayerAction> s_actions = new List<PlayerAction>();

		static InputManager()
		{
			Engine.OnReset += () => { s_devices.Clear(); s_actions.Clear(); };
			Engine.OnBeginFrame += () => s_actions.ForEach(action => action.Sync());
		}

		// The attached device with the latest input; InputDevice.Null while none has had any.
		public static InputDevice ActiveDevice
		{
			get
			{
				InputDevice active = InputDevice.Null;
				foreach (InputDevice device in s_devices)
				{
					if (device.LastChangeTick > active.LastChangeTick) active = device;
				}
				return active;
			}
		}

		// Host API: plugs in a pad.
		public static void AttachDevice(InputDevice device)
		{
			if (device == null || device == InputDevice.Null || s_devices.Contains(device)) return;
			s_devices.Add(device);
		}
	}
}
