// Stand-in for Unity's Animator and legacy Animation: they store what they are told and hand it
// back; no clip plays, so no animation event fires by itself.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [System.NonSerialized] internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        [System.NonSerialized] internal readonly HashSet<string> Triggers = new HashSet<string>();

        /// <summary>The last state Play was told.</summary>
        public string CurrentState { get; private set; } = "";

        public void SetBool(string name, bool value) => Parameters[name] = value;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public void SetInteger(string name, int value) => Parameters[name] = value;
        public void SetTrigger(string name) => Triggers.Add(name);

        public bool GetBool(string name) => Parameters.TryGetValue(name, out object v) && v is bool b && b;
        public float GetFloat(string name) => Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public int GetInteger(string name) => Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

        /// <summary>Whether the trigger is set (the stand-in keeps triggers until reset).</summary>
        public bool IsTriggerSet(string name) => Triggers.Contains(name);

        public IEnumerable<KeyValuePair<string, object>> AllParameters => Parameters;
        public IEnumerable<string> SetTriggers => Triggers;

        public void Play(string stateName, int layer = -1)
        {
            CurrentState = stateName;
        }
    }

    public class AnimationState
    {
        public string name;
        public float normalizedTime;
    }

    public class Animation : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                if (!_states.TryGetValue(name, out AnimationState state)) _states[name] = state = new AnimationState { name = name };
                return state;
            }
        }
    }
}
