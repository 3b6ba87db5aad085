// Stand-in for Unity's uGUI parts the game uses (Image, Text, Slider, Toggle) and UnityEvent: they
// hold their values, and Slider and Toggle raise onValueChanged when the value changes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        /// <summary>
        /// Holds only listeners added in code, unlike Unity's UnityEvent, which also keeps
        /// listeners set up in the Inspector.
        /// </summary>
        [NonSerialized] readonly List<Action<T0>> _listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg)
        {
            foreach (Action<T0> call in _listeners.ToArray())
            {
                try { call(arg); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Slider : Behaviour
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        public float minValue;
        public float maxValue = 1f;
        [NonSerialized] public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get => m_Value;
            set
            {
                // Only clamps here; Unity's Slider also rounds to whole numbers when its
                // wholeNumbers option is on, and this stub has no such option.
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Behaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn = true;
        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
