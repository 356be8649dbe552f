// Stand-in for Unity's UnityEngine.Animator, AnimationClip and AnimationEvent (plain: data only, nothing animated; see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        readonly Dictionary<(string, System.Type, string), AnimationCurve> m_Curves = new Dictionary<(string, System.Type, string), AnimationCurve>();

        public AnimationClip() { }

        // Read-only, as in Unity: where the clip's curves end.
        public float length { get { float end = 0f; foreach (var curve in m_Curves.Values) foreach (var key in curve.keys) end = Mathf.Max(end, key.time); return end; } }

        // The curve for a property of the object at relativePath (null removes it); nothing is animated here.
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            if (curve == null) m_Curves.Remove((relativePath, type, propertyName));
            else m_Curves[(relativePath, type, propertyName)] = curve;
        }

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
