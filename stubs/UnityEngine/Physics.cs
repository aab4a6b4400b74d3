// Stand-in for Unity's physics, kept plain: colliders are shapes for the queries (box, sphere, capsule, and
// a mesh's bounds as a box), honouring layer masks and triggers; Rigidbody (Rigidbody.cs) integrates its
// velocities each fixed step. After each step a trigger overlapping another collider (one of the two on a body)
// raises OnTriggerEnter, and OnTriggerExit when they part. There is no collision response and no collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum PhysicsMaterialCombine { Average, Multiply, Minimum, Maximum }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public PhysicsMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        // the collider in world space; false when it has no shape (a mesh collider without mesh)
        internal virtual bool shape(out Shape s) { s = default; return false; }
        internal bool active => !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy;
        // the body the collider moves with: a Rigidbody on its object or the nearest parent
        internal Rigidbody body()
        {
            for (Transform t = transform; t != null; t = t.parentraw) { Rigidbody rb = t.gameObject.existing<Rigidbody>(); if (rb != null) return rb; }
            return null;
        }
        // the mesh of a MeshFilter on the same object: a collider added beside it takes its size
        internal Mesh ownmesh() => gameObject.existing<MeshFilter>()?.sharedMesh;
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void onadded() { Mesh m = ownmesh(); if (m != null) { center = m.bounds.center; size = m.bounds.size; } }
        internal override bool shape(out Shape s) { s = Shape.box(transform, center, size * 0.5f); return true; }
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override void onadded()
        {
            Mesh m = ownmesh();
            if (m != null) { center = m.bounds.center; Vector3 e = m.bounds.extents; radius = Math.Max(e.x, Math.Max(e.y, e.z)); }
        }
        internal override bool shape(out Shape s)
        {
            Vector3 ls = transform.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
            s = new Shape { kind = Shape.Sphere, c = transform.TransformPoint(center), q = transform.rotation, h = new Vector3(r, r, r), r = r };
            return true;
        }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // the axis of the capsule: 0 X, 1 Y, 2 Z
        public int direction { get; set; } = 1;
        internal override bool shape(out Shape s)
        {
            Vector3 ls = transform.lossyScale;
            float sa = Math.Abs(ls[direction]), so = Math.Max(Math.Abs(ls[(direction + 1) % 3]), Math.Abs(ls[(direction + 2) % 3]));
            float r = Math.Abs(radius) * so, half = Math.Max(Math.Abs(height) * sa * 0.5f, r);
            Quaternion q = transform.rotation;
            Vector3 axis = Vector3.zero; axis[direction] = 1f;
            Vector3 c = transform.TransformPoint(center), d = q * axis * (half - r);
            Vector3 h = new Vector3(r, r, r); h[direction] = half;
            s = new Shape { kind = Shape.Capsule, c = c, q = q, h = h, r = r, a = c - d, b = c + d };
            return true;
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override void onadded() { if (sharedMesh == null) sharedMesh = ownmesh(); }
        internal override bool shape(out Shape s)
        {
            s = default;
            if (sharedMesh == null) return false;
            Bounds b = sharedMesh.bounds;
            s = Shape.box(transform, b.center, b.extents);
            return true;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<Joint> joints = new List<Joint>();

        internal static void register(Component c)
        {
            if (c is Collider col && !colliders.Contains(col)) colliders.Add(col);
            else if (c is Rigidbody rb && !bodies.Contains(rb)) bodies.Add(rb);
            else if (c is Joint j && !joints.Contains(j)) joints.Add(j);
        }
        internal static void unregister(Component c)
        {
            if (c is Collider col) colliders.Remove(col);
            else if (c is Rigidbody rb) bodies.Remove(rb);
            else if (c is Joint j) joints.Remove(j);
        }
        // one fixed step of the bodies, then the joints
        internal static void simulate(float dt)
        {
            foreach (Joint j in joints.ToArray()) j.hold();
            foreach (Rigidbody rb in bodies.ToArray()) rb.step(dt);
            foreach (Joint j in joints.ToArray()) j.step();
            triggers();
        }
        internal static void reset() { colliders.Clear(); bodies.Clear(); joints.Clear(); touching.Clear(); gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true; }

        // the trigger pairs that overlapped at the last step (a trigger, the other collider)
        static List<(Collider, Collider)> touching = new List<(Collider, Collider)>();
        // each active trigger against each other active collider, one of the two on a body and not both on the same one:
        // OnTriggerEnter to both when they overlap now and did not, OnTriggerExit when they no longer do (or one is gone)
        static void triggers()
        {
            var trig = new List<(Collider c, Rigidbody rb, Shape s, float r)>();
            foreach (Collider c in colliders)
                if (c.isTrigger && c.active && c.shape(out Shape s)) trig.Add((c, c.body(), s, s.h.magnitude));
            var now = new List<(Collider, Collider)>();
            if (trig.Count > 0)
            {
                bool anybody = trig.Exists(t => t.rb != null);
                int k = 0;
                foreach (Collider c in colliders)
                {
                    // a trigger meets the triggers before it only (each pair once)
                    int upto = c.isTrigger && k < trig.Count && trig[k].c == c ? k++ : trig.Count;
                    if (upto == 0 || !c.active) continue;
                    Rigidbody rb = c.body();
                    if (rb == null && !anybody) continue;
                    Shape s = default;
                    float r = -1f;
                    for (int i = 0; i < upto; i++)
                    {
                        var t = trig[i];
                        if (t.rb == rb || t.c == c || !meet(t.c.gameObject.layer, c.gameObject.layer)) continue;
                        if (r < 0f) { if (!c.shape(out s)) break; r = s.h.magnitude; }
                        if ((s.c - t.s.c).sqrMagnitude > (r + t.r) * (r + t.r)) continue;
                        if (s.kind == Shape.Sphere ? t.s.overlapsphere(s.c, s.r) : t.s.overlapbox(s)) now.Add((t.c, c));
                    }
                }
            }
            List<(Collider, Collider)> last = touching;
            touching = now;
            var was = new HashSet<(Collider, Collider)>(last);
            var isnow = new HashSet<(Collider, Collider)>(now);
            foreach (var p in last) if (!isnow.Contains(p)) message(p, "OnTriggerExit");
            foreach (var p in now) if (!was.Contains(p)) message(p, "OnTriggerEnter");
        }
        // the project's layer collision matrix is not part of the source: a ship's body (ShipRB, boxes round its hull)
        // holds the ship's inside (blocks, walls, buttons, items, crew) within it all the time, so it meets none of those layers
        static readonly int shipinside = LayerMask.GetMask("Default", "Player", "OtherPlayer", "ShipHull", "Button", "Item", "ShipInt", "ShipWall", "ShipIntNoCol");
        static bool meet(int a, int b)
        {
            int ship = LayerMask.NameToLayer("ShipRB");
            return !(a == ship && (shipinside & 1 << b) != 0 || b == ship && (shipinside & 1 << a) != 0);
        }
        // the message to the objects of both colliders (and of their bodies), each told of the other
        static void message((Collider a, Collider b) p, string name)
        {
            tell(p.a, p.b, name);
            tell(p.b, p.a, name);
        }
        static void tell(Collider to, Collider other, string name)
        {
            GameObject g = to.gameObject;
            if (g == null || g.destroyed || !g.activeInHierarchy) return;
            g.SendMessage(name, other);
            GameObject bg = to.body()?.gameObject;
            if (bg != null && bg != g) bg.SendMessage(name, other);
        }

        // the active colliders in the layer mask, triggers as the query asks
        static IEnumerable<(Collider, Shape)> candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in colliders.ToArray())
            {
                if (!c.active || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
                if (c.shape(out Shape s)) yield return (c, s);
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        // the nearest collider the ray enters (not one it starts inside) within maxDistance
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach ((Collider c, Shape s) in candidates(layerMask, queryTriggerInteraction))
            {
                if (s.raycast(origin, d, out float t, out Vector3 n) && t <= best)
                {
                    best = t; found = true;
                    hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<Collider>();
            foreach ((Collider c, Shape s) in candidates(layerMask, queryTriggerInteraction))
                if (s.overlapsphere(position, radius)) list.Add(c);
            return list.ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach ((Collider c, Shape s) in candidates(layerMask, queryTriggerInteraction))
            {
                if (n >= results.Length) break;
                if (s.overlapsphere(position, radius)) results[n++] = c;
            }
            return n;
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach ((Collider _, Shape s) in candidates(layerMask, queryTriggerInteraction))
                if (s.overlapsphere(position, radius)) return true;
            return false;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Shape box = new Shape { kind = Shape.Box, c = center, q = orientation, h = halfExtents };
            var list = new List<Collider>();
            foreach ((Collider c, Shape s) in candidates(layerMask, queryTriggerInteraction))
                if (s.overlapbox(box)) list.Add(c);
            return list.ToArray();
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Shape box = new Shape { kind = Shape.Box, c = center, q = orientation, h = halfExtents };
            foreach ((Collider _, Shape s) in candidates(layermask, queryTriggerInteraction))
                if (s.overlapbox(box)) return true;
            return false;
        }
    }

    // a collider in world space: an oriented box (c, q, h), a sphere (c, r) or a capsule (segment a-b, r;
    // c, q, h its box); the tests the queries need
    internal struct Shape
    {
        public const int Box = 0, Sphere = 1, Capsule = 2;
        public int kind;
        public Vector3 c, h, a, b;
        public Quaternion q;
        public float r;

        public static Shape box(Transform t, Vector3 localcenter, Vector3 localhalf)
        {
            Vector3 ls = t.lossyScale;
            return new Shape { kind = Box, c = t.TransformPoint(localcenter), q = t.rotation, h = new Vector3(Math.Abs(localhalf.x * ls.x), Math.Abs(localhalf.y * ls.y), Math.Abs(localhalf.z * ls.z)) };
        }

        Vector3 tolocal(Vector3 p) => Quaternion.Inverse(q) * (p - c);
        // the point of the box nearest to p (world)
        Vector3 closestinbox(Vector3 p)
        {
            Vector3 l = tolocal(p);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return c + q * l;
        }
        static Vector3 closestonsegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        public bool overlapsphere(Vector3 p, float radius)
        {
            switch (kind)
            {
                case Sphere: return (p - c).sqrMagnitude <= (r + radius) * (r + radius);
                case Capsule: return (p - closestonsegment(p, a, b)).sqrMagnitude <= (r + radius) * (r + radius);
                default: return (p - closestinbox(p)).sqrMagnitude <= radius * radius;
            }
        }
        // o is an oriented box; a capsule is tested as its box
        public bool overlapbox(Shape o)
        {
            if (kind == Sphere) return o.overlapsphere(c, r);
            Vector3[] ax = { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
            Vector3[] bx = { o.q * Vector3.right, o.q * Vector3.up, o.q * Vector3.forward };
            var axes = new List<Vector3>(ax);
            axes.AddRange(bx);
            foreach (Vector3 u in ax) foreach (Vector3 v in bx) { Vector3 x = Vector3.Cross(u, v); if (x.sqrMagnitude > 1e-8f) axes.Add(x.normalized); }
            Vector3 d = o.c - c;
            foreach (Vector3 axis in axes)
            {
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++) { ra += h[i] * Math.Abs(Vector3.Dot(ax[i], axis)); rb += o.h[i] * Math.Abs(Vector3.Dot(bx[i], axis)); }
                if (Math.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }

        // the distance t >= 0 where the ray (unit direction) enters; false when it misses or starts inside
        public bool raycast(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            switch (kind)
            {
                case Sphere:
                    if (!raysphere(o, d, c, r, out t)) return false;
                    n = (o + d * t - c).normalized;
                    return true;
                case Capsule:
                    if ((o - closestonsegment(o, a, b)).sqrMagnitude < r * r) return false;
                    if (!raycapsule(o, d, out t)) return false;
                    Vector3 p = o + d * t;
                    n = (p - closestonsegment(p, a, b)).normalized;
                    return true;
                default:
                    return raybox(o, d, out t, out n);
            }
        }
        static bool raysphere(Vector3 o, Vector3 d, Vector3 center, float radius, out float t)
        {
            t = 0f;
            Vector3 m = o - center;
            float bb = Vector3.Dot(m, d), cc = m.sqrMagnitude - radius * radius;
            if (cc < 0f) return false;
            float disc = bb * bb - cc;
            if (bb > 0f || disc < 0f) return false;
            t = -bb - (float)Math.Sqrt(disc);
            return true;
        }
        bool raycapsule(Vector3 o, Vector3 d, out float t)
        {
            t = float.PositiveInfinity;
            if (raysphere(o, d, a, r, out float ts)) t = ts;
            if (raysphere(o, d, b, r, out ts) && ts < t) t = ts;
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = axis / len, m = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
                float qa = dp.sqrMagnitude, qb = 2f * Vector3.Dot(dp, mp), qc = mp.sqrMagnitude - r * r, disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && along >= 0f && along <= len && tc < t) t = tc;
                }
            }
            return !float.IsPositiveInfinity(t);
        }
        bool raybox(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(q);
            Vector3 lo = inv * (o - c), ld = inv * d;
            if (Math.Abs(lo.x) <= h.x && Math.Abs(lo.y) <= h.y && Math.Abs(lo.z) <= h.z) return false;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < -h[i] || lo[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f) return false;
            t = tmin;
            Vector3 ln = Vector3.zero;
            ln[axis] = ld[axis] > 0f ? -1f : 1f;
            n = q * ln;
            return true;
        }
    }
}
