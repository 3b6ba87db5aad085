// Stand-in for Unity's Input: keys, mouse buttons, the pointer and touches, as the host feeds them.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's KeyCode values is defined here, each with the same number Unity
    /// gives it.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition => InputFeed.MousePosition;
        public static bool GetKeyDown(KeyCode key) => InputFeed.KeysDown.Contains(key);
        public static bool GetMouseButton(int button) => InputFeed.ButtonsHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => InputFeed.ButtonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => InputFeed.ButtonsUp.Contains(button);
        public static int touchCount => InputFeed.Touches.Count;
        public static Touch GetTouch(int index) => InputFeed.Touches[index];
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>What the host types in: one-frame downs and ups are cleared at the end of the frame.</summary>
    public static class InputFeed
    {
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<int> ButtonsHeld = new HashSet<int>();
        internal static readonly HashSet<int> ButtonsDown = new HashSet<int>();
        internal static readonly HashSet<int> ButtonsUp = new HashSet<int>();
        internal static readonly List<Touch> Touches = new List<Touch>();

        public static Vector3 MousePosition { get; set; } = new Vector3(960f, 540f, 0f);

        public static void PressKey(KeyCode key) => KeysDown.Add(key);

        public static void Hold(int button)
        {
            if (ButtonsHeld.Add(button)) ButtonsDown.Add(button);
        }

        public static void Release(int button)
        {
            if (ButtonsHeld.Remove(button)) ButtonsUp.Add(button);
        }

        /// <summary>
        /// A tap exists for one frame only, with phase Began, and EndFrame then drops it. Unity
        /// keeps a touch across frames, moving it through Moved or Stationary to Ended.
        /// </summary>
        public static void Tap() => Touches.Add(new Touch { phase = TouchPhase.Began, position = MousePosition });

        internal static void EndFrame()
        {
            KeysDown.Clear();
            ButtonsDown.Clear();
            ButtonsUp.Clear();
            Touches.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            ButtonsHeld.Clear();
            MousePosition = new Vector3(960f, 540f, 0f);
        }
    }
}
