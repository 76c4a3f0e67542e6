// Stand-in for the Unity engine: colliders, raycasts against collider bounds, and OnTriggerEnter2D detection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Physics.WorldBox(transform, center, size);
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        protected Collider2D()
        {
            if (!Engine.Updaters.Contains(Physics2D.CheckTriggers)) Engine.Updaters.Add(Physics2D.CheckTriggers);
        }
        public abstract Bounds bounds { get; }
        internal Vector2 worldCenter => transform.position;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                Bounds b = Physics.WorldBox(transform, Vector3.zero, size);
                b.center = new Vector3(b.center.x, b.center.y, 0);
                b.extents = new Vector3(b.extents.x, b.extents.y, 0);
                return b;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float worldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        public override Bounds bounds { get { float r = worldRadius; return new Bounds(worldCenter, new Vector3(2 * r, 2 * r, 0)); } }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        // The live components of type T on active objects (layer 2, "Ignore Raycast", left out when asked).
        internal static List<T> Live<T>(bool raycast) where T : Component
        {
            List<T> list = new List<T>();
            foreach (GameObject root in new List<GameObject>(Engine.Roots))
                foreach (T c in root.GetComponentsInChildren<T>(true))
                    if (c.gameObject.activeInHierarchy && !(raycast && c.gameObject.layer == 2)) list.Add(c);
            return list;
        }

        // World-space axis-aligned box around a local box under t (position, rotation, lossyScale).
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            Bounds b = new Bounds(pos + rot * Vector3.Scale(scale, center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                b.Encapsulate(pos + rot * Vector3.Scale(scale, corner));
            }
            return b;
        }

        // Slab test: distance along the unit direction d where the ray enters b, or -1.
        internal static float Enter(Bounds b, Vector3 o, Vector3 d, float maxDistance)
        {
            Vector3 lo = b.min, hi = b.max;
            float tmin = 0, tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], li = lo[i], hi_ = hi[i];
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < li || oi > hi_) return -1;
                    continue;
                }
                float t1 = (li - oi) / di, t2 = (hi_ - oi) / di;
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
                if (tmin > tmax) return -1;
            }
            return tmin;
        }

        // The nearest enabled collider the ray enters; as in Unity, one holding the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in Live<Collider>(true))
            {
                if (!c.enabled) continue;
                // The ray is tested against the collider's world axis-aligned bounds, not its
                // shape, so a rotated box is hit over a larger area than in Unity.
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float t = Enter(b, origin, d, distance);
                if (t >= 0 && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = origin + d * t };
                }
            }
            return hitInfo.collider != null;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity) => Raycast(ray.origin, ray.direction, out hitInfo, distance);
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        internal static readonly Action CheckTriggers = CheckTriggersNow;

        static List<Collider2D> Enabled(bool raycast) => Physics.Live<Collider2D>(raycast).FindAll(c => c.enabled);

        public static bool OverlapPoint(Collider2D c, Vector2 p)
        {
            if (c is CircleCollider2D circle) return (p - circle.worldCenter).sqrMagnitude <= circle.worldRadius * circle.worldRadius;
            // A box is tested by its world axis-aligned bounds, so a rotated BoxCollider2D covers
            // more than in Unity, which uses the rotated shape; the same holds in Overlap and in
            // Raycast below.
            Bounds b = c.bounds;
            return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float r = ca.worldRadius + cb.worldRadius;
                return (ca.worldCenter - cb.worldCenter).sqrMagnitude <= r * r;
            }
            if (b is CircleCollider2D) { Collider2D t = a; a = b; b = t; }
            Bounds bb = b.bounds;
            if (a is CircleCollider2D c)
            {
                Vector2 p = c.worldCenter;
                Vector2 q = new Vector2(Mathf.Clamp(p.x, bb.min.x, bb.max.x), Mathf.Clamp(p.y, bb.min.y, bb.max.y));
                return (p - q).sqrMagnitude <= c.worldRadius * c.worldRadius;
            }
            Bounds ab = a.bounds;
            return ab.min.x <= bb.max.x && ab.max.x >= bb.min.x && ab.min.y <= bb.max.y && ab.max.y >= bb.min.y;
        }

        // Distance along the unit direction d at which the ray meets c (0 when it starts inside), or -1.
        static float Enter(Collider2D c, Vector2 o, Vector2 d, float maxDistance)
        {
            if (OverlapPoint(c, o)) return 0;
            if (d == Vector2.zero) return -1;
            if (c is CircleCollider2D circle)
            {
                Vector2 m = o - circle.worldCenter;
                float bq = Vector2.Dot(m, d), cq = m.sqrMagnitude - circle.worldRadius * circle.worldRadius, disc = bq * bq - cq;
                if (bq > 0 || disc < 0) return -1;
                float t = -bq - (float)Math.Sqrt(disc);
                return t <= maxDistance ? t : -1;
            }
            Bounds b = c.bounds;
            b.extents = new Vector3(b.extents.x, b.extents.y, 1);
            return Physics.Enter(b, new Vector3(o.x, o.y, b.center.z), d, maxDistance);
        }

        // The nearest enabled 2D collider on the ray; a zero direction tests the point only.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity)
        {
            RaycastHit2D hit = new RaycastHit2D();
            Vector2 d = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider2D c in Enabled(true))
            {
                float t = Enter(c, origin, d, distance);
                if (t >= 0 && t < best)
                {
                    best = t;
                    hit = new RaycastHit2D { collider = c, distance = t, point = origin + d * t };
                }
            }
            return hit;
        }

        // Run once a frame: pairs (one a trigger) that overlap now but did not last frame get OnTriggerEnter2D, both ways.
        static void CheckTriggersNow()
        {
            List<Collider2D> all = Enabled(false);
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    // Unlike Unity, neither object needs a Rigidbody2D for the message, and only
                    // OnTriggerEnter2D is ever sent, never OnTriggerStay2D or OnTriggerExit2D.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    now.Add((b, a));
                    if (!touching.Contains((a, b))) entered.Add((a, b));
                }
            touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                if (Live(a) && Live(b)) a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
                if (Live(a) && Live(b)) b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
            }
        }
        static bool Live(Collider2D c) => c != null && c.enabled && c.gameObject.activeInHierarchy;
    }
}
