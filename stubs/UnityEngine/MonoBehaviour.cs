// Stand-in for Unity's UnityEngine.MonoBehaviour (plain: messages by reflection, coroutines, Invoke; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Every live behaviour, in creation order (destroyed ones are dropped at the end of each frame).
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_needStart = new List<MonoBehaviour>();

        internal bool m_awoken, m_running, m_started;
        internal readonly List<Coroutine> m_routines = new List<Coroutine>();
        MessageSet m_msgs;
        internal MessageSet Msgs => m_msgs ??= MessageSet.For(GetType());

        // ---- lifecycle ----
        internal void Refresh(bool goActive)
        {
            if (m_destroyed) return;
            if (goActive && !m_awoken)
            {
                m_awoken = true;
                CallMessage(this, Msgs.Awake);
                if (m_destroyed || m_gameObject.m_destroyed) return;
                goActive = m_gameObject.activeInHierarchy;
            }
            bool run = goActive && enabled && m_awoken;
            if (run && !m_running)
            {
                m_running = true;
                if (!m_started) s_needStart.Add(this);
                CallMessage(this, Msgs.OnEnable);
            }
            else if (!run && m_running)
            {
                m_running = false;
                CallMessage(this, Msgs.OnDisable);
            }
            if (!goActive && !m_destroyed) StopAllCoroutines();
        }

        internal static void RunStarts()
        {
            for (int guard = 0; s_needStart.Count > 0 && guard < 100; guard++)
            {
                MonoBehaviour[] batch = s_needStart.ToArray();
                s_needStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.m_destroyed || !mb.m_running || mb.m_started) continue;
                    mb.m_started = true;
                    object r = CallMessage(mb, mb.Msgs.Start);
                    if (r is IEnumerator e && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) mb.StartCoroutine(e);
                }
            }
        }

        // Calls one per-frame message (Update, FixedUpdate...) on every started, running behaviour.
        internal static void CallAll(Func<MessageSet, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_destroyed || !mb.m_running || !mb.m_started) continue;
                MethodInfo m = pick(mb.Msgs);
                if (m != null) CallMessage(mb, m);
            }
        }

        internal static void CallAllAwoken(string method, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_awoken) InvokeMethod(mb, MessageSet.Find(mb.GetType(), method), arg, true);
        }

        internal static void Compact() { s_behaviours.RemoveAll(b => b.m_destroyed); }
        internal static void ResetAll() { s_behaviours.Clear(); s_needStart.Clear(); s_invokes.Clear(); Coroutine.s_all.Clear(); }

        // Game script exceptions are logged, as Unity does, so one failing script does not stop the loop.
        internal static object CallMessage(MonoBehaviour mb, MethodInfo m) => m == null ? null : InvokeMethod(mb, m, null, false);

        static object InvokeMethod(MonoBehaviour mb, MethodInfo m, object arg, bool hasArg)
        {
            if (m == null) return null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    args = new[] { hasArg && arg != null ? arg : (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
                }
                return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        // ---- messages by name ----
        // SendMessage: every behaviour of an active GameObject (enabled or not), method public or private, 0 or 1 parameter.
        internal static bool Send(GameObject go, string method, object arg, bool onlyEnabled)
        {
            if (go is null || go.m_destroyed || !go.activeInHierarchy) return false;
            bool found = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed || (onlyEnabled && !mb.enabled)) continue;
                MethodInfo m = MessageSet.Find(mb.GetType(), method);
                if (m == null) continue;
                found = true;
                InvokeMethod(mb, m, arg, true);
            }
            return found;
        }

        // For the physics and network stand-ins: like SendMessage, but only to enabled behaviours of active objects; no error if missing.
        internal static void SendToObject(GameObject go, string method, object arg) => Send(go, method, arg, true);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // For a null routine, Unity throws a NullReferenceException. This stub logs an error
            // and returns null instead, so the caller sees no exception.
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m_destroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("StartCoroutine: " + name + " is inactive");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_routines.Add(co);
            Coroutine.s_all.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.Finish(); }
        public void StopAllCoroutines() { foreach (Coroutine co in m_routines.ToArray()) co.Finish(); }

        // ---- Invoke ----
        sealed class PendingInvoke { public MonoBehaviour mb; public string method; public double at; public int frame; }
        static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();

        public void Invoke(string methodName, float time)
        {
            s_invokes.Add(new PendingInvoke { mb = this, method = methodName, at = Time.time + Math.Max(0f, time), frame = Time.frameCount });
        }

        internal static void RunInvokes()
        {
            foreach (PendingInvoke inv in s_invokes.ToArray())
            {
                if (inv.mb.m_destroyed) { s_invokes.Remove(inv); continue; }
                if (inv.frame >= Time.frameCount || Time.s_time + 1e-6 < inv.at) continue;
                s_invokes.Remove(inv);
                MethodInfo m = MessageSet.Find(inv.mb.GetType(), inv.method);
                if (m == null) Debug.LogError("Invoke: no method " + inv.mb.GetType().Name + "." + inv.method);
                else CallMessage(inv.mb, m);
            }
        }

        // ---- reflection cache ----
        internal sealed class MessageSet
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
            static readonly Dictionary<Type, MessageSet> s_sets = new Dictionary<Type, MessageSet>();
            static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

            public static MessageSet For(Type t)
            {
                if (s_sets.TryGetValue(t, out var s)) return s;
                s = new MessageSet
                {
                    Awake = Find0(t, "Awake"), OnEnable = Find0(t, "OnEnable"), Start = Find0(t, "Start"),
                    FixedUpdate = Find0(t, "FixedUpdate"), Update = Find0(t, "Update"), LateUpdate = Find0(t, "LateUpdate"),
                    OnGUI = Find0(t, "OnGUI"), OnDisable = Find0(t, "OnDisable"), OnDestroy = Find0(t, "OnDestroy"),
                };
                return s_sets[t] = s;
            }

            static MethodInfo Find0(Type t, string name)
            {
                MethodInfo m = Find(t, name);
                return m != null && m.GetParameters().Length == 0 ? m : null;
            }

            // The most derived instance method with that name and 0 or 1 parameters, public or not.
            public static MethodInfo Find(Type type, string name)
            {
                if (s_methods.TryGetValue((type, name), out var found)) return found;
                MethodInfo result = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && result == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) { result = m; break; }
                return s_methods[(type, name)] = result;
            }
        }
    }
}
