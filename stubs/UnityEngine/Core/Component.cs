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
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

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

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in _coroutines) co.Stop();
            _coroutines.Clear();
        }
    }
}
