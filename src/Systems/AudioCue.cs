using System;
using System.Collections.Generic;
using UnityEngine;

// A sound cue: one or more clips (one is picked at random each play), with its type, volume, pitch and looping.
// Played through SystemAudio, by reference or by the cue's GameObject name.
public class AudioCue : MonoBehaviour
{
	public enum eAudioType
	{
		Sound,
		Music,
		Dialog
	}

	[Serializable]
	public class ClipData
	{
		public AudioClip m_sound = null;
	}

	public List<ClipData> m_sounds = new List<ClipData>();
	[SerializeField] private eAudioType m_type = eAudioType.Sound;
	[SerializeField] private float m_volume = 1.0f;
	[SerializeField] private float m_pitchMin = 1.0f;
	[SerializeField] private float m_pitchMax = 1.0f;
	[SerializeField] private bool m_loop = false;

	int m_lastIndex = -1;

	// A random clip, not the same as last time when there's a choice
	public ClipData GetClip()
	{
		if (m_sounds.Count == 0)
		{
			return null;
		}
		int index = UnityEngine.Random.Range(0, m_sounds.Count);
		if (m_sounds.Count > 1 && index == m_lastIndex)
		{
			index = (index + 1) % m_sounds.Count;
		}
		m_lastIndex = index;
		return m_sounds[index];
	}

	public AudioClip GetClip(int index)
	{
		return m_sounds.IsIndexValid(index) ? m_sounds[index].m_sound : null;
	}

	public int GetClipIndex(AudioClip clip)
	{
		return m_sounds.FindIndex(item => item.m_sound == clip);
	}

	public int GetClipCount()
	{
		return m_sounds.Count;
	}

	public eAudioType GetAudioType() { return m_type; }
	public float GetVolume() { return m_volume; }
	public float GetPitch() { return UnityEngine.Random.Range(m_pitchMin, m_pitchMax); }
	public bool GetLoop() { return m_loop; }
}
