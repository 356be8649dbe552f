// Stand-in for Unity's UnityEngine.Animator, AnimationClip and AnimationEvent (plain: parameters and state names as data, nothing animated; see README).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        float m_Length;
        float m_FrameRate = 60f;

        public AnimationClip() { }

        // Unity's length is read-only (from the clip's curves); the stand-in lets the host set it.
        public float length { get => m_Length; set => m_Length = value; }
        public float frameRate { get => m_FrameRate; set => m_FrameRate = value; }

        // Events a player of the clip sends to its GameObject when its time passes theirs (SpriteAnim does).
        List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public AnimationEvent[] events { get => m_Events.ToArray(); set => m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
    }

    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public Object objectReferenceParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
    }

    public class Animator : Behaviour
    {
        float m_Speed = 1f;
        string m_State = "";
        float m_StateNormalizedTime;
        // Parameters by name. The dictionary is copied on first use by a clone (Instantiate copies fields by value).
        Dictionary<string, object> m_Params;
        int m_ParamsOwner;

        public float speed { get => m_Speed; set => m_Speed = value; }
        // Stand-in extra: the last state given to Play and its start time.
        public string currentStateName => m_State;
        public float currentStateNormalizedTime => m_StateNormalizedTime;

        Dictionary<string, object> Params
        {
            get
            {
                int id = RuntimeHelpers.GetHashCode(this);
                if (m_Params == null || m_ParamsOwner != id)
                {
                    m_Params = m_Params == null ? new Dictionary<string, object>() : new Dictionary<string, object>(m_Params);
                    m_ParamsOwner = id;
                }
                return m_Params;
            }
        }

        T Get<T>(string name) => Params.TryGetValue(name, out object v) && v is T t ? t : default(T);

        public void SetTrigger(string name) => Params[name] = true;
        public void ResetTrigger(string name) => Params[name] = false;
        public void SetBool(string name, bool value) => Params[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) => Params[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInteger(string name, int value) => Params[name] = value;
        public int GetInteger(string name) => Get<int>(name);

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; m_StateNormalizedTime = normalizedTime; }
    }
}
