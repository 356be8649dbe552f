// Stand-in for InControl's PlayerActionSet, PlayerAction and PlayerTwoAxisAction (keys read the engine's keyboard, controls the set's device).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public abstract class PlayerActionSet
	{
		// The pad this set reads; null: the active device (InputManager.ActiveDevice).
		public InputDevice Device { get; set; }

		/// <summary>
		/// The name is dropped here, while InControl keeps it as the action's Name.
		/// </summary>
		protected PlayerAction CreatePlayerAction(string name)
		{
			return new PlayerAction(this);
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
		}

		internal InputDevice ReadDevice { get { return Device ?? InputManager.ActiveDevice; } }
	}

	public class PlayerAction
	{
		static readonly Dictionary<Key, KeyCode[]> s_keyCodes = new Dictionary<Key, KeyCode[]>();

		public readonly PlayerActionSet Owner;
		readonly List<Key> m_keys = new List<Key>();
		readonly List<InputControlType> m_controls = new List<InputControlType>();
		FrameEdge m_edge;

		internal PlayerAction(PlayerActionSet owner)
		{
			Owner = owner;
			InputManager.s_actions.Add(this);
		}

		/// <summary>
		/// Each call adds one key, and any bound key that is held counts as pressed. InControl's
		/// AddDefaultBinding instead takes several keys that must be held together as one
		/// combination.
		/// </summary>
		public void AddDefaultBinding(Key key)
		{
			if (!m_keys.Contains(key)) m_keys.Add(key);
		}

		public void AddDefaultBinding(InputControlType control)
		{
			if (!m_controls.Contains(control)) m_controls.Add(control);
		}

		float ReadNow()
		{
			if (Owner == null) return 0f;
			float value = 0f;
			foreach (Key key in m_keys)
			{
				foreach (KeyCode code in KeyCodesOf(key))
				{
					if (Input.GetKey(code)) value = 1f;
				}
			}
			if (m_controls.Count > 0)
			{
				InputDevice device = Owner.ReadDevice;
				foreach (InputControlType type in m_controls)
				{
					value = Mathf.Max(value, Mathf.Abs(device.GetControl(type).Value));
				}
			}
			return value;
		}

		// InControl's Key names map to UnityEngine.KeyCode names (PadN: KeypadN, KeyN: AlphaN, modifiers: left or right).
		static KeyCode[] KeyCodesOf(Key key)
		{
			KeyCode[] codes;
			if (s_keyCodes.TryGetValue(key, out codes)) return codes;
			string name = key.ToString();
			string[] names;
			switch (key)
			{
				case Key.Shift: names = new[] { "LeftShift", "RightShift" }; break;
				case Key.Alt: names = new[] { "LeftAlt", "RightAlt" }; break;
				case Key.Control: names = new[] { "LeftControl", "RightControl" }; break;
				case Key.Command: names = new[] { "LeftCommand", "RightCommand" }; break;
				case Key.PadEnter: names = new[] { "KeypadEnter" }; break;
				case Key.PadDivide: names = new[] { "KeypadDivide" }; break;
				case Key.PadMultiply: names = new[] { "KeypadMultiply" }; break;
				case Key.PadMinus: names = new[] { "KeypadMinus" }; break;
				case Key.PadPlus: names = new[] { "KeypadPlus" }; break;
				case Key.PadPeriod: names = new[] { "KeypadPeriod" }; break;
				default:
					if (name.StartsWith("Pad")) name = "Keypad" + name.Substring(3);
					else if (name.StartsWith("Key") && name.Length == 4) name = "Alpha" + name.Substring(3);
					names = new[] { name };
					break;
			}
			List<KeyCode> list = new List<KeyCode>();
			foreach (string n in names)
			{
				KeyCode code;
				if (Enum.TryParse(n, out code)) list.Add(code);
			}
			codes = list.ToArray();
			s_keyCodes[key] = codes;
			return codes;
		}

		internal void Sync() { m_edge.Sync(ReadNow()); }
		public float Value { get { Sync(); return m_edge.Current; } }
		public float LastValue { get { Sync(); return m_edge.Previous; } }
		public bool IsPressed { get { return Value != 0f; } }
		public bool WasPressed { get { return Value != 0f && LastValue == 0f; } }
		public bool WasReleased { get { return Value == 0f && LastValue != 0f; } }
	}

	public class PlayerTwoAxisAction
	{
		readonly PlayerAction m_negX, m_posX, m_negY, m_posY;

		internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			m_negX = negativeX;
			m_posX = positiveX;
			m_negY = negativeY;
			m_posY = positiveY;
		}

		public float X { get { return Mathf.Clamp(m_posX.Value - m_negX.Value, -1f, 1f); } }
		// Y = positive Y action minus negative Y action, in the order the caller passed them.
		public float Y { get { return Mathf.Clamp(m_posY.Value - m_negY.Value, -1f, 1f); } }
		public Vector2 Vector { get { return new Vector2(X, Y); } }
	}
}
