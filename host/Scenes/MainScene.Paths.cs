// SCN_Main's inner walls and trigger zone (under Level/Inner) for the pathfinding, flee and collision
// routing jobs. In room R2 (x 15..45, y -12..12): InnerWall (x 23.5..24.5, y 4.5..12) hangs from the
// ceiling, so a path from (22,7) to (28,7) goes round its foot; CageWest and CageTop close the
// room's south-east corner into a walled-in spot (x 36.5..44, y -12..-5.5). OrroStuckZone is a trigger
// tagged OrroStuck (neither player nor creature) beside the Orro fight walls in R7.
using UnityEngine;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        static void BuildPaths()
        {
            Transform inner = Make("Inner", Level.transform).transform;
            Rock("InnerWall", inner, 23.5f, 4.5f, 24.5f, 12);
            Rock("CageWest", inner, 35.5f, -12, 36.5f, -4.5f);
            Rock("CageTop", inner, 36.5f, -5.5f, 44, -4.5f);
            Box("OrroStuckZone", inner, 42, -30, 2, 4, 0, "OrroStuck", true);
        }
    }
}
