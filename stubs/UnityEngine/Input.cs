// Stand-in for Unity's UnityEngine.Input (plain: a keyboard state set by the host; see README).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_pendingDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_pendingUp = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        static Input() { Engine.OnReset += Clear; }

        // Host API: press (down = true) or release a key. Edges show for exactly one frame, from the next frame on;
        // a press and release between two frames still gives GetKeyDown and GetKeyUp in that frame.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) { if (s_held.Add(key)) s_pendingDown.Add(key); }
            else if (s_held.Remove(key)) s_pendingUp.Add(key);
        }

        // Called by Engine at the start of each frame.
        internal static void BeginFrame()
        {
            s_down.Clear(); s_down.UnionWith(s_pendingDown); s_pendingDown.Clear();
            s_up.Clear(); s_up.UnionWith(s_pendingUp); s_pendingUp.Clear();
        }

        static void Clear()
        {
            s_held.Clear(); s_pendingDown.Clear(); s_pendingUp.Clear(); s_down.Clear(); s_up.Clear();
        }

        public static bool GetKey(KeyCode key) => s_held.Contains(key) || (s_down.Contains(key) && s_up.Contains(key));
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);

        public static bool anyKey => s_held.Count > 0 || s_down.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0;

        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // "Horizontal" and "Vertical" from the arrow keys and WASD; no smoothing.
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
                case "Vertical": return Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Axis(KeyCode neg1, KeyCode neg2, KeyCode pos1, KeyCode pos2) =>
            (GetKey(pos1) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg1) || GetKey(neg2) ? 1f : 0f);
    }
}
