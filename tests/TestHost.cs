// Runs the host as a player would, collecting what it prints; tests run one at a time because the
// engine stand-in is static.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class TestHost : IDisposable
    {
        public readonly List<string> Output = new List<string>();
        public readonly GameHost Host;
        public readonly string PrefsDir;

        public TestHost(string scene = "MainMenu", string prefsDir = null, bool editor = false, string platform = null, int seed = 1)
        {
            PrefsDir = prefsDir ?? NewPrefsDir();
            ResetGameStatics();
            Host = new GameHost(new HostOptions { Scene = scene, PrefsDir = PrefsDir, Editor = editor, Platform = platform, Seed = seed }, Output.Add);
        }

        /// <summary>A PlayerPrefs folder of its own, so that runs sharing it see what the one before stored.</summary>
        public static string NewPrefsDir() => Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        static Dictionary<FieldInfo, object> _initialStatics;

        /// <summary>Each test is a fresh run of the program: the game's static fields get back the values they started with.</summary>
        static void ResetGameStatics()
        {
            if (_initialStatics == null)
            {
                _initialStatics = new Dictionary<FieldInfo, object>();
                foreach (Type type in typeof(GameManager).Assembly.GetTypes())
                    if (!type.ContainsGenericParameters)
                        foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                            if (!f.IsLiteral && !f.IsInitOnly) _initialStatics[f] = f.GetValue(null);
            }
            foreach (var pair in _initialStatics) pair.Key.SetValue(null, pair.Value);
        }

        /// <summary>Runs typed commands, one a line, and returns what they printed.</summary>
        public List<string> Run(string commands)
        {
            int start = Output.Count;
            foreach (string line in commands.Split('\n')) Host.Execute(line);
            return Output.Skip(start).ToList();
        }

        public IEnumerable<string> Errors => Output.Where(l => l.StartsWith("error:"));

        public void Dispose() => Host.Dispose();
    }
}
