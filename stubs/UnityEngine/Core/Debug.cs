// Stand-in for Unity's Debug console and Gizmos: log lines go to the host; gizmos draw nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Each logged line, with "error" or "log"; the host prints them, tests may collect them.</summary>
        public static event Action<string, string> Logged;

        public static void Log(object message) => Logged?.Invoke("log", message?.ToString());
        public static void LogError(object message) => Logged?.Invoke("error", message?.ToString());
        /// <summary>The exception with the game's frames of its stack trace.</summary>
        public static void LogException(Exception e)
        {
            var lines = new System.Collections.Generic.List<string>();
            foreach (string line in e.ToString().Split('\n'))
                if (!line.TrimStart().StartsWith("at System.")) lines.Add(line.TrimEnd('\r'));
            Logged?.Invoke("error", string.Join("\n", lines));
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
    }
}
