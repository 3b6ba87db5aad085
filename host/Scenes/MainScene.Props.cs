// SCN_Main's props (root `Props`, along y = -20 right of the level): the scaredy worms, a bouncing
// bulb, two animators with offsets, the cinematic Orro, an inverted light-circle edge, the switch to
// the ending, a bubble wall and a wall's proximity zones. Clip, UI and timeline events reach them by
// `send`; sounds go through GameManager.instance and the player is found by its tag, so nothing here
// needs a reference to the rest of the scene.
using System.Runtime.CompilerServices;
using UnityEngine;
using static Host.Scenes.SceneBuilder;

[assembly: InternalsVisibleTo("Tests")]

namespace Host.Scenes
{
    public static partial class MainScene
    {
        static partial void AddProps() => BuildProps();

        internal static void BuildProps()
        {
            Transform props = Make("Props").transform;

            GameObject worms = Make("WormPanic", props, 40f, -20f);
            Animator wormAnimator = Add<Animator>(worms);
            wormAnimator.SetBool("Calm", true);
            CircleCollider2D trigger = Add<CircleCollider2D>(worms);
            trigger.isTrigger = true;
            trigger.radius = 1.5f;
            Add<WormPanic>(worms, "myAnimationController", wormAnimator, "_useRadius", true);

            GameObject bulb = Make("BulbBounce", props, 43f, -20f);
            Add<Animator>(bulb);
            Add<AnimationSoundEvent>(bulb);

            GameObject offset = Make("AnimationOffset", props, 46f, -20f);
            Add<Animator>(offset);
            Add<AnimationOffset>(offset);

            GameObject legacy = Make("LegacyAnimationOffset", props, 48f, -20f);
            Add<LegacyAnimationOffset>(legacy, "legacyAnimation", Add<Animation>(legacy));

            GameObject orro = Make("CinematicOrro", props, 50f, -20f);
            Add<Animator>(orro);
            Add<SpriteRenderer>(Make("OrroHead", orro.transform, 0.5f, 0f));
            Add<SpriteRenderer>(Make("OrroBody", orro.transform, -0.5f, 0f));
            Add<CinematicOrroAnimationEvent>(orro, "StencilMaterial", Resources.Load<Material>("StencilBasicSprite"));

            GameObject edges = Make("LightCircleEdges", props, 53f, -20f);
            Add<EdgeCollider2D>(edges);
            Add<InitInverted2DEdges>(edges, "NumEdges", 16);

            Add<SceneSwitch>(Make("SceneSwitch", props, 55f, -20f), "SceneName", "EndingScene");

            // The bubble prefab waits under an inactive holder; its copies are active scene roots.
            GameObject prefabs = Make("PropPrefabs", props, 0f, 0f);
            GameObject bubble = Make("WallBubble", prefabs.transform);
            Add<SpriteRenderer>(bubble);
            Add<CircleCollider2D>(bubble).radius = 0.45f;
            prefabs.SetActive(false);
            Add<WallProto>(Make("WallProto", props, 57f, -20f), "bubble", bubble, "endPosition", new Vector3(0f, 4.5f, 0f), "width", 2);

            GameObject proximity = Make("WallProximity", props, 63f, -20f);
            WallProximityHandler handler = Add<WallProximityHandler>(proximity);
            foreach ((string name, float x, bool inside) in new[] { ("InternalZone", -1.5f, true), ("ExternalZone", 1.5f, false) })
            {
                GameObject zone = Make(name, proximity.transform, x, 0f);
                BoxCollider2D area = Add<BoxCollider2D>(zone);
                area.isTrigger = true;
                area.size = new Vector2(3f, 3f);
                Add<WallProximityDetector>(zone, "_proximityHandler", handler, "_isInternal", inside);
            }
        }
    }
}
