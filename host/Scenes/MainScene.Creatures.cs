// SCN_Main's creatures (under AI): the twelve templates AIController hands out (inactive children
// named <Kind>Template), the creatures placed in the level and the spawners. One kit a kind builds
// both. A creature is a root with its body and controller, a solid "Body" part (collider, collision
// controller and actions, art and Animator with its clip-event relay) and a trigger "Detection"
// part; parts other than the root carry the collision controllers, so a contact on the detection
// ring never reaches the body's actions. Gib prefabs wait under the inactive AI/Gibs.
using System;
using UnityEngine;
using Variables;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        static partial void AddEnemies() => BuildCreatures(AI);

        static Transform _gibs;

        internal static void BuildCreatures(AIController ai)
        {
            Transform t = ai.transform;
            _gibs = Make("Gibs", t).transform;
            _gibs.gameObject.SetActive(false);

            Set(ai, "_notyTemplate", Template(NotyKit("NotyTemplate", t, 0f, 0f)),
                "_zygoteTemplate", Template(SiblingKit("ZygoteTemplate", t, 0f, 0f, Creatures.Zygote)),
                "_4CellTemplate", Template(SiblingKit("4CellTemplate", t, 0f, 0f, Creatures.FourCell)),
                "_morulaTemplate", Template(SiblingKit("MorulaTemplate", t, 0f, 0f, Creatures.Morula)),
                "_blastocystTemplate", Template(SiblingKit("BlastocystTemplate", t, 0f, 0f, Creatures.Blastocyst)));

            // Room 1, round the player's start: one to eat at once, one the Zygote is too young for.
            NotyKit("Noty", t, 6f, 3f);
            SiblingKit("ZygoteSibling", t, -6f, -3f, Creatures.Zygote);
        }

        static T Template<T>(T kit) where T : Component
        {
            kit.gameObject.SetActive(false);
            return kit;
        }

        // ---- Parts ----

        /// <summary>A creature's root: a body without gravity at a place under the parent.</summary>
        static GameObject Root(string name, Transform parent, float x, float y, float drag = 1f, float mass = 1f)
        {
            GameObject go = Make(name, parent, x, y);
            Add<Rigidbody2D>(go, "gravityScale", 0f, "drag", drag, "angularDrag", 1f, "mass", mass);
            return go;
        }

        /// <summary>A circle collider (a trigger when asked) with a collision controller and its actions.</summary>
        static GameObject Part(string name, Transform parent, float radius, bool trigger, params Type[] actions)
        {
            GameObject go = Make(name, parent);
            Add<CircleCollider2D>(go, "radius", radius, "isTrigger", trigger);
            Add<CollisionController>(go);
            foreach (Type action in actions) go.AddComponent(action);
            return go;
        }

        /// <summary>The solid body part with its art and Animator; returns the Animator.</summary>
        static Animator Body(GameObject root, float radius, params Type[] actions)
        {
            GameObject body = Part("Body", root.transform, radius, false, actions);
            Add<SpriteRenderer>(body, "_sprite", Art(root.name.Replace("Template", ""), radius * 2f, radius * 2f));
            return Add<Animator>(body);
        }

        static void Detection(GameObject root, float radius)
            => Part("Detection", root.transform, radius, true, typeof(DetectSurroundingsCollisionAction));

        // ---- Kits ----

        /// <summary>Noty: eaten from the start, flees the player and the hunters; its sprite is picked at Init.</summary>
        internal static NotyController NotyKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y);
            Add<SpriteRenderer>(go);
            Animator animator = Add<Animator>(go);
            Part("Body", go.transform, 0.4f, false, typeof(FeedCollisionAction));
            Detection(go, 3f);
            return Add<NotyController>(go, "_animator", animator, "_acceleration", 8f, "_maximumVelocity", 3f,
                "_feedSinceState", StageState.Zygote, "_nutrients", 2, "_creatureType", Creatures.Noty,
                "_creatureFears", Creatures.Ubb | Creatures.Ubble | Creatures.Vobble);
        }

        /// <summary>A sibling of one stage: eaten from Blastocyst, fears the stages above its own.</summary>
        internal static SiblingsController SiblingKit(string name, Transform parent, float x, float y, Creatures stage)
        {
            int size = (int)Math.Log2((int)stage / (int)Creatures.Zygote);
            GameObject go = Root(name, parent, x, y);
            Animator animator = Body(go, 0.5f + 0.25f * size, typeof(FeedCollisionAction));
            Detection(go, 4f);
            return Add<SiblingsController>(go, "_animator", animator, "_acceleration", 6f, "_maximumVelocity", 2f,
                "_feedSinceState", StageState.Blastocyst, "_isBig", size >= 2, "_nutrients", 100 << size, "_creatureType", stage,
                "_creatureFears", (Creatures)((int)Creatures.Spike - ((int)stage << 1)));
        }
    }
}
