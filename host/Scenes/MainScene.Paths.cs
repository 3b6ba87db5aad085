// SCN_Main's inner walls (under Level/Inner) for the pathfinding and flee jobs, in room R2 (x 15..45,
// y -12..12): InnerWall (x 23.5..24.5, y 4.5..12) hangs from the ceiling, so a path from (22,7) to
// (28,7) goes round its foot; CageWest and CageBottom close the room's north-east corner into a
// walled-in spot (x 36.5..44, y 5.5..12). The trigger zone the collision jobs use is AI/OrroStuckZone.
using UnityEngine;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        static void BuildPaths()
        {
            Transform inner = SceneBuilder.Make("Inner", Level.transform).transform;
            Rock("InnerWall", inner, 23.5f, 4.5f, 24.5f, 12);
            Rock("CageWest", inner, 35.5f, 4.5f, 36.5f, 12);
            Rock("CageBottom", inner, 36.5f, 4.5f, 44, 5.5f);
        }
    }
}
