// The start: what the Unity player does here. It sets up the engine stand-in, registers and builds
// the scenes, runs the frame loop and carries out typed commands, printing what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
    public sealed class HostOptions
    {
        public string Scene = "MainMenu";
        public bool Editor;
        public string Platform;
        public int? Seed;
        public string PrefsDir;

        public static HostOptions Parse(string[] args)
        {
            var o = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--scene":
                        o.Scene = args[++i];
                        if (Array.IndexOf(GameScenes.Names, o.Scene) < 0)
                            throw new ArgumentException($"unknown scene {o.Scene} (scenes: {string.Join(", ", GameScenes.Names)})");
                        break;
                    case "--editor": o.Editor = true; break;
                    case "--platform": o.Platform = args[++i]; break;
                    case "--seed": o.Seed = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--prefs": o.PrefsDir = args[++i]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }

    public sealed partial class GameHost : IDisposable
    {
        readonly Action<string> _output;

        public bool Ended { get; private set; }

        /// <summary>A scene was built since the last command; its Start calls are due before the next one.</summary>
        bool _sceneLoaded;

        public GameHost(HostOptions options, Action<string> output)
        {
            _output = output;
            Engine.Reset();
            Application.isEditor = options.Editor;
            Application.platform = options.Platform == null ? RuntimePlatform.LinuxPlayer
                : (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), options.Platform, true);
            if (options.Seed.HasValue) UnityEngine.Random.InitState(options.Seed.Value);
            PlayerPrefs.UseFolder(options.PrefsDir ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-prefs"));
            Debug.Logged += OnLogged;
            AudioOutput.Played += OnPlayed;
            SceneManager.SceneLoaded += OnSceneLoaded;
            GameScenes.RegisterAll();
            SceneManager.Build(options.Scene);
            // The player shows the scene's first frame before anyone can click.
            Step();
        }

        void OnLogged(string level, string message) => _output(level == "error" ? "error: " + message : "log: " + message);
        void OnPlayed(string line) => _output("audio: " + line);
        void OnSceneLoaded(string name)
        {
            _output("scene: " + name);
            _sceneLoaded = true;
        }

        public void Dispose()
        {
            Debug.Logged -= OnLogged;
            AudioOutput.Played -= OnPlayed;
            SceneManager.SceneLoaded -= OnSceneLoaded;
        }

        /// <summary>Runs frames; stops early when the application quits.</summary>
        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !Ended; i++)
            {
                Engine.Step();
                if (Engine.QuitRequested) Quit();
            }
        }

        public void Wait(float seconds) => Step(Mathf.CeilToInt(seconds / Time.FrameLength - 1e-3f));

        /// <summary>Ends as closing the player does: the scene's objects are destroyed and the prefs stored.</summary>
        public void Quit()
        {
            if (Ended) return;
            Ended = true;
            Engine.UnloadScene();
            PlayerPrefs.Save();
            _output("quit");
        }
    }
}
