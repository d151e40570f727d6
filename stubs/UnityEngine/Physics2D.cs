// 2D physics part of the Unity engine stand-in: colliders, Rigidbody2D, raycasts, gravity, LayerMask; no collisions.
using System;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                MinMax(out var a, out var b);
                float z = transform.position.z;
                return new Bounds(new Vector3((a.x + b.x) / 2, (a.y + b.y) / 2, z), new Vector3(b.x - a.x, b.y - a.y, 0));
            }
        }

        internal Vector2 World(Vector2 p)
        {
            p += offset;
            var s = transform.lossyScale;
            return (Vector2)(transform.rotation * new Vector3(p.x * s.x, p.y * s.y, 0)) + (Vector2)transform.position;
        }

        internal virtual Vector2[][] Shape() => new Vector2[0][];

        internal virtual void MinMax(out Vector2 a, out Vector2 b)
        {
            var all = Shape().SelectMany(p => p).ToArray();
            if (all.Length == 0)
            {
                a = b = transform.position;
                return;
            }
            a = new Vector2(all.Min(p => p.x), all.Min(p => p.y));
            b = new Vector2(all.Max(p => p.x), all.Max(p => p.y));
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        // Distance t along the unit direction d to the shape (0 when o is inside).
        internal virtual bool Cast(Vector2 o, Vector2 d, out float t)
        {
            var shape = Shape();
            t = float.PositiveInfinity;
            bool inside = false;
            foreach (var path in shape)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[j], b = path[i], s = b - a, ao = a - o;
                    if ((a.y > o.y) != (b.y > o.y) && o.x < a.x + (o.y - a.y) / (b.y - a.y) * s.x)
                        inside = !inside;
                    float den = Cross(d, s);
                    if (Mathf.Abs(den) < 1e-12f)
                        continue;
                    float ti = Cross(ao, s) / den, u = Cross(ao, d) / den;
                    if (ti >= 0 && u >= 0 && u <= 1 && ti < t)
                        t = ti;
                }
            }
            if (inside)
                t = 0;
            return inside || !float.IsInfinity(t);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override Vector2[][] Shape()
        {
            float x = size.x / 2, y = size.y / 2;
            return new[] { new[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) } };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        float R
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        internal override void MinMax(out Vector2 a, out Vector2 b)
        {
            Vector2 c = World(Vector2.zero), r = new Vector2(R, R);
            a = c - r;
            b = c + r;
        }

        internal override bool Cast(Vector2 o, Vector2 d, out float t)
        {
            Vector2 c = World(Vector2.zero), oc = o - c;
            float r = R, b = Vector2.Dot(oc, d), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
            t = 0;
            if (cc <= 0)
                return true;
            return disc >= 0 && (t = -b - Mathf.Sqrt(disc)) >= 0;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[][] paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public Vector2[] points
        {
            get => GetPath(0);
            set => SetPath(0, value);
        }

        public int pathCount
        {
            get => paths.Length;
            set
            {
                var p = paths;
                Array.Resize(ref p, value);
                for (int i = paths.Length; i < value; i++)
                    p[i] = new Vector2[0];
                paths = p;
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();

        public void SetPath(int index, Vector2[] points)
        {
            if (index >= pathCount)
                pathCount = index + 1;
            var p = (Vector2[][])paths.Clone();
            p[index] = (Vector2[])points.Clone();
            paths = p;
        }

        internal override Vector2[][] Shape() => paths.Select(p => p.Select(World).ToArray()).ToArray();
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity, mass = 1;
        public bool simulated = true;

        public void AddForce(Vector2 force) => velocity += force / mass * Time.fixedDeltaTime;
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public float distance;
        public Collider2D collider;
    }

    public class Collision2D
    {
        public Collider2D collider { get; }

        public Collision2D(Collider2D collider) => this.collider = collider;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Lightsource" };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~(1 << 2))
        {
            var hit = new RaycastHit2D();
            if (direction.sqrMagnitude == 0)
                return hit;
            var d = direction.normalized;
            foreach (var c in Engine.All<Collider2D>())
            {
                if ((layerMask & 1 << c.gameObject.layer) != 0 && c.Cast(origin, d, out var t) && t <= distance && (hit.collider == null || t < hit.distance))
                    hit = new RaycastHit2D { point = origin + d * t, distance = t, collider = c };
            }
            return hit;
        }

        internal static void Simulate(float dt)
        {
            // Bodies only fall and drift: angularVelocity never turns them and they pass through
            // colliders, while Unity rotates a simulated body by its angular velocity and makes it
            // collide.
            foreach (var rb in Engine.All<Rigidbody2D>().Where(r => r.simulated))
            {
                rb.velocity += gravity * dt;
                rb.transform.position += (Vector3)(rb.velocity * dt);
            }
        }
    }
}
