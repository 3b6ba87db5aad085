// The host's typed commands (see README): each line is one command; `#` starts a comment; a word with
// spaces goes in double quotes ("Main Camera").
// Frames: `step`/`wait` run the frames asked for. `key` and `tap` put in their one-frame input and run
// that one frame, so the game sees it. `click` holds the button and runs one frame (the down is seen),
// then releases it and runs one more (the up is seen): two frames. `mouse`, `hold` and `release` only
// change the input and run no frame (a held button stays held, the pointer stays where it is put):
// type `step` or `wait` after them. `send`, `slide`, `toggle`, `activate` and `deactivate` act at once,
// between frames, as a UI event or a timeline would, and run no frame; `status`, `inspect` and
// `mixer` only read.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    public sealed partial class GameHost
    {
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Execute(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            string[] words = Regex.Matches(line, "\"([^\"]*)\"|\\S+")
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            if (words.Length == 0 || Ended) return;
            // A loaded scene's first frame runs every Start before input or a UI event reaches its objects.
            if (_sceneLoaded)
            {
                _sceneLoaded = false;
                Engine.BeginFrame();
            }
            try
            {
                switch (words[0])
                {
                    case "step": Step(words.Length > 1 ? int.Parse(words[1]) : 1); break;
                    case "wait": Wait(Number(words[1])); break;
                    case "mouse": InputFeed.MousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f); break;
                    case "hold": InputFeed.Hold(Button(words[1])); break;
                    case "release": InputFeed.Release(Button(words[1])); break;
                    case "click":
                        int button = Button(words[1]);
                        InputFeed.Hold(button);
                        Step(1);
                        InputFeed.Release(button);
                        Step(1);
                        break;
                    case "key": InputFeed.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Step(1); break;
                    case "tap": InputFeed.Tap(); Step(1); break;
                    case "send": Send(words[1], words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null); break;
                    case "slide":
                        Slider slider = Part<Slider>(words[1]);
                        if (slider != null) slider.value = Number(words[2]);
                        break;
                    case "toggle":
                        bool on = words[2] == "on" ? true : words[2] == "off" ? false : throw new ArgumentException("on or off");
                        Toggle toggle = Part<Toggle>(words[1]);
                        if (toggle != null) toggle.isOn = on;
                        break;
                    case "activate": Target(words[1], false)?.SetActive(true); break;
                    case "deactivate": Target(words[1], false)?.SetActive(false); break;
                    case "status": Status(); break;
                    case "inspect": Inspect(words[1]); break;
                    case "mixer": Mixer(words[1]); break;
                    case "quit": Quit(); break;
                    default: _output("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException
                || e is InvalidCastException || e is OverflowException)
            {
                _output("bad command: " + line.Trim() + " (" + e.Message + ")");
            }
            // Application.Quit from a UI event (the menu's Quit) closes the player as well.
            if (Engine.QuitRequested) Quit();
        }

        static int Button(string name) => name == "left" ? 0 : name == "right" ? 1 : throw new ArgumentException("button is left or right");

        /// <summary>An object by name, or by a path from a root object (or, failing that, from any object of the first name).</summary>
        public static GameObject FindObject(string path)
        {
            GameObject go = Engine.Find(path);
            string[] parts = path.Split(new[] { '/' }, 2);
            if (go != null || parts.Length < 2) return go;
            Transform t = Engine.AllObjects().Where(o => o.name == parts[0])
                .Select(o => o.transform.Find(parts[1])).FirstOrDefault(found => found != null);
            return t == null ? null : t.gameObject;
        }

        /// <summary>The object, or null with a line saying it is missing (or inactive, when it must be active).</summary>
        GameObject Target(string path, bool mustBeActive)
        {
            GameObject go = FindObject(path);
            if (go == null) _output("no object: " + path);
            else if (mustBeActive && !go.activeInHierarchy) _output("inactive object: " + path);
            else return go;
            return null;
        }

        T Part<T>(string path) where T : Component
        {
            GameObject go = Target(path, true);
            T part = go == null ? null : go.GetComponent<T>();
            if (go != null && part == null) _output($"no {typeof(T).Name} on {path}");
            return part;
        }

        /// <summary>Calls METHOD, public or not, on every component of the object that has it.</summary>
        void Send(string path, string method, string arg)
        {
            GameObject go = Target(path, true);
            if (go == null) return;
            bool found = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                MethodInfo m = Messages.Find(c.GetType(), method);
                if (m == null) continue;
                found = true;
                ParameterInfo[] ps = m.GetParameters();
                Messages.Call(c, method, ps.Length == 0 || arg == null ? null : Argument(arg, ps[0].ParameterType));
            }
            if (!found) _output($"no method {method} on {path}");
            // An event fires within a frame, whose end carries out what it destroyed before the next physics step.
            Engine.DestroyPending();
        }

        /// <summary>A typed word as the parameter's type: a number, true/false, an enum name, text, or an object's name.</summary>
        static object Argument(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            GameObject go = FindObject(text) ?? throw new ArgumentException("no object " + text);
            return type == typeof(GameObject) ? go : go.GetComponent(type) ?? throw new ArgumentException($"no {type.Name} on {text}");
        }
    }
}
