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
    }
}
