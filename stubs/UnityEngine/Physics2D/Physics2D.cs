// Stand-in for Unity's Physics2D: gravity, the layer matrix, ignored pairs, body stepping, trigger messages and queries.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }

        /// <summary>The attached Rigidbody2D's Transform when there is one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (collider == null)
                    return null;
                Rigidbody2D rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>Every layer but "Ignore Raycast" (2).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

        public static Vector2 gravity { get; set; } = DefaultGravity;

        // _layerIgnored[a] has bit b set when layers a and b do not collide.
        private static readonly int[] _layerIgnored = new int[32];
        private static readonly HashSet<Pair> _ignoredPairs = new HashSet<Pair>();
        // Trigger pairs that overlapped at the last fixed step.
        private static readonly List<Pair> _contacts = new List<Pair>();

        static Physics2D()
        {
            Engine.FixedStepped += Step;
            Engine.WorldReset += Reset;
        }

        /// <summary>Runs the static constructor, so the first body or collider hooks physics into the frame loop.</summary>
        internal static void Hook() { }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            Pair p = new Pair(collider1, collider2);
            if (ignore) _ignoredPairs.Add(p);
            else _ignoredPairs.Remove(p);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _layerIgnored[layer1] |= 1 << layer2;
                _layerIgnored[layer2] |= 1 << layer1;
            }
            else
            {
                _layerIgnored[layer1] &= ~(1 << layer2);
                _layerIgnored[layer2] &= ~(1 << layer1);
            }
        }

        /// <summary>The mask of the layers that collide with the given layer.</summary>
        public static int GetLayerCollisionMask(int layer) { return ~_layerIgnored[layer]; }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = Cast(origin, 0f, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, layerMask);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in LiveColliders())
                if (InMask(c, layerMask) && DistanceToShape(c, point) <= radius)
                    return c;
            return null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders())
                if (InMask(c, layerMask) && DistanceToShape(c, point) <= radius)
                    found.Add(c);
            return found.ToArray();
        }

        // ---- the fixed step ----

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            List<Collider2D> live = LiveColliders();
            foreach (AreaEffector2D effector in Object.FindObjectsOfType<AreaEffector2D>())
                if (effector.isActiveAndEnabled)
                    effector.Apply(live, dt);
            // Bodies move by velocity and gravity alone, so solid colliders never stop or push one
            // another, and no OnCollisionEnter2D, Stay or Exit message is ever sent. Unity
            // resolves contacts between non-trigger colliders and reports them. Here only the
            // trigger messages from UpdateContacts follow.
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
                if (rb != null && rb.simulated && rb.gameObject.activeInHierarchy)
                    rb.Simulate(dt);
            UpdateContacts();
        }

        private static void UpdateContacts()
        {
            List<Collider2D> live = LiveColliders();
            List<Pair> now = new List<Pair>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger)
                        continue;
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ReferenceEquals(ra, rb))
                        continue;
                    if (CanTouch(a, b) && Overlaps(a, b))
                        now.Add(new Pair(a, b));
                }
            }

            HashSet<Pair> before = new HashSet<Pair>(_contacts);
            HashSet<Pair> after = new HashSet<Pair>(now);
            List<Pair> exited = _contacts.FindAll(p => !after.Contains(p));
            _contacts.Clear();
            _contacts.AddRange(now);

            foreach (Pair p in exited) Send(p, "OnTriggerExit2D");
            foreach (Pair p in now) Send(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        /// <summary>Sends the message to each side's GameObject (and its attached body's, if another) with the other collider.</summary>
        private static void Send(Pair p, string message)
        {
            SendTo(p.A, p.B, message);
            SendTo(p.B, p.A, message);
        }

        private static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (self == null || self.gameObject == null)
                return;
            GameObject go = self.gameObject;
            Rigidbody2D rb = self.attachedRigidbody;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != null && !ReferenceEquals(rb.gameObject, go))
                rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        private static void Reset()
        {
            gravity = DefaultGravity;
            Array.Clear(_layerIgnored, 0, _layerIgnored.Length);
            _ignoredPairs.Clear();
            _contacts.Clear();
        }

        // ---- shapes ----

        /// <summary>Enabled colliders on active GameObjects whose body (if any) is simulated.</summary>
        private static List<Collider2D> LiveColliders()
        {
            List<Collider2D> live = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
                    continue;
                Rigidbody2D rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated)
                    continue;
                live.Add(c);
            }
            return live;
        }

        private static bool InMask(Collider2D c, int layerMask)
        {
            return (layerMask & (1 << c.gameObject.layer)) != 0;
        }

        /// <summary>False when the pair or their layers are set to ignore each other.</summary>
        internal static bool CanTouch(Collider2D a, Collider2D b)
        {
            return (_layerIgnored[a.gameObject.layer] & (1 << b.gameObject.layer)) == 0 && !_ignoredPairs.Contains(new Pair(a, b));
        }

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            a.GetShape(out Vector2 ca, out Vector2 ha, out float ra);
            b.GetShape(out Vector2 cb, out Vector2 hb, out float rb);
            float dx = Mathf.Max(0f, Mathf.Abs(ca.x - cb.x) - (ha.x + hb.x));
            float dy = Mathf.Max(0f, Mathf.Abs(ca.y - cb.y) - (ha.y + hb.y));
            float r = ra + rb;
            return dx * dx + dy * dy <= r * r;
        }

        /// <summary>Distance from a point to the collider's shape; 0 or less when the point is inside.</summary>
        private static float DistanceToShape(Collider2D c, Vector2 point)
        {
            c.GetShape(out Vector2 center, out Vector2 half, out float radius);
            float dx = Mathf.Max(0f, Mathf.Abs(point.x - center.x) - half.x);
            float dy = Mathf.Max(0f, Mathf.Abs(point.y - center.y) - half.y);
            return Mathf.Sqrt(dx * dx + dy * dy) - radius;
        }

        /// <summary>Sweeps a circle (radius 0: a ray) along the direction; every collider it touches, nearest first.</summary>
        private static RaycastHit2D[] Cast(Vector2 origin, float castRadius, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 d = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            foreach (Collider2D c in LiveColliders())
            {
                if (!InMask(c, layerMask))
                    continue;
                c.GetShape(out Vector2 center, out Vector2 half, out float radius);
                radius += castRadius;
                if (!CastShape(origin, d, distance, center, half, radius, out float t, out Vector2 normal))
                    continue;
                hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = origin + d * t - normal * castRadius,
                    normal = normal,
                    distance = t
                });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        /// <summary>Ray against a box (centre, half extents) grown by a radius. A start inside hits at 0.</summary>
        private static bool CastShape(Vector2 o, Vector2 d, float maxDist, Vector2 c, Vector2 h, float r, out float t, out Vector2 normal)
        {
            float dx = Mathf.Max(0f, Mathf.Abs(o.x - c.x) - h.x);
            float dy = Mathf.Max(0f, Mathf.Abs(o.y - c.y) - h.y);
            if (dx * dx + dy * dy <= r * r)
            {
                t = 0f;
                normal = -d;
                return true;
            }
            t = float.PositiveInfinity;
            normal = Vector2.zero;
            if (d.x == 0f && d.y == 0f)
                return false;
            RayBox(o, d, c, new Vector2(h.x + r, h.y), ref t, ref normal);
            RayBox(o, d, c, new Vector2(h.x, h.y + r), ref t, ref normal);
            if (r > 0f)
            {
                RayCircle(o, d, new Vector2(c.x - h.x, c.y - h.y), r, ref t, ref normal);
                RayCircle(o, d, new Vector2(c.x + h.x, c.y - h.y), r, ref t, ref normal);
                RayCircle(o, d, new Vector2(c.x - h.x, c.y + h.y), r, ref t, ref normal);
                RayCircle(o, d, new Vector2(c.x + h.x, c.y + h.y), r, ref t, ref normal);
            }
            return t < float.PositiveInfinity && t <= maxDist;
        }

        private static void RayBox(Vector2 o, Vector2 d, Vector2 c, Vector2 h, ref float best, ref Vector2 bestNormal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector2 n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = o[axis], da = d[axis], lo = c[axis] - h[axis], hi = c[axis] + h[axis];
                if (da == 0f)
                {
                    if (oa < lo || oa > hi) return;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > enter)
                {
                    enter = t1;
                    n = axis == 0 ? new Vector2(-Mathf.Sign(da), 0f) : new Vector2(0f, -Mathf.Sign(da));
                }
                if (t2 < exit) exit = t2;
            }
            if (enter > exit || enter < 0f || enter >= best) return;
            best = enter;
            bestNormal = n;
        }

        private static void RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, ref float best, ref Vector2 bestNormal)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = Vector2.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return;
            float disc = b * b - cc;
            if (disc < 0f) return;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t >= best) return;
            best = t;
            bestNormal = (o + d * t - c) / r;
        }

        /// <summary>An unordered pair of colliders, compared by reference.</summary>
        private readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D A, B;
            public Pair(Collider2D a, Collider2D b) { A = a; B = b; }

            public bool Equals(Pair o)
            {
                return (ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B)) || (ReferenceEquals(A, o.B) && ReferenceEquals(B, o.A));
            }

            public override bool Equals(object obj) { return obj is Pair p && Equals(p); }
            public override int GetHashCode() { return RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B); }
        }
    }
}
