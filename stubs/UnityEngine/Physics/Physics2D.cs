// Stand-in for Unity's Physics2D: the physics step (moving bodies, contacts with their messages and
// push-out, joints), raycasts and circle overlaps, and the pair and layer ignores.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        sealed class Contact
        {
            public Collider2D A, B;
            public bool Trigger;
            public Vector2 Point, Normal; // Normal points from A towards B.
            public (Collider2D, Collider2D, bool) Key => (A, B, Trigger);
        }

        static readonly HashSet<(Collider2D, Collider2D)> IgnoredPairs = new HashSet<(Collider2D, Collider2D)>();
        static readonly int[] IgnoredLayers = new int[32];
        static List<Contact> _contacts = new List<Contact>();
        /// <summary>Colliders this close count as touching, so a body pushed out onto a surface stays in contact.</summary>
        const float ContactOffset = 0.01f;

        /// <summary>
        /// The value is fixed and internal. Unity's Physics2D.gravity is public and can be set.
        /// </summary>
        internal static readonly Vector2 Gravity = new Vector2(0f, -9.81f);

        /// <summary>Forgets contacts and ignores (a fresh player).</summary>
        internal static void Reset()
        {
            IgnoredPairs.Clear();
            System.Array.Clear(IgnoredLayers, 0, 32);
            _contacts.Clear();
        }

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore) { IgnoredPairs.Add((a, b)); IgnoredPairs.Add((b, a)); }
            else { IgnoredPairs.Remove((a, b)); IgnoredPairs.Remove((b, a)); }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { IgnoredLayers[layer1] |= 1 << layer2; IgnoredLayers[layer2] |= 1 << layer1; }
            else { IgnoredLayers[layer1] &= ~(1 << layer2); IgnoredLayers[layer2] &= ~(1 << layer1); }
        }

        /// <summary>The live components of a type on active objects in the mask (enabled ones, for behaviours), in object order.</summary>
        static List<T> Live<T>(int layerMask = -1) where T : Component
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.ComponentList)
                    if (c is T t && !c._destroyed && (!(c is Behaviour b) || b.enabled)) found.Add(t);
            }
            return found;
        }

        #region Queries

        /// <summary>The nearest collider (triggers too) along the ray; a default hit with a null collider when none.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            // The default layerMask of -1 includes every layer, and OverlapCircle below has the
            // same default. Unity's default for both is DefaultRaycastLayers, which leaves out the
            // Ignore Raycast layer.
            var best = new RaycastHit2D();
            Vector2 d = direction.normalized;
            if (d.sqrMagnitude == 0f) return best;
            foreach (Collider2D col in Live<Collider2D>(layerMask))
                foreach (Shape s in col.WorldShapes())
                {
                    if (!s.Raycast(origin, d, distance, out float t, out Vector2 n) || (best.collider != null && t >= best.distance)) continue;
                    best = new RaycastHit2D { collider = col, point = origin + d * t, normal = n, distance = t };
                }
            return best;
        }

        /// <summary>The first collider (triggers too) that overlaps the circle, or null.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1)
        {
            var circle = new Shape(new[] { point }, radius);
            foreach (Collider2D col in Live<Collider2D>(layerMask))
                foreach (Shape s in col.WorldShapes())
                    if (circle.Overlaps(s, 0f, out _, out _, out _)) return col;
            return null;
        }

        #endregion

        #region Step

        /// <summary>One physics step, run by the frame loop after each round of FixedUpdate.</summary>
        internal static void Step()
        {
            foreach (Rigidbody2D body in Live<Rigidbody2D>()) body.Integrate(Time.fixedDeltaTime);

            List<Collider2D> colliders = Live<Collider2D>();
            var bodies = colliders.ConvertAll(c => c.attachedRigidbody);
            var shapes = new Shape[colliders.Count][];
            Shape[] ShapesOf(int k) => shapes[k] ??= colliders[k].WorldShapes();

            var now = new List<Contact>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j]
                        || !Deepest(ShapesOf(i), ShapesOf(j), out Vector2 normal, out float depth, out Vector2 point)
                        || IgnoredPairs.Contains((a, b)) || (IgnoredLayers[a.gameObject.layer & 31] & (1 << b.gameObject.layer)) != 0) continue;
                    // Each collider pair gets a single contact point here, where Unity can report
                    // two for one pair.
                    var contact = new Contact { A = a, B = b, Trigger = a.isTrigger || b.isTrigger, Point = point, Normal = normal };
                    now.Add(contact);
                    if (!contact.Trigger && PushApart(bodies[i], bodies[j], normal, depth)) System.Array.Clear(shapes, 0, shapes.Length);
                }

            var before = new HashSet<(Collider2D, Collider2D, bool)>();
            foreach (Contact c in _contacts) before.Add(c.Key);
            var after = new HashSet<(Collider2D, Collider2D, bool)>();
            foreach (Contact c in now) after.Add(c.Key);
            List<Contact> previous = _contacts;
            _contacts = now;
            foreach (Contact c in previous) if (!after.Contains(c.Key)) Send(c, "Exit");
            foreach (Contact c in now) Send(c, before.Contains(c.Key) ? "Stay" : "Enter");

            foreach (FixedJoint2D joint in Live<FixedJoint2D>()) joint.Hold();
        }

        static bool Deepest(Shape[] a, Shape[] b, out Vector2 normal, out float depth, out Vector2 point)
        {
            bool any = false;
            normal = point = Vector2.zero;
            depth = 0f;
            foreach (Shape sa in a)
                foreach (Shape sb in b)
                {
                    if (!sa.Overlaps(sb, ContactOffset, out Vector2 n, out float d, out Vector2 p) || (any && d <= depth)) continue;
                    any = true;
                    normal = n;
                    depth = d;
                    point = p;
                }
            return any;
        }

        /// <summary>Moves dynamic bodies apart along the normal (from a to b), sharing by inverse mass, and stops their approach.</summary>
        static bool PushApart(Rigidbody2D a, Rigidbody2D b, Vector2 normal, float depth)
        {
            float ia = a == null ? 0f : a.InverseMass, ib = b == null ? 0f : b.InverseMass, sum = ia + ib;
            if (sum == 0f || depth <= 0f) return false;
            if (a != null) a.transform.position -= (Vector3)(normal * (depth * ia / sum));
            if (b != null) b.transform.position += (Vector3)(normal * (depth * ib / sum));
            // Only the approach along the normal is removed. There is no friction or bounciness
            // here, unlike Unity, where a collision also applies the friction and bounciness of
            // physics materials.
            float closing = Vector2.Dot((a == null ? Vector2.zero : a.velocity) - (b == null ? Vector2.zero : b.velocity), normal);
            if (closing <= 0f) return true;
            if (a != null) a.velocity -= normal * (closing * ia / sum);
            if (b != null) b.velocity += normal * (closing * ib / sum);
            return true;
        }

        static void Send(Contact c, string phase)
        {
            if (c.Trigger)
            {
                Deliver(c.A, "OnTrigger" + phase + "2D", c.B);
                Deliver(c.B, "OnTrigger" + phase + "2D", c.A);
                return;
            }
            Deliver(c.A, "OnCollision" + phase + "2D", Collision(c.B, -c.Normal, c, phase));
            Deliver(c.B, "OnCollision" + phase + "2D", Collision(c.A, c.Normal, c, phase));
        }

        static Collision2D Collision(Collider2D other, Vector2 normal, Contact c, string phase) => new Collision2D
        {
            collider = other,
            rigidbody = other.attachedRigidbody,
            contacts = phase == "Exit" ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = c.Point, normal = normal } },
        };

        /// <summary>To the collider's object, and to its body's object where that is another one.</summary>
        static void Deliver(Collider2D self, string message, object arg)
        {
            Messages.Send(self.gameObject, message, arg);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Messages.Send(body.gameObject, message, arg);
        }

        #endregion
    }
}
