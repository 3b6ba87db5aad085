// Stand-in for Unity's Instantiate: clones a hierarchy with every component, copies the fields
// Unity serializes and points references into the original hierarchy at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginLoad();
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, pair.Value, from.GetType(), map);
                if (parent != null) clone.transform.SetParent(parent, position.HasValue);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally
            {
                Engine.EndLoad();
            }
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.ComponentList)
            {
                if (c is Transform || c._destroyed) continue;
                Component copy = go.GetComponent(c.GetType());
                if (copy == null || map.ContainsKey(copy)) copy = go.AddComponent(c.GetType());
                map[c] = copy;
                map[copy] = copy;
            }
            foreach (Transform child in source.transform.Children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static bool Serialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            return engineType || f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f, engineType) || !Copyable(f.FieldType, engineType)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static bool Copyable(Type type, bool engineType)
        {
            if (engineType || type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return Copyable(type.GetElementType(), false);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(type.GetGenericArguments()[0], false);
            return type.IsDefined(typeof(SerializableAttribute)) || type.Assembly == typeof(Object).Assembly;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null stays null here; Unity's serializer turns a null string into an empty one
                // and a null serializable custom class into a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out object clone) ? clone : o;
                case string _: return value;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
            }
            Type type = value.GetType();
            bool engineType = type.Assembly == typeof(Object).Assembly;
            if (type.IsPrimitive || type.IsEnum || engineType && type.IsValueType || !engineType && !type.IsDefined(typeof(SerializableAttribute)))
                return value;
            // A boxed struct from GetValue is already a copy; a class gets a fresh instance.
            object fresh = type.IsValueType ? value : Activator.CreateInstance(type, true);
            // The copy takes the value's runtime type, so a derived object in a base-typed field
            // stays derived; Unity, without SerializeReference, rebuilds it as the field's
            // declared type.
            CopyFields(value, fresh, type, map);
            return fresh;
        }
    }
}
