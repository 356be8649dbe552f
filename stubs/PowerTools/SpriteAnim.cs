// Stand-in for PowerTools' SpriteAnim: plays an AnimationClip, its time advancing with the frames (normalised time reaches 1 after the clip's length);
// the clip's events are sent to this GameObject as the time passes them.
using UnityEngine;

namespace PowerTools
{
	public class SpriteAnim : MonoBehaviour
	{
		[SerializeField] AnimationClip m_defaultAnim = null;
		AnimationClip m_clip;
		float m_time;
		float m_speed = 1f;
		bool m_playing;

		void Start()
		{
			if (m_defaultAnim != null && m_clip == null) Play(m_defaultAnim);
		}

		void Update()
		{
			if (!m_playing || m_clip == null) return;
			float prev = m_time;
			m_time += UnityEngine.Time.deltaTime * m_speed;
			SendEvents(prev, Mathf.Clamp(m_time, 0f, m_clip.length));
			if (m_time >= m_clip.length)
			{
				m_time = m_clip.length;
				m_playing = false;
			}
			else if (m_time < 0f)
			{
				m_time = 0f;
				m_playing = false;
			}
		}

		// Events with a time in (from, to] (playing forward) or [to, from) (backward), with their object parameter if any
		void SendEvents(float from, float to)
		{
			foreach (AnimationEvent evt in m_clip.events)
			{
				bool passed = to >= from ? evt.time > from && evt.time <= to : evt.time < from && evt.time >= to;
				if (!passed || string.IsNullOrEmpty(evt.functionName)) continue;
				gameObject.SendMessage(evt.functionName, evt.objectReferenceParameter, SendMessageOptions.DontRequireReceiver);
			}
		}

		public void Play(AnimationClip anim, float speed = 1f)
		{
			m_clip = anim;
			m_speed = speed;
			m_time = speed < 0f && anim != null ? anim.length : 0f;
			m_playing = anim != null && anim.length > 0f;
		}

		public void Stop()
		{
			m_playing = false;
		}

		public bool IsPlaying(AnimationClip clip = null)
		{
			return m_playing && (clip == null || clip == m_clip);
		}

		public AnimationClip Clip { get { return m_clip; } }

		public float GetNormalisedTime()
		{
			if (m_clip == null) return 0f;
			return m_clip.length > 0f ? m_time / m_clip.length : 1f;
		}

		public void SetNormalizedTime(float ratio)
		{
			if (m_clip != null) m_time = Mathf.Clamp01(ratio) * m_clip.length;
		}
	}
}
