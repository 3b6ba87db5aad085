// Stand-in for Unity's 2D colliders (circle, box, edge) and the contact and hit records they give;
// each collider hands the physics its shape in world space, transform and scale applied.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>The body on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>The convex pieces of this collider in world space.</summary>
        internal virtual Shape[] WorldShapes() => new Shape[0];

        internal Vector2 World(Vector2 local) => transform.TransformPoint(local);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape[] WorldShapes()
        {
            Vector3 s = transform.lossyScale;
            return new[] { new Shape(new[] { World(offset) }, radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y))) };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape[] WorldShapes()
        {
            Vector2 h = size * 0.5f;
            return new[] { new Shape(new[] { World(offset - h), World(offset + new Vector2(h.x, -h.y)),
                World(offset + h), World(offset + new Vector2(-h.x, h.y)) }, 0f) };
        }
    }

    /// <summary>A polyline with no inside: one segment piece per pair of points.</summary>
    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override Shape[] WorldShapes()
        {
            var pieces = new Shape[Mathf.Max(0, points.Length - 1)];
            for (int i = 0; i < pieces.Length; i++)
                pieces[i] = new Shape(new[] { World(points[i] + offset), World(points[i + 1] + offset) }, 0f);
            return pieces;
        }
    }

    /// <summary>
    /// Only point and normal exist here. Unity's ContactPoint2D also carries the two colliders, the
    /// separation and the impulses.
    /// </summary>
    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Points from the other collider towards the one that gets the message.</summary>
        public Vector2 normal { get; internal set; }
    }

    /// <summary>
    /// Only the fields below exist here. Unity's Collision2D also has otherCollider,
    /// relativeVelocity, contactCount and GetContact.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
    }

    /// <summary>
    /// Unity's RaycastHit2D converts to bool, true when a collider was hit. This stub has no such
    /// conversion, so callers must test collider against null.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    /// <summary>A convex piece in world space: one point with a radius (circle), two points (segment) or a polygon.</summary>
    internal readonly struct Shape
    {
        public readonly Vector2[] V;
        public readonly float R;
        public readonly Vector2 Min, Max;

        public Shape(Vector2[] v, float r)
        {
            V = v;
            R = r;
            Min = Max = v[0];
            foreach (Vector2 p in v)
            {
                Min = new Vector2(Mathf.Min(Min.x, p.x), Mathf.Min(Min.y, p.y));
                Max = new Vector2(Mathf.Max(Max.x, p.x), Mathf.Max(Max.y, p.y));
            }
            Min -= new Vector2(r, r);
            Max += new Vector2(r, r);
        }

        Vector2 Center
        {
            get
            {
                Vector2 sum = Vector2.zero;
                foreach (Vector2 p in V) sum += p;
                return sum / V.Length;
            }
        }

        static Vector2 Perp(Vector2 v) => new Vector2(-v.y, v.x);
        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        void Project(Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 p in V)
            {
                float d = Vector2.Dot(p, axis);
                min = Mathf.Min(min, d);
                max = Mathf.Max(max, d);
            }
            min -= R;
            max += R;
        }

        Vector2 Nearest(Vector2 to)
        {
            Vector2 best = V[0];
            foreach (Vector2 p in V) if ((p - to).sqrMagnitude < (best - to).sqrMagnitude) best = p;
            return best;
        }

        /// <summary>The axes to test against another piece: this piece's edge normals, or for a circle the way to the other's nearest point.</summary>
        void AddAxes(Shape other, System.Collections.Generic.List<Vector2> axes)
        {
            if (V.Length == 1) axes.Add(other.Nearest(V[0]) - V[0]);
            for (int i = 0; V.Length > 1 && i < V.Length; i++) axes.Add(Perp(V[(i + 1) % V.Length] - V[i]));
        }

        bool Contains(Vector2 p)
        {
            if (V.Length < 3) return false;
            float sign = 0f;
            for (int i = 0; i < V.Length; i++)
            {
                float c = Cross(V[(i + 1) % V.Length] - V[i], p - V[i]);
                if (c * sign < 0f) return false;
                if (c != 0f) sign = c;
            }
            return true;
        }

        Vector2 Support(Vector2 dir)
        {
            Vector2 best = V[0];
            foreach (Vector2 p in V) if (Vector2.Dot(p, dir) > Vector2.Dot(best, dir)) best = p;
            return best + dir * R;
        }

        /// <summary>Separating-axis test; the normal points from this piece towards the other. Pieces closer
        /// than <paramref name="touch"/> count as touching (depth down to -touch), as resting contacts do.</summary>
        public bool Overlaps(Shape b, float touch, out Vector2 normal, out float depth, out Vector2 point)
        {
            normal = Vector2.up;
            depth = R + b.R;
            point = Center;
            if (Min.x - b.Max.x >= touch || b.Min.x - Max.x >= touch || Min.y - b.Max.y >= touch || b.Min.y - Max.y >= touch) return false;
            var axes = new System.Collections.Generic.List<Vector2>();
            AddAxes(b, axes);
            b.AddAxes(this, axes);
            bool found = false;
            foreach (Vector2 raw in axes)
            {
                if (raw.sqrMagnitude < 1e-12f) continue;
                Vector2 axis = raw.normalized;
                Project(axis, out float minA, out float maxA);
                b.Project(axis, out float minB, out float maxB);
                float ahead = maxA - minB, behind = maxB - minA;
                if (ahead <= -touch || behind <= -touch) return false;
                if (!found || ahead < depth) { depth = ahead; normal = axis; found = true; }
                if (behind < depth) { depth = behind; normal = -axis; }
            }
            point = ContactPoint(b, normal);
            return true;
        }

        Vector2 ContactPoint(Shape b, Vector2 n)
        {
            if (R > 0f) return V[0] + n * R;
            if (b.R > 0f) return b.V[0] - n * b.R;
            Vector2 sum = Vector2.zero;
            int count = 0;
            foreach (Vector2 p in V) if (b.Contains(p)) { sum += p; count++; }
            foreach (Vector2 p in b.V) if (Contains(p)) { sum += p; count++; }
            if (count > 0) return sum / count;
            return (Max - Min).sqrMagnitude <= (b.Max - b.Min).sqrMagnitude ? Support(n) : b.Support(-n);
        }

        /// <summary>Where a ray (unit direction) first meets this piece within maxDistance; a ray that starts inside hits at 0.</summary>
        public bool Raycast(Vector2 o, Vector2 d, float maxDistance, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -d;
            if (V.Length == 1)
            {
                Vector2 m = o - V[0];
                float b = Vector2.Dot(m, d), c = m.sqrMagnitude - R * R;
                if (c <= 0f) return true;
                float disc = b * b - c;
                if (disc < 0f || b > 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                normal = (o + d * t - V[0]).normalized;
                return t <= maxDistance;
            }
            if (V.Length == 2)
            {
                Vector2 e = V[1] - V[0];
                float denom = Cross(d, e);
                if (Mathf.Abs(denom) < 1e-9f) return false;
                t = Cross(V[0] - o, e) / denom;
                float u = Cross(V[0] - o, d) / denom;
                normal = Perp(e).normalized;
                if (Vector2.Dot(normal, d) > 0f) normal = -normal;
                return t >= 0f && t <= maxDistance && u >= 0f && u <= 1f;
            }
            float enter = 0f, exit = maxDistance;
            Vector2 center = Center;
            for (int i = 0; i < V.Length; i++)
            {
                Vector2 n = Perp(V[(i + 1) % V.Length] - V[i]).normalized;
                if (Vector2.Dot(n, V[i] - center) < 0f) n = -n;
                float dist = Vector2.Dot(n, V[i] - o), rate = Vector2.Dot(n, d);
                if (Mathf.Abs(rate) < 1e-9f) { if (dist < 0f) return false; continue; }
                float at = dist / rate;
                if (rate < 0f && at > enter) { enter = at; normal = n; }
                else if (rate > 0f) exit = Mathf.Min(exit, at);
            }
            t = enter;
            return enter <= exit;
        }
    }
}
