// Stand-in helper (no Unity counterpart): the layer names the scenes register, read by LayerMask.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Layers
    {
        private static readonly Dictionary<string, int> registered = new Dictionary<string, int>();

        // Names a layer (0..31); registering a name again moves it to the new index.
        public static void Register(string name, int index)
        {
            registered[name] = index;
        }

        internal static bool TryGetIndex(string name, out int index) => registered.TryGetValue(name, out index);

        internal static string NameOf(int index)
        {
            foreach (var pair in registered)
                if (pair.Value == index) return pair.Key;
            return null;
        }
    }
}
