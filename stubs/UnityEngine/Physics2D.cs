// Stand-in for UnityEngine's 2D physics (Physics2D, Rigidbody2D, colliders, LayerMask), headless.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        bool kinematic;
        internal Vector2 force;

        public Rigidbody2D() { Physics2D.Ensure(); }

        public bool isKinematic { get { return kinematic; } set { kinematic = value; if (!value) Physics2D.Ensure(); } }
        public float gravityScale { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }

        /// <summary>
        /// Mass is not modelled here. An impulse adds f straight to the velocity, and a force adds
        /// f times the step time at the next fixed step, as for a body of mass 1. Unity divides
        /// both by the body's mass.
        /// </summary>
        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (kinematic) return;
            if (mode == ForceMode2D.Impulse) velocity += f;
            else force += f;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        void Awake() { Physics2D.Ensure(); }
        void OnEnable() { Physics2D.Ensure(); }

        internal Vector2 Center { get { return transform.TransformPoint(offset); } }
        internal abstract Vector2 Closest(Vector2 p);
        internal abstract bool Overlaps(Collider2D other);
        // Cast of a circle of radius r from o along the unit direction d; t is the travel, n the surface normal, p the contact.
        internal abstract bool Cast(Vector2 o, float r, Vector2 d, out float t, out Vector2 n, out Vector2 p);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 c = Center, v = p - c;
            float m = v.magnitude, r = WorldRadius;
            return m <= r ? p : c + v * (r / m);
        }

        internal override bool Overlaps(Collider2D other)
        {
            Vector2 c = Center;
            return (other.Closest(c) - c).sqrMagnitude < WorldRadius * WorldRadius;
        }

        internal override bool Cast(Vector2 o, float r, Vector2 d, out float t, out Vector2 n, out Vector2 p)
        {
            Vector2 c = Center;
            float rr = WorldRadius;
            n = p = default;
            if (!Physics2D.RayCircle(o - c, d, r + rr, out t)) return false;
            n = (o + d * t - c).normalized;
            p = c + n * rr;
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>
        /// Only the scale enters the box's extent and the transform's rotation is never applied, so
        /// the box stays axis-aligned in world space. Unity's BoxCollider2D turns with its
        /// transform.
        /// </summary>
        internal Vector2 Half
        {
            get { var s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) * 0.5f; }
        }

        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 c = Center, h = Half;
            return new Vector2(Math.Clamp(p.x, c.x - h.x, c.x + h.x), Math.Clamp(p.y, c.y - h.y, c.y + h.y));
        }

        internal override bool Overlaps(Collider2D other)
        {
            if (!(other is BoxCollider2D b)) return other.Overlaps(this);
            Vector2 d = b.Center - Center, h = Half + b.Half;
            return Math.Abs(d.x) < h.x && Math.Abs(d.y) < h.y;
        }

        internal override bool Cast(Vector2 o, float r, Vector2 d, out float t, out Vector2 n, out Vector2 p)
        {
            Vector2 c = Center, h = Half, q = o - c;
            t = 0; n = p = default;
            // Slabs of the box grown by r; where the entry lies off the faces, the rounded corner decides.
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 2; i++)
            {
                float qi = i == 0 ? q.x : q.y, di = i == 0 ? d.x : d.y, e = (i == 0 ? h.x : h.y) + r;
                if (Math.Abs(di) < 1e-9f) { if (Math.Abs(qi) > e) return false; continue; }
                float t1 = (-e - qi) / di, t2 = (e - qi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; axis = i; }
                exit = Math.Min(exit, t2);
            }
            if (enter > exit || exit < 0) return false;
            Vector2 at = q + d * Math.Max(enter, 0);
            if (enter >= 0 && (Math.Abs(at.x) <= h.x || Math.Abs(at.y) <= h.y))
            {
                t = enter;
                n = axis == 0 ? new Vector2(-Math.Sign(d.x), 0) : new Vector2(0, -Math.Sign(d.y));
                p = c + at - n * r;
                return true;
            }
            var corner = new Vector2(Math.Sign(at.x) * h.x, Math.Sign(at.y) * h.y);
            if (!Physics2D.RayCircle(q - corner, d, r, out t)) return false;
            n = (q + d * t - corner).normalized;
            p = c + corner;
            return true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct LayerMask
    {
        // The layers the game and its views name; user layers start at 8 as in a Unity project.
        static readonly string[] names = { "Default", null, "Ignore Raycast", null, null, null, null, null,
            "ShootBubble", "ActiveBubble", "DropBubble", "BubbleBoxTop" };

        public int value { get; set; }
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        public static int NameToLayer(string name) { return name == null ? -1 : Array.IndexOf(names, name); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity = new Vector2(0, -9.81f);

        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(new PairComparer());

        // Hooks the step into the engine loop once (again after an engine reset); called whenever a body or collider appears.
        internal static void Ensure()
        {
            Engine.FixedStep -= Step;
            Engine.FixedStep += Step;
        }

        static List<Collider2D> Colliders(List<Rigidbody2D> bodies)
        {
            var list = new List<Collider2D>();
            foreach (var go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.GetComponents<Collider2D>()) if (c.enabled) list.Add(c);
                if (bodies != null) { var b = go.GetComponent<Rigidbody2D>(); if (b != null) bodies.Add(b); }
            }
            return list;
        }

        /// <summary>
        /// Here bodies only fall and drift. Solid colliders never push one another apart,
        /// angularVelocity never turns the transform, and no OnCollisionEnter2D, OnTriggerStay2D or
        /// OnTriggerExit2D messages are sent. Unity's physics does all of these.
        /// </summary>
        static void Step()
        {
            var bodies = new List<Rigidbody2D>();
            var colliders = Colliders(bodies);
            if (bodies.Count == 0 && colliders.Count == 0)
            {
                Engine.FixedStep -= Step;
                touching.Clear();
                return;
            }
            float dt = Time.fixedDeltaTime;
            foreach (var b in bodies)
            {
                // A kinematic body stays where it is in this stub, even with a velocity set. In
                // Unity a kinematic Rigidbody2D still moves by its velocity.
                if (b.isKinematic) { b.force = default; continue; }
                var v = b.velocity + (gravity * b.gravityScale + b.force) * dt;
                b.force = default;
                if ((b.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((b.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                b.velocity = v;
                var pos = b.transform.position;
                b.transform.position = new Vector3(pos.x + v.x * dt, pos.y + v.y * dt, pos.z);
            }

            // Trigger contacts: a trigger and another collider, at least one of them on a body.
            var now = new HashSet<(Collider2D, Collider2D)>(new PairComparer());
            var entered = new List<(Collider2D, Collider2D)>();
            var seen = new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);
            var body = new Dictionary<Collider2D, Rigidbody2D>(ReferenceEqualityComparer.Instance);
            foreach (var c in colliders) body[c] = c.attachedRigidbody;
            foreach (var t in colliders)
            {
                if (!t.isTrigger) continue;
                seen.Add(t);
                foreach (var c in colliders)
                {
                    if (c.gameObject == t.gameObject || (c.isTrigger && seen.Contains(c))) continue;
                    Rigidbody2D bt = body[t], bc = body[c];
                    if ((bt == null && bc == null) || (bt != null && bt == bc) || !t.Overlaps(c)) continue;
                    var pair = t.GetInstanceID() < c.GetInstanceID() ? (t, c) : (c, t);
                    now.Add(pair);
                    if (!touching.Contains(pair)) entered.Add(pair);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
            foreach (var (a, b) in entered)
            {
                if (a != null && b != null) a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
                if (a != null && b != null) b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
            }
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(null))
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !(c is CircleCollider2D || c is BoxCollider2D)) continue;
                var near = c.Closest(origin);
                var away = origin - near;
                if (away.sqrMagnitude <= radius * radius)
                {
                    // Starts overlapping: reported at distance 0.
                    var n = away.sqrMagnitude > 1e-12f ? away.normalized : -d;
                    hits.Add(new RaycastHit2D { collider = c, point = near, normal = n, distance = 0 });
                }
                else if (d != Vector2.zero && c.Cast(origin, radius, d, out float t, out Vector2 nn, out Vector2 p) && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, point = p, normal = nn, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        // First t >= 0 at which o + d*t (d a unit vector) lies at distance r from the origin; o starts outside.
        internal static bool RayCircle(Vector2 o, Vector2 d, float r, out float t)
        {
            float b = Vector2.Dot(o, d), c = o.sqrMagnitude - r * r, disc = b * b - c;
            t = 0;
            if (disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0;
        }

        sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) a, (Collider2D, Collider2D) b)
            {
                return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            }
            public int GetHashCode((Collider2D, Collider2D) p)
            {
                return HashCode.Combine(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1),
                    System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2));
            }
        }
    }
}
