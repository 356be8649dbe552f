// Stand-in for InControl's InputDevice, InputControl and TwoAxisInputControl (a pad whose controls the host sets).
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	// Per-frame edge tracking: the value seen on this frame and the one seen on the frame before.
	internal struct FrameEdge
	{
		int m_frame;
		bool m_seen;
		public float Current;
		public float Previous;

		public void Sync(float now)
		{
			int frame = Time.frameCount;
			if (m_seen && frame == m_frame) return;
			Previous = m_seen ? Current : 0f;
			Current = now;
			m_frame = frame;
			m_seen = true;
		}
	}

	public class InputControl
	{
		internal float m_raw;
		FrameEdge m_edge;
		public ulong LastChangeTick { get; internal set; }

		public float Value { get { m_edge.Sync(m_raw); return m_edge.Current; } }
	}

	// A stick: raw X/Y set by the host; X, Y and Value have the circular dead zones applied.
	public class TwoAxisInputControl
	{
		float m_lower;
		internal float m_rawX, m_rawY;
		internal System.Action m_onChanged;

		public float LowerDeadZone { get { return m_lower; } set { m_lower = Mathf.Clamp01(value); Changed(); } }

		void Changed()
		{
			if (m_onChanged != null) m_onChanged();
		}

		public Vector2 Value
		{
			get
			{
				float magnitude = Mathf.Sqrt(m_rawX * m_rawX + m_rawY * m_rawY);
				if (magnitude <= m_lower || magnitude == 0f) return new Vector2(0f, 0f);
				float range = Mathf.Max(1f - m_lower, 0.0001f);
				float scale = Mathf.Clamp01((magnitude - m_lower) / range) / magnitude;
				return new Vector2(m_rawX * scale, m_rawY * scale);
			}
		}
	}

	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice("None");

		public string Name;
		readonly Dictionary<InputControlType, InputControl> m_controls = new Dictionary<InputControlType, InputControl>();
		public readonly TwoAxisInputControl LeftStick = new TwoAxisInputControl();
		public ulong LastChangeTick { get; private set; }

		public InputDevice(string name)
		{
			Name = name;
			LeftStick.m_onChanged = () => ApplyStick(LeftStick, InputControlType.LeftStickLeft, InputControlType.LeftStickRight, InputControlType.LeftStickUp, InputControlType.LeftStickDown);
		}

		public InputControl GetControl(InputControlType type)
		{
			InputControl control;
			if (!m_controls.TryGetValue(type, out control))
			{
				control = new InputControl();
				if (this != Null) m_controls[type] = control;
			}
			return control;
		}

		// Host API: sets a control's value (buttons 0 or 1, sticks -1..1). Stick directions and axes move the stick.
		public void SetControl(InputControlType type, float value)
		{
			switch (type)
			{
				case InputControlType.LeftStickX: SetLeftStick(value, LeftStick.m_rawY); return;
				case InputControlType.LeftStickY: SetLeftStick(LeftStick.m_rawX, value); return;
				case InputControlType.LeftStickLeft: SetLeftStick(-value, LeftStick.m_rawY); return;
				case InputControlType.LeftStickRight: SetLeftStick(value, LeftStick.m_rawY); return;
				case InputControlType.LeftStickUp: SetLeftStick(LeftStick.m_rawX, value); return;
				case InputControlType.LeftStickDown: SetLeftStick(LeftStick.m_rawX, -value); return;
			}
			SetRaw(type, value);
		}

		// Host API: sets the left stick (x right, y up, each -1..1); the dead zone is applied to what the game reads.
		public void SetLeftStick(float x, float y)
		{
			LeftStick.m_rawX = Mathf.Clamp(x, -1f, 1f);
			LeftStick.m_rawY = Mathf.Clamp(y, -1f, 1f);
			ApplyStick(LeftStick, InputControlType.LeftStickLeft, InputControlType.LeftStickRight, InputControlType.LeftStickUp, InputControlType.LeftStickDown);
		}

		void ApplyStick(TwoAxisInputControl stick, InputControlType left, InputControlType right, InputControlType up, InputControlType down)
		{
			Vector2 v = stick.Value;
			SetRaw(left, Mathf.Max(0f, -v.x));
			SetRaw(right, Mathf.Max(0f, v.x));
			SetRaw(up, Mathf.Max(0f, v.y));
			SetRaw(down, Mathf.Max(0f, -v.y));
		}

		void SetRaw(InputControlType type, float value)
		{
			if (this == Null) return;
			InputControl control = GetControl(type);
			if (control.m_raw == value) return;
			control.m_raw = value;
			control.LastChangeTick = ++InputManager.s_tick;
			LastChangeTick = control.LastChangeTick;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
