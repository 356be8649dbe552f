// Stand-in for Unity's UnityEngine.Coroutine and yield instructions (plain: run by the frame loop in simulated time; see README).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // Run as a nested enumerator: MoveNext returns keepWaiting, so the coroutine resumes the frame it turns false.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    // Unscaled time; the wait starts when the coroutine first checks it.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // The clock read here is the simulated unscaled time that the frame loop advances,
                // not the wall clock that Unity's own WaitForSecondsRealtime reads through
                // Time.realtimeSinceStartup.
                if (m_Until < 0) m_Until = Time.s_unscaledTime + waitTime;
                if (Time.s_unscaledTime + 1e-6 >= m_Until) { m_Until = -1; return false; }
                return true;
            }
        }
        public override void Reset() { m_Until = -1; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();
        static long s_phaseSerial;

        enum Wait { NextFrame, Seconds, Fixed, EndOfFrame, Routine }

        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        Wait m_wait;
        double m_until;
        Coroutine m_waitFor;
        int m_frame;
        long m_serial;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }

        internal void Finish()
        {
            if (m_done) return;
            m_done = true;
            m_owner.m_routines.Remove(this);
        }

        // Runs the routine until its next yield, and records what it waits for.
        internal void Advance()
        {
            while (!m_done)
            {
                if (m_owner.m_destroyed || !m_owner.m_gameObject.activeInHierarchy) { Finish(); return; }
                IEnumerator top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (m_done) return;
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                m_frame = Time.frameCount;
                m_serial = s_phaseSerial;
                switch (y)
                {
                    case WaitForSeconds w: m_wait = Wait.Seconds; m_until = Time.time + (double)w.m_Seconds; return;
                    case WaitForFixedUpdate _: m_wait = Wait.Fixed; return;
                    case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
                    case Coroutine c:
                        if (c.m_done) continue;
                        m_wait = Wait.Routine; m_waitFor = c; return;
                    case IEnumerator e: m_stack.Push(e); continue;
                    default: m_wait = Wait.NextFrame; return;
                }
            }
        }

        internal enum Phase { Update, Fixed, EndOfFrame }

        // Resumes the coroutines whose wait is over in this phase of the frame.
        internal static void Run(Phase phase)
        {
            long serial = ++s_phaseSerial;
            foreach (Coroutine co in s_all.ToArray())
            {
                if (co.m_done) continue;
                bool go;
                switch (co.m_wait)
                {
                    case Wait.NextFrame: go = phase == Phase.Update && co.m_frame < Time.frameCount; break;
                    case Wait.Seconds: go = phase == Phase.Update && co.m_frame < Time.frameCount && Time.s_time + 1e-6 >= co.m_until; break;
                    case Wait.Fixed: go = phase == Phase.Fixed && co.m_serial < serial; break;
                    case Wait.EndOfFrame: go = phase == Phase.EndOfFrame && co.m_serial < serial; break;
                    default: go = phase == Phase.Update && co.m_waitFor.m_done; break;
                }
                if (go) { co.Advance(); if (co.m_done) ResumeWaiters(co); }
            }
        }

        // A coroutine waiting on `done` (yield return StartCoroutine(...)) resumes as soon as it finishes.
        static void ResumeWaiters(Coroutine done)
        {
            foreach (Coroutine w in s_all.ToArray())
                if (!w.m_done && w.m_wait == Wait.Routine && ReferenceEquals(w.m_waitFor, done))
                {
                    w.Advance();
                    if (w.m_done) ResumeWaiters(w);
                }
        }

        internal static void Compact() => s_all.RemoveAll(c => c.m_done);
    }
}
