using System.Collections.Generic;
using Host.Scenes;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>SCN_Main's jobs that rest on the physics: pathfinding, flee direction, collision routing.</summary>
    public class PhysicsJobTests
    {
        static Vector3 Step(Vector2 from, Vector2 to, out bool foundPath, out bool foundTarget, out Vector3 closest)
            => GameManager.instance.GetBestPointFromTo(from, to, 0, out foundPath, out foundTarget, out closest);

        [Fact]
        public void PathsGoRoundWallsAndStopNearestAWalledInTarget()
        {
            Variables.GameStats.CheckpointID = -1;
            using var host = new TestHost("SCN_Main");

            // InnerWall hangs from R2's ceiling between (22,7) and (28,7): the first step goes down.
            Assert.Equal(new Vector3(22f, 5f, 0f), Step(new(22, 7), new(28, 7), out bool foundPath, out bool foundTarget, out _));
            Assert.True(foundPath && foundTarget);

            // The cage in R2's south-east corner: the search ends at the reachable node nearest the target.
            Step(new(30, -1), new(42, -7), out foundPath, out foundTarget, out Vector3 closest);
            Assert.True(foundPath);
            Assert.False(foundTarget);
            Assert.Equal(new Vector3(42f, -3f, 0f), closest);

            // R1 is closed by FirstWall, whose nodes are handed to it and freed when it breaks.
            BreakableWall first = Engine.Find("Level/Walls/FirstWall").GetComponent<BreakableWall>();
            Assert.NotEmpty(SceneBuilder.Get<List<Node>>(first, "_collidingNodes"));
            Step(new(0, 1), new(28, 1), out _, out foundTarget, out _);
            Assert.False(foundTarget);
            host.Run("send Level/Walls/FirstWall TryBreakWall Zygote");
            Step(new(0, 1), new(28, 1), out _, out foundTarget, out _);
            Assert.True(foundTarget);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void FleeingTurnsByTheFirstClearAngleThenTheOtherSideThenGoesStraight()
        {
            Variables.GameStats.CheckpointID = -1;
            using var host = new TestHost("SCN_Main");
            float side = 1f;
            Vector2 Escape(float x, float y, Vector2 away) => MainScene.AI.GetEscapeDirection(new Vector2(x, y), away, ref side);

            // Before FourCellWall the 30-degree ray hits it and the 60-degree one is clear.
            Assert.True(Escape(42.5f, 0f, Vector2.right) == (Vector2)(Quaternion.Euler(0, 0, 60f) * Vector2.right));
            Assert.Equal(1f, side);
            // Under R2's ceiling, by its east wall: every left turn is blocked, so it turns right.
            Assert.True(Escape(42.5f, 11f, Vector2.right) == (Vector2)(Quaternion.Euler(0, 0, -60f) * Vector2.right));
            Assert.Equal(-1f, side);
            // Facing into the corner every ray is blocked: the straight direction, and the side flipped.
            Assert.True(Escape(43f, 11f, new Vector2(1f, 1f)) == new Vector2(1f, 1f));
            Assert.Equal(1f, side);
        }
    }
}
