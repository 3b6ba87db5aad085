using System.Collections.Generic;
using Host.Scenes;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>Records what a creature's collision controller hands its actions.</summary>
    public class RoutingProbe : CollisionAction
    {
        public readonly List<string> Got = new List<string>();
        static string Of(Component c) => c.transform.parent.name + "/" + c.name;
        void Note(string what) { if (!what.Contains("stay") || !Got.Contains(what)) Got.Add(what); }
        public override void CommitPlayerEnterAction(PlayerReceptor p) => Note("player enter");
        public override void CommitPlayerStayAction(PlayerReceptor p) => Note("player stay");
        public override void CommitPlayerExitAction(PlayerReceptor p) => Note("player exit");
        public override void CommitEnemyEnterAction(CollisionController c) => Note("enemy enter " + Of(c));
        public override void CommitEnemyEnterTriggerAction(CollisionController c) => Note("enemy trigger enter " + Of(c));
        public override void CommitEnemyStayTriggerAction(CollisionController c) => Note("enemy trigger stay " + Of(c));
        public override void CommitEnemyExitTriggerAction(CollisionController c) => Note("enemy trigger exit " + Of(c));
        public override void CommitExtraEnterAction(string tag) => Note("extra enter " + tag);
        public override void CommitExtraExitAction(string tag) => Note("extra exit " + tag);
    }

    /// <summary>SCN_Main's jobs that rest on the physics: pathfinding, flee direction, collision routing.</summary>
    public class PhysicsJobTests
    {
        static PhysicsJobTests()
        {
            // SCN_Main with probes beside the Noty's actions, there before AIController hands them out.
            SceneManager.Register("SCN_Main+Probes", () =>
            {
                MainScene.Build();
                Engine.Find("AI/Noty/Detection").AddComponent<RoutingProbe>();
                Engine.Find("AI/Noty/Body").AddComponent<RoutingProbe>();
            });
        }

        static Vector3 Step(Vector2 from, Vector2 to, out bool foundPath, out bool foundTarget, out Vector3 closest)
            => GameManager.instance.GetBestPointFromTo(from, to, 0, out foundPath, out foundTarget, out closest);

        [Fact]
        public void PathsGoRoundWallsAndStopNearestAWalledInTarget()
        {
            using var host = new TestHost("SCN_Main");

            // InnerWall hangs from R2's ceiling between (22,7) and (28,7): the first step goes down.
            Assert.Equal(new Vector3(22f, 5f, 0f), Step(new(22, 7), new(28, 7), out bool foundPath, out bool foundTarget, out _));
            Assert.True(foundPath && foundTarget);

            // The cage in R2's north-east corner: the search ends at the reachable node nearest the target.
            Step(new(30, -1), new(42, 7), out foundPath, out foundTarget, out Vector3 closest);
            Assert.True(foundPath);
            Assert.False(foundTarget);
            Assert.Equal(new Vector3(42f, 3f, 0f), closest);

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
            using var host = new TestHost("SCN_Main");
            float side = 1f;
            Vector2 Escape(float x, float y, Vector2 away) => MainScene.AI.GetEscapeDirection(new Vector2(x, y), away, ref side);

            // Before FourCellWall the 30-degree ray hits it and the 60-degree one is clear.
            Assert.True(Escape(42.5f, 0f, Vector2.right) == (Vector2)(Quaternion.Euler(0, 0, 60f) * Vector2.right));
            Assert.Equal(1f, side);
            // In the cage's corner, under R2's ceiling by its east wall: every left turn is blocked, so it turns right.
            Assert.True(Escape(42.5f, 11f, Vector2.right) == (Vector2)(Quaternion.Euler(0, 0, -60f) * Vector2.right));
            Assert.Equal(-1f, side);
            // Facing into the corner every ray is blocked: the straight direction, and the side flipped.
            Assert.True(Escape(43f, 11f, new Vector2(1f, 1f)) == new Vector2(1f, 1f));
            Assert.Equal(1f, side);
        }

        static void Put(Component c, float x, float y)
        {
            c.transform.position = new Vector3(x, y, 0f);
            c.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }

        [Fact]
        public void CollisionsReachTheCreaturesActionsByWhatTheOtherSideIs()
        {
            using var host = new TestHost("SCN_Main+Probes");
            NotyController noty = Engine.Find("AI/Noty").GetComponent<NotyController>();
            SiblingsController sibling = Engine.Find("AI/ZygoteSibling").GetComponent<SiblingsController>();
            List<string> sees = Engine.Find("AI/Noty/Detection").GetComponent<RoutingProbe>().Got;
            List<string> body = Engine.Find("AI/Noty/Body").GetComponent<RoutingProbe>().Got;

            // The player's receptor comes within the Noty's sight (its own body by its tag): the Noty flees.
            Put(MainScene.Player, 4f, 3f);
            host.Run("step 6");
            Assert.Equal(new[] { "extra enter Player", "player enter", "player stay" }, sees);
            Assert.True(noty.GetComponent<Rigidbody2D>().velocity.x > 0.5f);
            Put(MainScene.Player, -10f, 8f);
            host.Run("step 2");
            Assert.Equal(new[] { "extra exit Player", "player exit" }, sees.GetRange(3, 2));

            // A sibling's parts in sight, then its body against the Noty's, then gone.
            sees.Clear();
            Put(sibling, noty.transform.position.x - 2.5f, noty.transform.position.y);
            host.Run("step 3");
            Assert.Equal(new[] { "enemy trigger enter ZygoteSibling/Body", "enemy trigger enter ZygoteSibling/Detection",
                "enemy trigger stay ZygoteSibling/Body", "enemy trigger stay ZygoteSibling/Detection" }, sees);
            Assert.Empty(body.FindAll(s => s.StartsWith("enemy enter")));
            Put(sibling, noty.transform.position.x - 0.7f, noty.transform.position.y);
            host.Run("step 2");
            Assert.Contains("enemy enter ZygoteSibling/Body", body);
            Put(sibling, -6f, -3f);
            host.Run("step 2");
            Assert.Equal(new[] { "enemy trigger exit ZygoteSibling/Body", "enemy trigger exit ZygoteSibling/Detection" }, sees.GetRange(sees.Count - 2, 2));

            // A zone with neither a receptor nor a controller: by its tag.
            sees.Clear();
            Transform zone = Engine.Find("AI/OrroStuckZone").transform;
            Put(noty, zone.position.x, zone.position.y);
            host.Run("step 2");
            Put(noty, 6f, 3f);
            host.Run("step 2");
            Assert.Equal(new[] { "extra enter OrroStuck", "extra exit OrroStuck" }, sees);

            // On the Dead layer the sibling's parts start nothing.
            sees.Clear();
            body.Clear();
            foreach (Collider2D part in sibling.GetComponentsInChildren<Collider2D>()) part.gameObject.layer = MainScene.DeadLayer;
            Put(sibling, 6.5f, 3f);
            host.Run("step 3");
            Assert.Empty(sees);
            Assert.Empty(body);
            Assert.Empty(host.Errors);
        }
    }
}
