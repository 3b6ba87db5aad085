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
                "_nootyTemplate", Template(NootyKit("NootyTemplate", t, 0f, 0f)),
                "_ubbTemplate", Template(UbbKit("UbbTemplate", t, 0f, 0f)),
                "_ubbleTemplate", Template(UbbleKit("UbbleTemplate", t, 0f, 0f)),
                "_gumpTemplate", Template(GumpKit("GumpTemplate", t, 0f, 0f)),
                "_gumpSuckerTemplate", Template(GumpSuckerKit("GumpSuckerTemplate", t, 0f, 0f)),
                "_vobbleTemplate", Template(VobbleKit("VobbleTemplate", t, 0f, 0f)),
                "_slitherTemplate", Template(SlitherKit("SlitherTemplate", t, 0f, 0f, 5, 10)),
                "_zygoteTemplate", Template(SiblingKit("ZygoteTemplate", t, 0f, 0f, Creatures.Zygote)),
                "_4CellTemplate", Template(SiblingKit("4CellTemplate", t, 0f, 0f, Creatures.FourCell)),
                "_morulaTemplate", Template(SiblingKit("MorulaTemplate", t, 0f, 0f, Creatures.Morula)),
                "_blastocystTemplate", Template(SiblingKit("BlastocystTemplate", t, 0f, 0f, Creatures.Blastocyst)));

            // Room 1, round the player's start: one to eat at once, one the Zygote is too young for.
            NotyKit("Noty", t, 6f, 3f);
            SiblingKit("ZygoteSibling", t, -6f, -3f, Creatures.Zygote);
            // Room 2: a Nooty, an Ubb in the lower corner, Notys round (30, -5) for the Ubb to eat.
            NootyKit("Nooty", t, 26f, 5f);
            UbbKit("Ubb", t, 40f, -8f);
            Spawner<SpawnEnemyRandomInRadius>("NotySpawner", t, 30f, -5f, false, GameTriggers.None, StageState.Morula,
                "_enemyType", Creatures.Noty, "_spawnRadius", 3f, "_spawnOnStart", 2, "_maximumSpawned", 3,
                "_minimumSpawnTime", 2f, "_maximumSpawnTime", 4f);
            // Room 3: two Vobbles, a SlitherSucker on the floor.
            Spawner<SpawnCustomVobblesInPosition>("VobbleSpawner", t, 60f, 0f, false, GameTriggers.None, StageState.Blastocyst,
                "_spawnPositions", new[] { new SpawnCustomVobblesInPosition.VobbleData { position = new Vector3(5f, 5f), minimumBodyParts = 1, maximumBodyParts = 3 },
                    new SpawnCustomVobblesInPosition.VobbleData { position = new Vector3(8f, -6f), minimumBodyParts = 2, maximumBodyParts = 2 } });
            Spawner<SpawnCustomSlithersInPosition>("SlitherSpawner", t, 66f, -11f, false, GameTriggers.None, StageState.Fetus,
                "_spawnPositions", new[] { new SpawnCustomSlithersInPosition.SlitherData { minimumBodyParts = 3, maximumBodyParts = 5, zRotation = 15f } });
            // Room 4: a Gump and a Hasha, a GumpSucker, Ubbles once the MorulaWall breaks.
            GumpKit("Gump", t, 96f, -6f);
            HashaKit("Hasha", t, 90f, 8f);
            Spawner<SpawnEnemiesInPosition>("GumpSuckerSpawner", t, 82f, -8f, false, GameTriggers.None, StageState.Length,
                "_spawnPositions", new[] { new SpawnEnemiesInPosition.EnemyPosition { type = Creatures.GumpS } });
            Spawner<SpawnEnemyInRandomPositions>("UbbleSpawner", t, 90f, 0f, true, GameTriggers.MorulaWall, StageState.Blastocyst,
                "_enemyType", Creatures.Ubble, "_spawnPositions", new[] { new Vector3(-6f, 5f), new Vector3(6f, 5f), new Vector3(0f, -6f) },
                "_spawnOnStart", 2, "_minimumSpawnTime", 3f, "_maximumSpawnTime", 6f);
            // The caves: Orro asleep in room 5, a Bumpa and a zone where Orro sees less in room 6.
            OrroKit("MainOrro", t, 94f, -34f, false);
            BumpaKit("Bumpa", t, 60f, -18f);
            Box("OrroStuckZone", t, 60f, -32f, 8f, 5f, 0, "OrroStuck", true);
            // The nursery's siblings come when the NurseryWall breaks; the Orro to eat waits in room 10.
            Spawner<SpawnEnemiesInPosition>("NurserySpawner", t, 0f, -26f, true, GameTriggers.NurseryWall, StageState.Infant,
                "_spawnPositions", new[] { Sibling(-6f, 4f, Creatures.Zygote), Sibling(-3f, -6f, Creatures.FourCell),
                    Sibling(6f, 6f, Creatures.Morula), Sibling(8f, -5f, Creatures.Blastocyst) });
            OrroKit("EatenOrro", t, -70f, -34f, true);
        }

        static SpawnEnemiesInPosition.EnemyPosition Sibling(float x, float y, Creatures type)
            => new SpawnEnemiesInPosition.EnemyPosition { position = new Vector3(x, y), type = type };

        static T Spawner<T>(string name, Transform parent, float x, float y, bool onEvent, GameTriggers trigger, StageState destroyOn, params object[] fields)
            where T : MonoBehaviour
        {
            T spawner = Add<T>(Make(name, parent, x, y), "_useGameEvent", onEvent, "_triggerEvent", trigger, "_destroyOnState", destroyOn);
            Set(spawner, fields);
            return spawner;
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

        static ParticleSystem Gibs(string name) => Add<ParticleSystem>(Make(name, _gibs));

        static T Action<T>(GameObject go, params object[] fields) where T : Component
        {
            T action = go.GetComponentInChildren<T>();
            Set(action, fields);
            return action;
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

        /// <summary>Nooty: wanders, flees whatever it detects, eaten from FourCell.</summary>
        internal static NootyController NootyKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y);
            Animator animator = Body(go, 0.45f, typeof(FeedCollisionAction));
            Detection(go, 4f);
            return Add<NootyController>(go, "_animator", animator, "_acceleration", 8f, "_maximumVelocity", 3f,
                "_feedSinceState", StageState.FourCell, "_nutrients", 4, "_creatureType", Creatures.Nooty,
                "_creatureFears", Creatures.Ubb | Creatures.Ubble | Creatures.Vobble | Creatures.Gump);
        }

        /// <summary>Ubb: turns and pushes after the small player and Notys, holds what touches it; the relay sits on Body.</summary>
        internal static UbbController UbbKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y, 2f, 2f);
            Animator animator = Body(go, 0.6f, typeof(AttachAnyCollisionAction), typeof(FeedCollisionAction));
            Add<UbbAnimationEvents>(animator.gameObject);
            Detection(go, 5f);
            return Add<UbbController>(go, "_animator", animator, "_ubbGibs", Gibs("UbbGibs"), "_acceleration", 20f, "_maximumVelocity", 180f,
                "_feedSinceState", StageState.Morula, "_nutrients", 10, "_creatureType", Creatures.Ubb,
                "_creatureHunts", Creatures.Zygote | Creatures.FourCell | Creatures.Noty,
                "_creatureFears", Creatures.Morula | Creatures.Blastocyst | Creatures.Vobble);
        }

        /// <summary>Ubble: as the Ubb, hunting the small player, Notys and Nootys, holding anything.</summary>
        internal static UbbleController UbbleKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y, 2f, 2f);
            Animator animator = Body(go, 0.6f, typeof(AttachAnyCollisionAction), typeof(FeedCollisionAction));
            Add<UbbleAnimationEvents>(animator.gameObject);
            Detection(go, 5f);
            return Add<UbbleController>(go, "_animator", animator, "_ubbleGibs", Gibs("UbbleGibs"), "_acceleration", 20f, "_maximumVelocity", 180f,
                "_feedSinceState", StageState.Morula, "_nutrients", 12, "_creatureType", Creatures.Ubble,
                "_creatureHunts", Creatures.Zygote | Creatures.FourCell | Creatures.Noty | Creatures.Nooty);
        }

        /// <summary>Gump: drifts, hurts the player until Blastocyst, then is eaten.</summary>
        internal static GumpController GumpKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y, 0f);
            Animator animator = Body(go, 0.6f, typeof(HitPlayerCollisionAction), typeof(HitVobbleCollisionAction), typeof(FeedCollisionAction));
            Action<HitPlayerCollisionAction>(go, "_damageUntilState", StageState.Blastocyst);
            return Add<GumpController>(go, "_animator", animator, "_gumpGibs", Gibs("GumpGibs"), "_maximumVelocity", 2f,
                "_feedSinceState", StageState.Blastocyst, "_isBig", true, "_nutrients", 20, "_creatureType", Creatures.Gump);
        }

        /// <summary>
        /// GumpSucker: a Gump with two sucker eyes (small SlitherSuckers) and two plain eyes in their
        /// places. Only spawned: placed in the level, AIController.Init would start its eyes twice.
        /// </summary>
        internal static GumpSuckerController GumpSuckerKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y, 0f);
            Body(go, 0.8f, typeof(HitPlayerCollisionAction), typeof(HitVobbleCollisionAction), typeof(FeedCollisionAction));
            Action<HitPlayerCollisionAction>(go, "_damageUntilState", StageState.Blastocyst);
            var eyes = new EnemyController[2];
            var plain = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -0.5f : 0.5f;
                eyes[i] = SlitherKit(i == 0 ? "EyeL" : "EyeR", go.transform, side, 0.7f, 1, 2);
                plain[i] = Sprite(i == 0 ? "PlainEyeL" : "PlainEyeR", go.transform, Art("GumpSucker_Eye", 0.3f, 0.3f), side, 0.7f).transform;
            }
            return Add<GumpSuckerController>(go, "_gumpGibs", Gibs("GumpSuckerGibs"), "_suckerEyes", eyes, "_basicEyes", plain,
                "_playerDetectionRadius", 8f, "_maximumVelocity", 2.5f, "_feedSinceState", StageState.Blastocyst, "_isBig", true,
                "_nutrients", 30, "_creatureType", Creatures.GumpS);
        }

        /// <summary>
        /// Vobble: the head (Sprite/Head, with the body) leads; the controller adds the segments under
        /// Sprite at Init. The Animator and its relay sit on Sprite.
        /// </summary>
        internal static VobbleController VobbleKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Make(name, parent, x, y);
            GameObject sprite = Make("Sprite", go.transform);
            Animator animator = Add<Animator>(sprite);
            Add<VobbleAnimationEvents>(sprite);
            GameObject head = Part("Head", sprite.transform, 0.5f, false,
                typeof(FeedCollisionAction), typeof(GotTouchedCollisionAction), typeof(HitPlayerCollisionAction));
            head.layer = VobbleBodyLayer;
            Add<Rigidbody2D>(head, "gravityScale", 0f, "drag", 1f, "angularDrag", 1f, "mass", 5f);
            Add<SpriteRenderer>(head, "_sprite", Art("Vobble_Head"));
            Action<HitPlayerCollisionAction>(go, "_damageUntilState", StageState.Morula);
            return Add<VobbleController>(go, "_vobbleSprite", sprite.transform, "_animator", animator, "_vobbleGibs", Gibs("VobbleGibs"),
                "_acceleration", 8f, "_maximumVelocity", 4f, "_feedSinceState", StageState.Morula, "_isBig", true, "_nutrients", 20,
                "_creatureType", Creatures.Vobble);
        }

        /// <summary>
        /// SlitherSucker: Sprite holds the head bone and the tail bone (with its tip); the controller
        /// builds the bones between them at Init along the root's up. Target is the moving tip's body.
        /// </summary>
        internal static SlitherSuckerController SlitherKit(string name, Transform parent, float x, float y, int minBones, int maxBones)
        {
            GameObject go = Make(name, parent, x, y);
            GameObject sprite = Make("Sprite", go.transform);
            Animator animator = Add<Animator>(sprite);
            Sprite("Head", sprite.transform, Art("Slither_Head", 0.6f, 0.6f));
            Make("Tip", Sprite("Tail", sprite.transform, Art("Slither_Tail", 0.5f, 0.5f)).transform, 0f, 0.4f);
            GameObject target = Part("Target", go.transform, 0.3f, false, typeof(AttachAnyCollisionAction), typeof(FeedCollisionAction));
            Add<Rigidbody2D>(target, "gravityScale", 0f, "drag", 2f, "angularDrag", 1f);
            return Add<SlitherSuckerController>(go, "_targetPosition", target.transform, "_slitherSuckerSprite", sprite.transform,
                "_animator", animator, "_slitherGibs", Gibs(name + "Gibs"), "_minimumMiddleBodyNumber", minBones, "_maximumMiddleBodyNumber", maxBones,
                "_acceleration", 12f, "_maximumVelocity", 4f, "_feedSinceState", StageState.Blastocyst, "_nutrients", 15, "_creatureType", Creatures.Slither);
        }

        /// <summary>
        /// Orro: Animator and relay on the root; child 0 (Body) holds the head (with the body and the
        /// two chase colliders, off until the chase) and four segments laid out behind it along +x.
        /// The main one hurts the player; the eaten one is food from Fetus.
        /// </summary>
        internal static OrroController OrroKit(string name, Transform parent, float x, float y, bool eaten)
        {
            GameObject go = Make(name, parent, x, y);
            Animator animator = Add<Animator>(go);
            Add<OrroAnimationEvents>(go);
            Transform body = Make("Body", go.transform).transform;
            var parts = new Transform[5];
            for (int i = 0; i < parts.Length; i++)
            {
                Type touch = eaten ? typeof(FeedCollisionAction) : typeof(GotTouchedCollisionAction);
                GameObject part = i > 0 ? Part("Segment" + i, body, 0.7f, false, touch)
                    : Part("Head", body, 0.8f, false, touch, eaten ? typeof(GotTouchedCollisionAction) : typeof(HitPlayerCollisionAction), typeof(OrroStuckCollisionAction));
                part.transform.localPosition = new Vector3(1.5f * i, 0f, 0f);
                Add<SpriteRenderer>(part, "_sprite", Art(i == 0 ? "Orro_Head" : "Orro_Segment", 1.5f, 1.5f));
                parts[i] = part.transform;
            }
            Add<Rigidbody2D>(parts[0].gameObject, "gravityScale", 0f, "drag", 1f, "angularDrag", 1f, "mass", 10f);
            Collider2D Chase(string side, float y)
            {
                Collider2D c = Part(side, parts[0], 1f, true, typeof(HitPlayerCollisionAction)).GetComponent<Collider2D>();
                c.transform.localPosition = new Vector3(0f, y, 0f);
                c.enabled = false;
                return c;
            }
            return Add<OrroController>(go, "_isEaten", eaten, "_orroChunks", Gibs(name + "Chunks"), "_orroBody", parts, "_animator", animator,
                "_chaseUpCollider", Chase("ChaseUp", 2f), "_chaseDownCollider", Chase("ChaseDown", -2f), "_obstacleMask", EnvironmentMask,
                "_acceleration", 10f, "_maximumVelocity", 6f, "_feedSinceState", eaten ? StageState.Fetus : StageState.Length,
                "_isBig", true, "_nutrients", 60, "_creatureType", Creatures.Orro);
        }

        /// <summary>Hasha: walks the way points, hurting the player it meets.</summary>
        internal static HashaController HashaKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y);
            Body(go, 0.5f, typeof(HitPlayerCollisionAction));
            return Add<HashaController>(go, "_acceleration", 6f, "_maximumVelocity", 3f, "_feedSinceState", StageState.Length);
        }

        /// <summary>Bumpa: walks the way points, bumping the player away without harm.</summary>
        internal static BumpaController BumpaKit(string name, Transform parent, float x, float y)
        {
            GameObject go = Root(name, parent, x, y);
            Body(go, 0.6f, typeof(HitPlayerCollisionAction));
            Action<HitPlayerCollisionAction>(go, "_dealDamage", false);
            return Add<BumpaController>(go, "_acceleration", 6f, "_maximumVelocity", 3f, "_feedSinceState", StageState.Length);
        }
    }
}
