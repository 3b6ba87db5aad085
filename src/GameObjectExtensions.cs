/*
 * Extension methods that find a GameObject's MonoBehaviour components implementing a given
 * interface, either on the object itself or on it and its children. Each method throws when the
 * type argument is not an interface. The single-result variants return the first match, or default
 * (null for an interface type) when nothing matches.
 */
using System.Linq;
using UnityEngine;
public static class GameObjectExtensions
{
    public static T[] GetInterfaces<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface)
            throw new System.SystemException("Specified type is not an interface!");

        // A component matches only when its concrete type lists T among its interfaces; the cast
        // through object is needed because MonoBehaviour cannot be converted directly to an
        // unconstrained T.
        return (from a in gObj.GetComponents<MonoBehaviour>()
                where a.GetType().GetInterfaces().Any(k => k == typeof(T))
                select (T)(object)a).ToArray();
    }

    public static T GetInterface<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface)
            throw new System.SystemException("Specified type is not an interface!");

        // Delegates to GetInterfaces, so all matches are collected before the first is taken.
        return gObj.GetInterfaces<T>().FirstOrDefault();
    }

    public static T GetInterfaceInChildren<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface)
            throw new System.SystemException("Specified type is not an interface!");

        return gObj.GetInterfacesInChildren<T>().FirstOrDefault();
    }

    public static T[] GetInterfacesInChildren<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface)
            throw new System.SystemException("Specified type is not an interface!");

        return (from a in gObj.GetComponentsInChildren<MonoBehaviour>()
                where a.GetType().GetInterfaces().Any(k => k == typeof(T))
                select (T)(object)a).ToArray();
    }
}
