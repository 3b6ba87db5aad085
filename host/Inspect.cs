// The host's reading commands: `status`, `inspect OBJECT` and `mixer NAME`. Values are printed
// compactly: numbers to three decimals, Unity objects by name, arrays as [a, b] (eight items at most).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Host.Scenes;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    public sealed partial class GameHost
    {
        /// <summary>
        /// DeclaredOnly matters because Serialized and Mixer walk the type hierarchy one level at a
        /// time; without it, inherited fields would be listed again at each level. Serialized also
        /// clears NonPublic from this set so that only public properties are read.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<Component> AllComponents()
            => Engine.AllObjects().SelectMany(go => go.GetComponents<Component>());

        /// <summary>
        /// Values smaller than 0.0005 in magnitude become 0, so a tiny negative prints "0" rather
        /// than "-0". Otherwise the number is rounded to three decimals with no trailing zeros:
        /// 1.23456 prints "1.235" and 2 prints "2".
        /// </summary>
        static string Num(float f) => (Math.Abs(f) < 0.0005f ? 0f : f).ToString("0.###", CultureInfo.InvariantCulture);

        static string YesNo(bool b) => b ? "yes" : "no";

        /// <summary>The frame and time; with a GameManager (SCN_Main) also the game's state.</summary>
        void Status()
        {
            // The static pause flag counts only when the scene holds a PauseMenu component, so a
            // flag left set with no pause menu present reads as not paused.
            bool paused = AllComponents().Any(c => c is PauseMenu) && UIController.GameIsPaused;
            _output($"status: scene={SceneManager.GetActiveScene().name}, frame={Time.frameCount}, time={Num(Time.time)}, "
                + $"timeScale={Num(Time.timeScale)}, paused={YesNo(paused)}, cursor={(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState}");
            GameManager gm = UnityEngine.Object.FindObjectOfType<GameManager>();
            // The game-state lines below print only for a scene with a GameManager; any other
            // scene stops after the first line.
            if (gm == null) return;
            _output($"  stage={gm.stageState}, checkpoint={Variables.GameStats.CheckpointID}");
            // The player, UI and camera controllers are read from the manager's fields through
            // SceneBuilder.Get, and each block is skipped when its field comes back null.
            var player = SceneBuilder.Get<PlayerController>(gm, "_playerController");
            if (player != null)
            {
                Rigidbody2D body = player.GetComponent<Rigidbody2D>();
                // Velocity prints "-" when the player has no Rigidbody2D, and " (cooldown)" is
                // added only while the stamina cooldown flag is set.
                _output($"  player: position={(Vector2)player.transform.position}, velocity={(body == null ? "-" : body.velocity.ToString())}, "
                    + $"hitPoints={player.PlayerHitPoints}, danger={YesNo(SceneBuilder.Get<bool>(player, "_isInDanger"))}, "
                    + $"invincible={YesNo(SceneBuilder.Get<bool>(player, "_isInvincible"))}, dead={YesNo(SceneBuilder.Get<bool>(player, "_isPlayerDead"))}, "
                    + $"nutrients={SceneBuilder.Get<int>(player, "_nutrients")}, dashStamina={Num(SceneBuilder.Get<float>(player, "_playerStamina"))}"
                    + (SceneBuilder.Get<bool>(player, "_isStanimaInCooldown") ? " (cooldown)" : ""));
            }
            var ui = SceneBuilder.Get<UIController>(gm, "_uiController");
            if (ui != null)
            {
                Transform fill = SceneBuilder.Get<Transform>(ui, "_UINutrientsFill");
                Image icon = SceneBuilder.Get<Image>(ui, "_UIStageImage");
                // The horizontal scale of the nutrient fill transform is reported as the fill
                // amount.
                _output($"  ui: nutrientFill={(fill == null ? "-" : Num(fill.localScale.x))}, stageIcon={Value(icon == null ? null : icon.sprite)}");
            }
            var cameras = SceneBuilder.Get<CameraController>(gm, "_cameraController");
            CinemachineVirtualCamera vcam = cameras == null ? null : SceneBuilder.Get<CinemachineVirtualCamera>(cameras, "_virtualCamera");
            // The main camera's size and the virtual camera's lens size are printed side by side,
            // and each prints "-" when it is missing.
            _output($"  camera: size={(Camera.main == null ? "-" : Num(Camera.main.orthographicSize))}, lens={(vcam == null ? "-" : Num(vcam.m_Lens.OrthographicSize))}");
            // Only objects active in the hierarchy are counted. Enemies are grouped by concrete
            // type name and sorted by ordinal order, so two of one type and one of another print
            // as "TypeA=2, TypeB=1".
            var enemies = Engine.AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<EnemyController>())
                .GroupBy(e => e.GetType().Name).OrderBy(g => g.Key, StringComparer.Ordinal).Select(g => g.Key + "=" + g.Count()).ToList();
            _output("  enemies: " + (enemies.Count == 0 ? "none" : string.Join(", ", enemies)));
        }

        /// <summary>The object's place and one line per component with its values.</summary>
        void Inspect(string path)
        {
            // The object does not have to be active, so inactive objects can still be inspected.
            GameObject go = Target(path, false);
            if (go == null) return;
            Transform t = go.transform;
            string layer = LayerMask.LayerToName(go.layer);
            // The two flags differ only when the object is set active but a parent is not, so
            // activeSelf is printed only then, always as true. A layer with no name prints as its
            // number. Children go through Value, so they print by name and at most eight are
            // shown.
            _output($"{path}: active={Value(go.activeInHierarchy)}" + (go.activeSelf != go.activeInHierarchy ? ", activeSelf=true" : "")
                + $", position={t.position}, rotation={Num(t.eulerAngles.z)}, scale={t.localScale}, tag={go.tag}, "
                + $"layer={(string.IsNullOrEmpty(layer) ? go.layer.ToString() : layer)}, children={Value(t.Cast<Transform>().ToList())}");
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Transform) continue;
                // Only Behaviours and Renderers can be marked disabled; any other component is
                // never marked.
                bool off = c is Behaviour b ? !b.enabled : c is Renderer r && !r.enabled;
                _output($"  {c.GetType().Name}{(off ? " (disabled)" : "")}: {string.Join(", ", Describe(c))}");
            }
        }

        /// <summary>
        /// The switch takes the first case that matches, so SpriteRenderer has to stay above the
        /// general Renderer case. Any component with no case here, game scripts included, is listed
        /// field by field through reflection.
        /// </summary>
        static IEnumerable<string> Describe(Component c)
        {
            switch (c)
            {
                case Animator a:
                    // The current state comes first, then the parameters sorted by name, then the
                    // triggers that are set, also sorted.
                    return new[] { "state=" + Value(a.CurrentState) }
                        .Concat(a.AllParameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + Value(p.Value)))
                        .Append("triggers=" + Value(a.SetTriggers.OrderBy(s => s, StringComparer.Ordinal).ToList()));
                case SpriteRenderer s:
                    return new[] { "sprite=" + Value(s.sprite), "color=" + s.color, "sortingOrder=" + s.sortingOrder, "material=" + Value(s.sharedMaterial) };
                case Renderer r:
                    return new[] { "material=" + Value(r.sharedMaterial), "sortingOrder=" + r.sortingOrder };
                case Image i: return new[] { "sprite=" + Value(i.sprite), "color=" + i.color };
                case Text t: return new[] { "text=" + Value(t.text) };
                case Slider s: return new[] { "value=" + Num(s.value), "min=" + Num(s.minValue), "max=" + Num(s.maxValue) };
                case Toggle t: return new[] { "isOn=" + Value(t.isOn) };
                case Collider2D col: return new[] { "enabled=" + Value(col.enabled), "isTrigger=" + Value(col.isTrigger) };
                case AudioSource a:
                    return new[] { "clip=" + Value(a.clip), "isPlaying=" + Value(a.isPlaying), "time=" + Num(a.time), "volume=" + Num(a.volume), "loop=" + Value(a.loop), "group=" + Value(a.outputAudioMixerGroup) };
                case Rigidbody2D rb: return new[] { "velocity=" + rb.velocity, "angularVelocity=" + Num(rb.angularVelocity) };
                case Camera cam: return new[] { "orthographicSize=" + Num(cam.orthographicSize) };
            }
            return Serialized(c, 0);
        }

        /// <summary>Public and [SerializeField] fields below the engine's base classes, plus the game's public properties.</summary>
        static IEnumerable<string> Serialized(object target, int depth)
        {
            var parts = new List<string>();
            // The walk goes from the concrete type up and stops at the engine's behaviour and
            // component bases, so their internals are never listed. Each level is inserted at the
            // front, so base-class members come first: for B deriving from A, A's fields print
            // before B's.
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // A field is shown if it is public or marked SerializeField, unless it is marked
                // NonSerialized. Its value is formatted one level deeper.
                var own = t.GetFields(Fields).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    .Select(f => f.Name + "=" + Value(f.GetValue(target), depth + 1));
                // Public, non-indexed properties with a public getter are read only on types
                // outside the engine's assembly, since engine properties could be many.
                if (t.Assembly != typeof(Component).Assembly)
                    own = own.Concat(t.GetProperties(Fields & ~BindingFlags.NonPublic)
                        .Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod != null && p.GetMethod.IsPublic)
                        .Select(p => p.Name + "=" + Value(p.GetValue(target), depth + 1)));
                parts.InsertRange(0, own);
            }
            return parts;
        }

        /// <summary>
        /// The depth limit works like this: Serialized at depth 0 formats values at depth 1, which
        /// can expand into Serialized again. A value reaching depth 3 prints only its type name, so
        /// nested game objects expand two levels.
        /// </summary>
        static string Value(object v, int depth = 0)
        {
            switch (v)
            {
                case null: return "null";
                // The object's own truth test is used here, so a destroyed object prints "null"
                // rather than its name.
                case UnityEngine.Object o: return o ? o.name : "null";
                case string s: return "\"" + s + "\"";
                case float f: return Num(f);
                case double d: return Num((float)d);
                case bool b: return b ? "true" : "false";
                // Flag enums such as "A, B" print as "A|B" so that their commas are not mistaken
                // for the separators between values.
                case Enum e: return e.ToString().Replace(", ", "|");
                case Quaternion q: return Num(q.eulerAngles.z);
                case IList list:
                    var items = list.Cast<object>().Take(8).Select(x => Value(x, depth + 1));
                    // Only the first eight items are shown. A list of ten prints its first eight,
                    // then ", ... 10 items".
                    return "[" + string.Join(", ", items) + (list.Count > 8 ? $", ... {list.Count} items" : "") + "]";
            }
            Type type = v.GetType();
            // Primitives and UnityEngine value types such as Vector2 or Color use their own
            // invariant-culture text.
            if (type.IsPrimitive || type.Namespace == "UnityEngine") return Convert.ToString(v, CultureInfo.InvariantCulture);
            if (type.Assembly == typeof(object).Assembly || depth > 2) return type.Name;
            // Any other game type prints as braces holding its serialized fields, for example
            // {speed=2, target=Player}.
            return "{" + string.Join(", ", Serialized(v, depth)) + "}";
        }

        /// <summary>The values set on the mixers of that name that the scene's components hold.</summary>
        void Mixer(string name)
        {
            // Mixers are gathered from AudioMixer fields at every level of every component's type,
            // engine bases included. Destroyed mixers are skipped, and the same instance is
            // counted only once.
            var mixers = new List<AudioMixer>();
            foreach (Component c in AllComponents())
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Fields))
                        if (f.FieldType == typeof(AudioMixer) && f.GetValue(c) is AudioMixer m && m && !mixers.Contains(m)) mixers.Add(m);
            var named = mixers.Where(m => m.name == name).ToList();
            if (named.Count == 0)
                _output($"no mixer: {name} (mixers: {string.Join(", ", mixers.Select(m => m.name).Distinct())})");
            // Separate mixer instances that share a name each get their own line. Their values are
            // sorted by parameter name.
            foreach (AudioMixer m in named)
                _output($"mixer {name}: " + (m.Values.Count == 0 ? "nothing set"
                    : string.Join(", ", m.Values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + Num(kv.Value)))));
        }
    }
}
