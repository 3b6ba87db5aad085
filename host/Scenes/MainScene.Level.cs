// SCN_Main's level (LevelController on Level) and the AI's way points and Orro marks (AIController
// on AI). Rooms are 30 wide and 24 high, 2-thick walls between them with a 6-unit door each:
//   row A (y = 0):    R1 start (0) | FirstWall | R2 (30) | FourCellWall | R3 vobbles (60) | MorulaWall | R4 (90)
//   OrroWall in the floor of R4 (x = 90) leads down to
//   row B (y = -26):  R5 cave (90) | R6 cave (60) | exit | R7 Orro fight walls (30) | NurseryWall |
//                     R8 nursery (0) | ExitNurseryWall | R9 stage 6 (-30) | Stage6OrroWall | R10 orb (-60)
using UnityEngine;
using UnityEngine.Experimental.U2D.IK;
using Variables;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        static LevelController BuildLevel()
        {
            GameObject level = Make("Level");
            Transform rocks = Make("Rocks", level.transform).transform;
            Rock("RowATop", rocks, -17, 12, 107, 14);
            Rock("RowAWest", rocks, -17, -12, -15, 12);
            Rock("East", rocks, 105, -38, 107, 12);
            Rock("MiddleWest", rocks, -77, -14, 87, -12);
            Rock("MiddleEast", rocks, 93, -14, 105, -12);
            Rock("RowBBottom", rocks, -77, -40, 107, -38);
            Rock("RowBWest", rocks, -77, -38, -75, -14, "FleshWall");
            foreach (int x in new[] { 15, 45, 75 }) Divider(rocks, x, 0f, "RockWall");
            foreach (int x in new[] { -45, -15, 15, 45, 75 }) Divider(rocks, x, -26f, x < 15 ? "FleshWall" : "RockWall");

            Transform walls = Make("Walls", level.transform).transform;
            Wall("FirstWall", walls, 15, 0, 2, 6, StageState.Zygote, GameTriggers.FirstWall);
            BreakableWall fourCell = Wall("FourCellWall", walls, 45, 0, 2, 6, StageState.FourCell, GameTriggers.FourCellWall, inside: -3f);
            BreakableWall morula = Wall("MorulaWall", walls, 75, 0, 2, 6, StageState.Morula, GameTriggers.MorulaWall, inside: -3f);
            // Broken at Blastocyst it wakes Orro; it grows back once the player is in the cave.
            Wall("OrroWall", walls, 90, -13, 6, 2, StageState.Blastocyst, GameTriggers.OrroWall, regenerateOn: GameTriggers.EnterOrroCave);
            // The four fight walls share one event, and each raises it when broken (the chase music's parts, Orro's trail).
            for (int i = 0; i < 4; i++)
                Wall("OrroFightWall" + (i + 1), walls, 40 - 6 * i, -26, 1, 24, StageState.Blastocyst, GameTriggers.OrroFightWall);
            BreakableWall nursery = Wall("NurseryWall", walls, 15, -26, 2, 6, StageState.Blastocyst, GameTriggers.NurseryWall, true, 3f);
            BreakableWall exitNursery = Wall("ExitNurseryWall", walls, -15, -26, 2, 6, StageState.Fetus, GameTriggers.ExitNurseryWall, true, 3f);
            BreakableWall stage6Wall = Wall("Stage6OrroWall", walls, -45, -26, 2, 6, StageState.Length, fleshy: true);

            Transform events = Make("Events", level.transform).transform;
            EventZone("EnterOrroCave", events, 90, -17, 6, 4, GameTriggers.EnterOrroCave);
            EventZone("ExitOrroCave", events, 45.5f, -26, 3, 6, GameTriggers.ExitOrroCave);
            EventZone("ReachedNursery", events, 2, -26, 4, 24, GameTriggers.ReachedNursery);

            Transform tutorials = Make("Tutorials", level.transform).transform;
            SpriteRenderer move = Sprite("TutorialMove", tutorials, Art("Tutorial_Move", 6f, 2f), 0f, -5f);
            SpriteRenderer dash = Sprite("TutorialDash", tutorials, Art("Tutorial_Dash", 6f, 2f), 0f, 5f);
            move.gameObject.SetActive(false);
            dash.gameObject.SetActive(false);

            GameObject dressing = Make("Stage6SetDressing", level.transform, -30f, -26f);
            Sprite("Veins", dressing.transform, Art("Stage6_Veins", 28f, 22f));
            Sprite("Membrane", dressing.transform, Art("Stage6_Membrane", 4f, 24f), -14f, 0f);
            dressing.SetActive(false);

            return Add<LevelController>(level, "_worldCenter", new Vector3(15f, -13f, 0f), "_worldSize", new Vector2(200f, 70f),
                "_nodeRadius", 1f, "_environmentMask", EnvironmentMask,
                "_Stage6SetDressing", dressing, "_orroWallForStage6", stage6Wall,
                "_regenerativeWalls", new[] { fourCell, morula, nursery, exitNursery }, "_tutorials", new[] { move, dash });
        }

        /// <summary>A wall between two rooms at x, with a 6-unit door at the row's centre y.</summary>
        static void Divider(Transform parent, float x, float y, string tag)
        {
            Rock($"Divider{x}_{y}N", parent, x - 1, y + 3, x + 1, y + 12, tag);
            Rock($"Divider{x}_{y}S", parent, x - 1, y - 12, x + 1, y - 3, tag);
        }

        /// <summary>
        /// A breakable wall, tagged Destroyable on the environment layer: art, signals shown at its
        /// stage, particles shown when broken. With `inside` (the x offset of the side the player
        /// comes from) it regrows once the player has left both sides, locked if left outward.
        /// </summary>
        internal static BreakableWall Wall(string name, Transform parent, float x, float y, float w, float h, StageState breakSince,
            GameTriggers onBreak = GameTriggers.None, bool fleshy = false, float inside = 0f, GameTriggers regenerateOn = GameTriggers.None)
        {
            GameObject go = Box(name, parent, x, y, w, h, EnvironmentLayer, "Destroyable", false);
            string kind = fleshy ? "Flesh" : "Rock";
            GameObject art = Make("Art", go.transform);
            Sprite("Sprite", art.transform, Art("Wall_" + kind, w, h));
            GameObject signals = Make("Signals", go.transform);
            GameObject signal = Sprite("Signal", signals.transform, Art("Wall_Signal")).gameObject;
            signal.SetActive(false);
            GameObject particles = Make("Particles", go.transform);
            Add<ParticleSystem>(particles);
            particles.SetActive(false);

            GameObject locked = null;
            WallProximityHandler handler = null;
            if (inside != 0f)
            {
                locked = Make("ArtLocked", go.transform);
                Sprite("Sprite", locked.transform, Art("Wall_" + kind + "_Locked", w, h));
                locked.SetActive(false);
                handler = Add<WallProximityHandler>(Make("Proximity", go.transform));
                foreach (bool isInside in new[] { true, false })
                {
                    GameObject zone = Box(isInside ? "Inside" : "Outside", handler.transform, isInside ? inside : -inside, 0f, 6f, h, 0, "Untagged", true);
                    Add<WallProximityDetector>(zone, "_proximityHandler", handler, "_isInternal", isInside);
                }
            }
            return Add<BreakableWall>(go, "_isFleshyWall", fleshy, "_wallArt", art, "_wallCollider", go.GetComponent<BoxCollider2D>(),
                "_wallArtExternalChange", locked, "_wallParticles", particles, "_proximityHandler", handler,
                "_wallSignalHolder", signals, "_wallSignals", new[] { signal }, "_breakSinceState", breakSince,
                "_eventToTrigger", onBreak, "_triggerEventOnce", onBreak != GameTriggers.OrroFightWall, "_startDisabled", false, "_regenerateEvent", regenerateOn);
        }

        internal static GameEventTrigger EventZone(string name, Transform parent, float x, float y, float w, float h, GameTriggers trigger)
            => Add<GameEventTrigger>(Box(name, parent, x, y, w, h, 0, "Untagged", true), "_doOnce", true, "_eventToTrigger", trigger);

        // ---- AI: the IK manager, way points by set, Orro's marks; creatures arrive under AI later ----
        static AIController BuildAI()
        {
            GameObject ai = Make("AI");
            Add<IKManager2D>(ai);
            Transform points = Make("WayPoints", ai.transform).transform;
            Ring(points, "Zone1", WayPointIDs.None, 30, 0);
            Ring(points, "Stage2", WayPointIDs.Stage2, 60, 0);
            Ring(points, "Stage3", WayPointIDs.Stage3, 90, 0);
            Ring(points, "Stage4", WayPointIDs.Stage4, 60, -26);
            Ring(points, "Stage6", WayPointIDs.Stage3, -60, -26);
            WayPoints(points, "OrroChase", WayPointIDs.OrroChase, false,
                new(98, -18), new(90, -30), new(80, -26), new(70, -20), new(60, -32), new(50, -26));

            Transform orro = Make("Orro", ai.transform).transform;
            return Add<AIController>(ai,
                "_orroChaseTransform", Make("ChaseStart", orro, 100f, -18f).transform,
                "_orroStage4Transform", Make("Stage4Spawn", orro, 60f, -26f).transform,
                "_orroStage6Transform", Make("Stage6Spawn", orro, -60f, -26f).transform,
                "_orroWall_1_2_3_Trailransform", Make("Wall123Trail", orro, 37f, -32f).transform,
                "_orroWall4Trailransform", Make("Wall4Trail", orro, 25f, -32f).transform,
                "_obstacleMask", EnvironmentMask, "_fleeingWallDetection", 2f, "_fleeingAngles", new[] { 30f, 60f, 90f });
        }

        /// <summary>Four way points round a room centre, each linked to the two beside it.</summary>
        static void Ring(Transform parent, string name, WayPointIDs id, float x, float y)
            => WayPoints(parent, name, id, true, new(x + 8, y), new(x, y + 8), new(x - 8, y), new(x, y - 8));

        internal static AIWayPoint[] WayPoints(Transform parent, string name, WayPointIDs id, bool loop, params Vector2[] at)
        {
            Transform group = Make(name, parent).transform;
            var points = new AIWayPoint[at.Length];
            for (int i = 0; i < at.Length; i++)
                points[i] = Add<AIWayPoint>(Make("WP" + i, group, at[i].x, at[i].y), "wayPointID", id);
            for (int i = 0; i < at.Length; i++)
            {
                // A route (not a loop) leads one way: its last point has no neighbour, which ends Orro's chase.
                var next = new System.Collections.Generic.List<AIWayPoint>();
                if (loop) next.Add(points[(i + at.Length - 1) % at.Length]);
                if (loop || i < at.Length - 1) next.Add(points[(i + 1) % at.Length]);
                points[i].neighbours = next.ToArray();
            }
            return points;
        }
    }
}
