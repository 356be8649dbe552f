// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (plain: play state and time follow the simulated clock, no sound; see README).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        int m_Samples;
        int m_Frequency = 44100;
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        // Unity's factory; the host uses it to make clips of a given length (lengthSamples / frequency seconds).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0) throw new ArgumentException("AudioClip.Create: lengthSamples < 0");
            if (channels <= 0) throw new ArgumentException("AudioClip.Create: channels <= 0");
            if (frequency <= 0) throw new ArgumentException("AudioClip.Create: frequency <= 0");
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        bool m_Loop;

        // Play state: m_Playing from Play until the clip ends (unless looping); position = m_Offset + elapsed * |pitch|.
        bool m_Playing;
        float m_StartTime;
        float m_Offset;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set { float t = time; m_Pitch = Mathf.Clamp(value, -3f, 3f); Restart(t); } }
        public bool loop { get => m_Loop; set => m_Loop = value; }

        static float Now => Time.unscaledTime;
        float ClipLength => m_Clip != null ? m_Clip.length : 0f;
        float Position => m_Offset + (Now - m_StartTime) * Math.Abs(m_Pitch);
        void Restart(float offset) { m_Offset = offset; m_StartTime = Now; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null) return false;
                if (m_Loop) return ClipLength > 0f;
                if (Position < ClipLength) return true;
                m_Playing = false;
                m_Offset = 0f;
                return false;
            }
        }

        // Playback position in seconds.
        public float time
        {
            get
            {
                float len = ClipLength;
                if (len <= 0f) return 0f;
                if (!m_Playing) return Math.Min(m_Offset, len);
                float p = Position;
                return m_Loop ? Math.Max(0f, p) % len : (p < len ? Math.Max(0f, p) : 0f);
            }
            set { Restart(Math.Max(0f, value)); }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            float start = m_Playing ? 0f : m_Offset; // time set before Play is kept
            m_Playing = true;
            Restart(start);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Offset = 0f;
        }
    }
}
