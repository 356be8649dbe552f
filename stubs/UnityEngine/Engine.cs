// Stand-in for the Unity player loop (host API: Step runs frames, Reset clears everything; see README).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Set by Application.Quit(); OnApplicationQuit is sent at the end of that frame.
        public static bool QuitRequested { get; internal set; }
        // True while Step is running a frame.
        public static bool InFrame { get; private set; }

        // Raised by Reset: stand-ins with static state (physics, input, network...) clear it.
        internal static event Action OnReset;
        // Raised at the start of each frame, after the input edges (InControl samples its actions).
        internal static event Action OnBeginFrame;

        static bool s_quitSent;
        internal static int s_defer;
        internal static readonly List<GameObject> s_pending = new List<GameObject>();
        internal static readonly HashSet<GameObject> s_pendingSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        // Runs `frames` frames: input edges, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Start, Update,
        // Invoke, coroutines, LateUpdate, OnGUI, WaitForEndOfFrame, destroys, then a pending scene load.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static void Frame()
        {
            InFrame = true;
            try
            {
                Time.BeginFrame();
                Input.BeginFrame();
                OnBeginFrame?.Invoke();
                MonoBehaviour.RunStarts();
                double fdt = Time.fixedDeltaTime;
                while (fdt > 0 && Time.s_fixedTime + fdt <= Time.s_time + 1e-6)
                {
                    Time.s_fixedTime += fdt;
                    Time.s_inFixedStep = true;
                    MonoBehaviour.RunStarts();
                    MonoBehaviour.CallAll(m => m.FixedUpdate);
                    try { Physics2D.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Debug.LogException(e); }
                    Coroutine.Run(Coroutine.Phase.Fixed);
                    Time.s_inFixedStep = false;
                }
                MonoBehaviour.RunStarts();
                MonoBehaviour.CallAll(m => m.Update);
                MonoBehaviour.RunInvokes();
                Coroutine.Run(Coroutine.Phase.Update);
                MonoBehaviour.CallAll(m => m.LateUpdate);
                GUI.Drawn.Clear();
                MonoBehaviour.CallAll(m => m.OnGUI);
                Coroutine.Run(Coroutine.Phase.EndOfFrame);
                Object.ProcessDestroys();
                if (QuitRequested && !s_quitSent) { s_quitSent = true; SendApplicationQuit(); }
                SceneManager.ProcessPendingLoad();
                GameObject.s_all.RemoveAll(g => g.m_destroyed);
                MonoBehaviour.Compact();
                Coroutine.Compact();
            }
            finally
            {
                Time.s_inFixedStep = false;
                InFrame = false;
            }
        }

        // Runs host code that builds objects (a scene, prefabs) with Awake/OnEnable held back until it returns,
        // so fields set by the builder are in place first, as with objects loaded from a Unity scene.
        public static void Build(Action build)
        {
            BeginDefer();
            try { build(); }
            finally { EndDefer(); }
        }

        internal static void BeginDefer() => s_defer++;
        internal static void EndDefer()
        {
            if (--s_defer > 0) return;
            s_defer = 0;
            for (int guard = 0; s_pending.Count > 0 && guard < 100; guard++)
            {
                GameObject[] batch = s_pending.ToArray();
                s_pending.Clear();
                s_pendingSet.Clear();
                foreach (GameObject go in batch) GameObject.RefreshNow(go);
            }
        }

        public static void SendApplicationQuit() => MonoBehaviour.CallAllAwoken("OnApplicationQuit", null);

        // Destroys every object (DontDestroyOnLoad ones too), stops coroutines and invokes, resets time and the
        // active scene (registered scene builders are kept), then raises OnReset.
        public static void Reset()
        {
            s_defer = 0;
            s_pending.Clear();
            s_pendingSet.Clear();
            foreach (GameObject go in GameObject.s_all.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent is null)
                    try { Object.DestroyImmediate(go); } catch (Exception e) { Debug.LogException(e); }
            foreach (GameObject go in GameObject.s_all) go.m_destroyed = true;
            GameObject.s_all.Clear();
            MonoBehaviour.ResetAll();
            Object.ClearDestroyQueues();
            SceneManager.ResetState();
            Time.Reset();
            QuitRequested = false;
            s_quitSent = false;
            InFrame = false;
            OnReset?.Invoke();
        }
    }
}
