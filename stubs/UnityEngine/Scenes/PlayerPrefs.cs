// Stand-in for Unity's PlayerPrefs: a small key/value file in a folder the host or a test names.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Stores only floats and reads nothing from disk until UseFolder runs; Unity also keeps ints
    /// and strings and loads saved values by itself.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, float> Values = new Dictionary<string, float>();
        static string _folder;

        static string FilePath => Path.Combine(_folder ?? Path.GetTempPath(), "playerprefs.txt");

        /// <summary>Points PlayerPrefs at a folder and reads what is stored there.</summary>
        public static void UseFolder(string folder)
        {
            _folder = folder;
            Values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int eq = line.LastIndexOf('=');
                if (eq > 0 && float.TryParse(line.Substring(eq + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                    Values[line.Substring(0, eq)] = v;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "=" + pair.Value.ToString("R", CultureInfo.InvariantCulture));
            File.WriteAllLines(FilePath, lines);
        }
    }
}
