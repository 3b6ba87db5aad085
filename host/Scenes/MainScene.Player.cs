// SCN_Main's parts for the player's own jobs: the ending orb in the last room (R10, behind the
// Stage6OrroWall that goes at Fetus); touching it starts the ending.
using UnityEngine;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        static void BuildEnding()
        {
            GameObject orb = Make("EndingOrb", Level.transform, -72f, -26f);
            Add<SpriteRenderer>(orb, "_sprite", Art("Ending_Orb", 2f, 2f));
            Add<CircleCollider2D>(orb, "radius", 1f, "isTrigger", true);
            Add<GameEndOnTrigger>(orb);
        }
    }
}
