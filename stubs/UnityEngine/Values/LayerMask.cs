// Stand-in for Unity's LayerMask: a 32-bit mask of layers, convertible to and from int, with layer name lookups.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        // Unity's built-in layers, by index.
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        // The layer's index, from the scenes' registrations or Unity's built-in names; -1 when unknown.
        public static int NameToLayer(string layerName)
        {
            if (layerName == null) return -1;
            if (Layers.TryGetIndex(layerName, out int index)) return index;
            int i = Array.IndexOf(builtIn, layerName);
            return i >= 0 ? i : -1;
        }

        // The layer's name, or "" when the layer has none.
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            string name = Layers.NameOf(layer);
            if (name != null) return name;
            return layer < builtIn.Length && builtIn[layer] != null ? builtIn[layer] : "";
        }

        public override string ToString() => m_Mask.ToString();
    }
}
