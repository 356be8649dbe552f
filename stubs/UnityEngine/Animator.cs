// Stand-in for Unity's UnityEngine.Animator, AnimationClip and AnimationEvent (plain: data only, nothing animated; see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        float m_Length;

        public AnimationClip() { }

        // Unity's length is read-only (from the clip's curves); the stand-in lets the host set it.
        public float length { get => m_Length; set => m_Length = value; }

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
    }

    public class Animator : Behaviour
    {
        float m_Speed = 1f;

        public float speed { get => m_Speed; set => m_Speed = value; }
    }
}
