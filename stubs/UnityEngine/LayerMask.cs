// Stand-in for Unity's UnityEngine.LayerMask (plain 32-bit layer mask with a layer-name table; see README).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        static readonly string[] s_names = MakeNames();
        static string[] MakeNames()
        {
            var names = new string[32];
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            return names;
        }

        // Host API: name a project layer (Unity keeps these in the project settings).
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
            s_names[layer] = name;
        }

        public int value { get => m_Mask; set => m_Mask = value; }
        /// <summary>
        /// Unlike Unity, no conversion back to int exists here.
        /// </summary>
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
    }
}
