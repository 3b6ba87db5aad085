// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the forwarding members, enabling and
// coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);

        public void SendMessage(string methodName, object value = null) => Messages.Send(_gameObject, methodName, value);

        /// <summary>Runs when the component is added to its object (before Awake).</summary>
        internal virtual void OnAttached() { }
        /// <summary>Runs when the component is removed or its object destroyed.</summary>
        internal virtual void OnDetached() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.BehaviourEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            _coroutines.Add(co);
            Coroutines.Advance(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Messages.Find(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            _coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in _coroutines.ToArray())
                if (co.Root == routine) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in _coroutines) co.Stop();
            _coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => Engine.InvokeLater(this, methodName, time);

        public static void print(object message) => Debug.Log(message);
    }
}
