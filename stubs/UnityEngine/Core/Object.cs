// Stand-in for Unity's Object: names, destroyed-equals-null, Destroy at the end of the frame and
// Instantiate with its reference remapping.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId = 1;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] readonly int _id = _nextId++;
        [NonSerialized] string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other == null) return _destroyed;
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() => _id;

        /// <summary>
        /// This gives the short type name, as in "Cube (GameObject)". Unity prints the full name,
        /// as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, position, rotation, parent);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.ComponentList)
                    if (c is T t) return t;
            }
            return null;
        }
    }
}
