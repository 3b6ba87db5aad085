using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>Records the physics messages its object gets.</summary>
    public class PhysicsProbe : MonoBehaviour
    {
        public readonly List<string> Got = new List<string>();
        public Collision2D LastHit;
        void OnTriggerEnter2D(Collider2D c) => Got.Add("trigger enter " + c.name);
        void OnTriggerStay2D(Collider2D c) { if (!Got.Contains("trigger stay " + c.name)) Got.Add("trigger stay " + c.name); }
        void OnTriggerExit2D(Collider2D c) => Got.Add("trigger exit " + c.name);
        void OnCollisionEnter2D(Collision2D c) { Got.Add("collision enter " + c.collider.name); LastHit = c; }
        void OnCollisionExit2D(Collision2D c) => Got.Add("collision exit " + c.collider.name);
        void OnJointBreak2D(Joint2D j) => Got.Add("joint break");
    }

    public class PhysicsTests
    {
        static T Make<T>(string name, float x, float y) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, y, 0f);
            return go.AddComponent<T>();
        }

        static void Steps(int frames) { for (int i = 0; i < frames; i++) Engine.Step(); }

        static void Near(Vector2 expected, Vector2 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

        [Fact]
        public void BallPassesATriggerStopsAtAWallAndPassesItOnAnIgnoredLayer()
        {
            Engine.Reset();
            Make<BoxCollider2D>("Zone", -1f, 0f).isTrigger = true;
            var wall = Make<BoxCollider2D>("Wall", 2f, 0f);
            wall.size = new Vector2(1f, 4f);
            var wallProbe = wall.gameObject.AddComponent<PhysicsProbe>();
            var ball = Make<Rigidbody2D>("Ball", -3f, 0f);
            ball.gravityScale = 0f;
            ball.velocity = new Vector2(6f, 0f);
            ball.gameObject.AddComponent<CircleCollider2D>();
            var probe = ball.gameObject.AddComponent<PhysicsProbe>();

            Steps(60);
            Assert.Equal(new[] { "trigger enter Zone", "trigger stay Zone", "trigger exit Zone", "collision enter Wall" }, probe.Got);
            Near(new Vector2(-1f, 0f), probe.LastHit.contacts[0].normal);
            Near(new Vector2(1f, 0f), wallProbe.LastHit.contacts[0].normal);
            Assert.Equal(ball.gameObject, wallProbe.LastHit.gameObject);
            Assert.True(ball.position.x <= 1.0001f && ball.position.x > 0.9f, "pushed out to the wall's face");
            Assert.Equal(0f, ball.velocity.x, 3);

            ball.gameObject.layer = 9;
            Physics2D.IgnoreLayerCollision(9, 0);
            ball.velocity = new Vector2(6f, 0f);
            Steps(60);
            Assert.Equal("collision exit Wall", probe.Got[4]);
            Assert.True(ball.position.x > 5f);
        }

        [Fact]
        public void QueriesHitTheNearestColliderInTheMaskAndTheJointHoldsUntilPulledHard()
        {
            Engine.Reset();
            Make<BoxCollider2D>("Wall", 5f, 0f).size = new Vector2(2f, 2f);
            var zone = Make<CircleCollider2D>("Zone", 0f, 5f);
            zone.isTrigger = true;
            zone.gameObject.layer = 3;
            Make<EdgeCollider2D>("Floor", 0f, -3f);

            RaycastHit2D hit = Physics2D.Raycast(Vector2.zero, Vector2.right, 10f, -1);
            Assert.Equal("Wall", hit.collider.name);
            Near(new Vector2(4f, 0f), hit.point);
            Near(new Vector2(-1f, 0f), hit.normal);
            Assert.Null(Physics2D.Raycast(Vector2.zero, Vector2.right, 10f, 1 << 3).collider);
            Assert.Equal(4.5f, Physics2D.Raycast(Vector2.zero, Vector2.up, 10f, 1 << 3).distance, 3);
            Near(new Vector2(0f, 1f), Physics2D.Raycast(Vector2.zero, Vector2.down, 10f).normal);
            Assert.Equal("Wall", Physics2D.OverlapCircle(new Vector2(3.5f, 0f), 0.6f, 1).name);
            Assert.Null(Physics2D.OverlapCircle(new Vector2(3f, 0f), 0.5f, -1));

            var holder = Make<Rigidbody2D>("Holder", 0f, 10f);
            var held = Make<Rigidbody2D>("Held", 1f, 10f);
            holder.gravityScale = held.gravityScale = 0f;
            var probe = holder.gameObject.AddComponent<PhysicsProbe>();
            var joint = holder.gameObject.AddComponent<FixedJoint2D>();
            joint.connectedBody = held;
            holder.velocity = new Vector2(0f, 1f);
            Steps(30);
            Near(new Vector2(1f, 0f), held.position - holder.position);
            Near(holder.velocity, held.velocity);

            joint.breakForce = 10f;
            held.velocity = new Vector2(5f, 0f);
            Steps(2);
            Assert.True(joint == null);
            Assert.Equal(new[] { "joint break" }, probe.Got);
            Steps(30);
            Assert.True(held.position.x > 2f);
        }
    }
}
