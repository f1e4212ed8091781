// Stand-in for Unity's 2D physics (Rigidbody2D, Collider2D, BoxCollider2D, CircleCollider2D, PhysicsMaterial2D,
// Collision2D, RaycastHit2D, LayerMask, Physics2D): bodies move by velocity with drag each fixed step; when two
// colliders' bounds start to overlap, OnTriggerEnter2D or OnCollisionEnter2D goes to both (no collision response);
// queries answer from the colliders' bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
        public float bounciness;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float drag;
        public float angularDrag = 0.05f;
        public PhysicsMaterial2D sharedMaterial = new PhysicsMaterial2D();

        internal override void OnAdded() => Physics2D.Register(this);
        internal override void OnRemoved() => Physics2D.bodies.Remove(this);

        /// <summary>
        /// Unity's Rigidbody2D also falls under Physics2D.gravity scaled by gravityScale and has
        /// mass and body types, but this stub moves a body only by its velocity and drag.
        /// </summary>
        internal void Simulate(float dt)
        {
            velocity *= 1f / (1f + dt * drag);
            angularVelocity *= 1f / (1f + dt * angularDrag);
            Transform t = transform;
            t.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f)
            {
                t.rotation = Quaternion.Euler(0f, 0f, angularVelocity * dt) * t.rotation;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal override void OnAdded() => Physics2D.Register(this);
        internal override void OnRemoved() => Physics2D.Forget(this);

        internal bool Live => this != null && enabled && gameObject.activeInHierarchy;

        internal virtual Vector2 HalfExtents(Vector3 scale) => Vector2.zero;

        /// <summary>
        /// Every contact test and query here works on this axis-aligned box, so a circle or a
        /// rotated box counts as touching anywhere in its enclosing rectangle, whereas Unity tests
        /// the actual shape.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 scale = t.lossyScale;
                Vector3 center = t.position + t.rotation * new Vector3(offset.x * scale.x, offset.y * scale.y, 0f);
                Vector2 h = HalfExtents(scale);
                Vector3 ax = t.rotation * new Vector3(h.x, 0f, 0f);
                Vector3 ay = t.rotation * new Vector3(0f, h.y, 0f);
                return new Bounds(center, new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x), Math.Abs(ax.y) + Math.Abs(ay.y), 0f) * 2f);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfExtents(Vector3 scale) => new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2 HalfExtents(Vector3 scale)
        {
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            return new Vector2(r, r);
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Layer names are fixed in this table, whereas Unity reads them from the project's Tags
        /// and Layers settings, and unlisted names get -1 from NameToLayer.
        /// </summary>
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            string[] table = { "0 Default", "1 TransparentFX", "2 Ignore Raycast", "4 Water", "5 UI", "8 IgnoreBullets", "9 Bullets",
                "10 Stars", "11 IgnorePlayers", "12 Players", "13 Zone", "14 Nametags", "15 Asteroids", "16 Crystals",
                "17 Background", "18 RadarOnly", "19 Ground", "20 Midground", "30 Hidden", "31 ForegroundUI" };
            foreach (string entry in table)
            {
                int space = entry.IndexOf(' ');
                names[int.Parse(entry.Substring(0, space))] = entry.Substring(space + 1);
            }
        }

        public int value;

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static void Subscribe()
        {
            EngineHost.AfterFixedStep -= Simulate;
            EngineHost.AfterFixedStep += Simulate;
        }

        internal static void Register(Rigidbody2D body)
        {
            if (!bodies.Contains(body)) bodies.Add(body);
            Subscribe();
        }

        internal static void Register(Collider2D c)
        {
            if (!colliders.Contains(c)) colliders.Add(c);
            Subscribe();
        }

        internal static void Forget(Collider2D c)
        {
            colliders.Remove(c);
            touching.RemoveWhere(p => ReferenceEquals(p.Item1, c) || ReferenceEquals(p.Item2, c));
        }

        static void Simulate(float dt)
        {
            bodies.RemoveAll(b => b == null);
            colliders.RemoveAll(c => c == null);
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (body != null && body.gameObject.activeInHierarchy)
                {
                    body.Simulate(dt);
                }
            }

            var live = new List<(Collider2D c, Bounds b, Rigidbody2D rb)>();
            foreach (Collider2D c in colliders)
            {
                if (c.Live) live.Add((c, c.bounds, c.attachedRigidbody));
            }
            live.Sort((a, b) => a.b.min.x.CompareTo(b.b.min.x));

            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count && live[j].b.min.x <= live[i].b.max.x; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (a.rb == null && b.rb == null || a.rb != null && ReferenceEquals(a.rb, b.rb) || a.c.gameObject == b.c.gameObject)
                        continue;
                    if (a.b.min.y > b.b.max.y || b.b.min.y > a.b.max.y)
                        continue;
                    var pair = a.c.GetInstanceID() < b.c.GetInstanceID() ? (a.c, b.c) : (b.c, a.c);
                    now.Add(pair);
                    if (!touching.Contains(pair)) entered.Add(pair);
                }
            }
            // Only enter messages are sent, so pairs that stay overlapping or separate get no
            // OnTriggerStay2D, OnTriggerExit2D, OnCollisionStay2D or OnCollisionExit2D, all of
            // which Unity sends.
            touching.Clear();
            touching.UnionWith(now);

            foreach (var (a, b) in entered)
            {
                if (!a.Live || !b.Live) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter2D", b);
                    Send(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter2D", MakeCollision(a, b));
                    Send(b, "OnCollisionEnter2D", MakeCollision(b, a));
                }
            }
        }

        static Collision2D MakeCollision(Collider2D own, Collider2D other)
        {
            Rigidbody2D ownRb = own.attachedRigidbody, otherRb = other.attachedRigidbody;
            Vector2 v = (otherRb != null ? otherRb.velocity : Vector2.zero) - (ownRb != null ? ownRb.velocity : Vector2.zero);
            return new Collision2D { collider = other, otherCollider = own, rigidbody = otherRb, relativeVelocity = v };
        }

        static void Send(Collider2D target, string message, object arg)
        {
            GameObject go = target.gameObject;
            Rigidbody2D rb = target.attachedRigidbody;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != go)
            {
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        static float SqrDistanceToBox(Bounds b, Vector2 p)
        {
            float dx = Math.Max(Math.Max(b.min.x - p.x, 0f), p.x - b.max.x);
            float dy = Math.Max(Math.Max(b.min.y - p.y, 0f), p.y - b.max.y);
            return dx * dx + dy * dy;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                if (c.Live && InMask(c, layerMask) && SqrDistanceToBox(c.bounds, point) <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            RaycastHit2D best = default;
            float bestT = float.PositiveInfinity;
            foreach (Collider2D c in colliders)
            {
                if (!c.Live || !InMask(c, layerMask)) continue;
                Bounds b = c.bounds;
                float tMin = 0f, tMax = distance;
                if (Slab(origin.x, dir.x, b.min.x, b.max.x, ref tMin, ref tMax) && Slab(origin.y, dir.y, b.min.y, b.max.y, ref tMin, ref tMax) && tMin < bestT)
                {
                    bestT = tMin;
                    best = new RaycastHit2D { collider = c, distance = tMin, point = origin + dir * tMin };
                }
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }
}
