/*
 * Models a two-state switch whose debounced toggle flips its state, swaps its sprite, plays an on
 * or off sound and flips each linked control as well. It takes its team from a parent Mech when
 * one exists.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Control : MonoBehaviour
{
	/// <summary>
	/// Seconds after a toggle during which further non-instant toggles are ignored.
	/// </summary>
	static readonly float DOUBLE_PRESS_DELAY_TIME 	= 0.175f;
	static readonly int MASK_LEVEL_CONTROLS 		= 30720;

	[SerializeField] private eControl m_control;
	[SerializeField] private Sprite m_spriteOff;
	[SerializeField] private Sprite m_spriteOn;
	[SerializeField] private Control[] m_linkedControls;

	private SpriteRenderer m_sprite;
	private bool m_on;
	private float m_timeLastPressed;
	private int m_teamId = -1;

	public void ToggleSwitch(bool instant = false)
	{
		if (!instant && Time.timeSinceLevelLoad - m_timeLastPressed < DOUBLE_PRESS_DELAY_TIME)
		{
			return;
		}

		m_timeLastPressed = Time.timeSinceLevelLoad;
		m_on = !m_on;

		if (!instant)
		{
			SystemAudio.Play(m_on ? Constants.Get.m_soundControlOn : Constants.Get.m_soundControlOff, transform);
		}
		m_sprite.sprite = m_on ? m_spriteOn : m_spriteOff;

		if (m_linkedControls != null)
			foreach (var linkedControl in m_linkedControls)
				linkedControl.OnLinkedControlToggled();
	}

	public eControl GetControl()
	{
		return m_control;
	}

	public bool GetOn()
	{
		// During replay, the sprite being shown is read instead of m_on.
		return SystemReplay.GetReplaying()
			? m_sprite.sprite == m_spriteOn
			: m_on;
	}

	public int GetTeamId()
	{
		return m_teamId;
	}

	public bool GetIsLevelControl()
	{
		return Utils.MaskIsSet(MASK_LEVEL_CONTROLS, (int)m_control);
	}

	/// <summary>
	/// Flips only the state and sprite, with no sound, no debounce and no further propagation, so
	/// links between controls cannot recurse.
	/// </summary>
	private void OnLinkedControlToggled()
	{
		m_on = !m_on;
		m_sprite.sprite = m_on ? m_spriteOn : m_spriteOff;
	}

	private void Awake()
	{
		var mech = GetComponentInParent<Mech>();
		m_teamId = mech != null ? mech.GetTeam() : -1;
		m_sprite = GetComponent<SpriteRenderer>();
	}
}
