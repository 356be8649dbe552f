// Stand-in for Unity's UnityEngine.Physics2D (plain 2D physics: integration, overlaps and callbacks, queries; no collision response; see README).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        static Vector2 s_gravity = new Vector2(0f, -9.81f);
        // Colliders touching since the last step, keyed by the pair of colliders.
        static Dictionary<PairKey, Pair> s_pairs = new Dictionary<PairKey, Pair>();

        static Physics2D()
        {
            Engine.OnReset += ResetState;
        }

        public static Vector2 gravity { get => s_gravity; set => s_gravity = value; }

        // ---- layer collision matrix (every layer collides with every layer) ----

        public static int GetLayerCollisionMask(int layer) => AllLayers;

        static void ResetState()
        {
            s_gravity = new Vector2(0f, -9.81f);
            s_pairs = new Dictionary<PairKey, Pair>();
        }

        // ---- queries ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, 0f, direction, distance, c => MaskAccepts(c, layerMask));
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, c => MaskAccepts(c, layerMask)).ToArray();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, c => MaskAccepts(c, layerMask));
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        // Fills results (nearest first) up to its length; returns the count.
        public static int CircleCast(Vector2 origin, float radius, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, contactFilter.Accepts);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, c => MaskAccepts(c, layerMask)).ToArray();
        }

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            List<Collider2D> found = Overlap(PhysicsShape2D.MakeCircle(point, radius), contactFilter.Accepts);
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Overlap(PhysicsShape2D.MakeCircle(point, radius), c => MaskAccepts(c, layerMask)).ToArray();
        }

        static bool MaskAccepts(Collider2D c, int layerMask)
        {
            return (layerMask & (1 << c.gameObject.layer)) != 0;
        }

        // Sweep (radius 0: a ray) against every accepted collider; hits sorted by distance.
        static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            if (distance < 0f) distance = 0f;
            foreach (Collider2D c in LiveColliders())
            {
                if (!accept(c)) continue;
                PhysicsShape2D s = c.GetShape();
                if (s == null) continue;
                if (!s.Cast(origin, dir, distance, radius, out float d, out Vector2 point, out Vector2 normal)) continue;
                hits.Add(new RaycastHit2D
                {
                    m_collider = c,
                    m_distance = d,
                    m_point = point,
                    m_normal = normal,
                    m_centroid = origin + dir * d
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static List<Collider2D> Overlap(PhysicsShape2D shape, Func<Collider2D, bool> accept)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders())
            {
                if (!accept(c)) continue;
                PhysicsShape2D s = c.GetShape();
                if (s != null && PhysicsShape2D.Overlap(shape, s, out _, out _)) found.Add(c);
            }
            return found;
        }

        // Enabled colliders on active GameObjects whose body (if any) is simulated.
        static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                Rigidbody2D body = c.attachedRigidbody;
                if (body != null && !body.simulated) continue;
                list.Add(c);
            }
            return list;
        }

        // ---- contacts ----

        internal static bool IsTouchingLayers(Collider2D c, int layerMask)
        {
            if (c == null) return false;
            foreach (Pair p in s_pairs.Values)
            {
                Collider2D other = ReferenceEquals(p.a, c) ? p.b : ReferenceEquals(p.b, c) ? p.a : null;
                if (other != null && (layerMask & (1 << other.gameObject.layer)) != 0) return true;
            }
            return false;
        }

        // ---- the fixed step ----

        // Called by the engine loop each fixed step: integrates the bodies, then finds overlaps and sends the callbacks.
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            Integrate(dt);
            UpdateContacts();
        }

        sealed class Move
        {
            public Rigidbody2D body;
            public Vector2 position;
            public float rotation;
            public bool rotate;
            public int depth;
        }

        /// <summary>
        /// Bodies are only moved here, never pushed apart and never held by joints; Unity's solver
        /// also resolves overlaps and joint constraints after integrating.
        /// </summary>
        static void Integrate(float dt)
        {
            var moves = new List<Move>();
            foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (b == null || !b.gameObject.activeInHierarchy) continue;
                Vector2 force = b.m_force;
                float torque = b.m_torque;
                b.m_force = Vector2.zero;
                b.m_torque = 0f;
                if (!b.simulated) continue;

                Transform t = b.transform;
                Vector2 pos = t.position;
                float angle = t.eulerAngles.z;
                var move = new Move { body = b, position = pos, rotation = angle };

                if (b.bodyType == RigidbodyType2D.Dynamic)
                {
                    Vector2 v = b.velocity;
                    float w = b.angularVelocity;
                    v += (s_gravity * b.gravityScale + force / b.mass) * dt;
                    if (torque != 0f) w += torque / b.inertia * Mathf.Rad2Deg * dt;
                    v *= 1f / (1f + dt * b.drag);
                    w *= 1f / (1f + dt * b.angularDrag);
                    RigidbodyConstraints2D k = b.constraints;
                    if ((k & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
                    if ((k & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
                    if ((k & RigidbodyConstraints2D.FreezeRotation) != 0) w = 0f;
                    b.velocity = v;
                    b.angularVelocity = w;

                    // Move the centre of mass by v and turn about it by w.
                    Vector2 com = b.worldCenterOfMass;
                    Vector2 arm = com - pos;
                    float turn = w * dt;
                    float rad = turn * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
                    Vector2 armTurned = new Vector2(arm.x * cos - arm.y * sin, arm.x * sin + arm.y * cos);
                    move.position = com + v * dt - armTurned;
                    move.rotation = angle + turn;
                    move.rotate = turn != 0f;
                }
                else if (!b.m_hasMovePosition)
                {
                    // Kinematic and static bodies stay put here unless MovePosition was called; in
                    // Unity a kinematic body also moves by its velocity.
                    continue;
                }

                if (b.m_hasMovePosition) move.position = b.m_movePosition;
                b.m_hasMovePosition = false;
                for (Transform p = t.parent; p != null; p = p.parent) move.depth++;
                moves.Add(move);
            }

            // Parents first: each body ends at its own world pose, as bodies move independently of their parents.
            moves.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Move m in moves)
            {
                Transform t = m.body.transform;
                Vector3 p = t.position;
                t.position = new Vector3(m.position.x, m.position.y, p.z);
                if (m.rotate)
                {
                    Vector3 e = t.eulerAngles;
                    t.eulerAngles = new Vector3(e.x, e.y, m.rotation);
                }
            }
        }

        sealed class Entry
        {
            public Collider2D collider;
            public PhysicsShape2D shape;
            public Rigidbody2D body;
        }

        sealed class Pair
        {
            public Collider2D a, b;
            public bool trigger;
            public Vector2 point, normal; // normal points from b towards a
        }

        // Order-independent key of two colliders, by reference.
        readonly struct PairKey : IEquatable<PairKey>
        {
            readonly Collider2D m_a, m_b;
            public PairKey(Collider2D a, Collider2D b) { m_a = a; m_b = b; }
            public bool Equals(PairKey o) => (ReferenceEquals(m_a, o.m_a) && ReferenceEquals(m_b, o.m_b)) || (ReferenceEquals(m_a, o.m_b) && ReferenceEquals(m_b, o.m_a));
            public override bool Equals(object obj) => obj is PairKey k && Equals(k);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(m_a) ^ RuntimeHelpers.GetHashCode(m_b);
        }

        static void UpdateContacts()
        {
            var entries = new List<Entry>();
            foreach (Collider2D c in LiveColliders())
            {
                PhysicsShape2D s = c.GetShape();
                if (s != null) entries.Add(new Entry { collider = c, shape = s, body = c.attachedRigidbody });
            }

            // Bodies joined by an enabled joint without enableCollision don't touch each other.
            var joined = new Dictionary<Rigidbody2D, List<Rigidbody2D>>(ReferenceEqualityComparer.Instance);
            foreach (Joint2D j in Object.FindObjectsOfType<Joint2D>())
            {
                if (j == null || !j.enabled || j.enableCollision) continue;
                Rigidbody2D a = j.attachedRigidbody, b = j.connectedBody;
                if (a == null || b == null) continue;
                if (!joined.TryGetValue(a, out List<Rigidbody2D> la)) joined[a] = la = new List<Rigidbody2D>();
                if (!joined.TryGetValue(b, out List<Rigidbody2D> lb)) joined[b] = lb = new List<Rigidbody2D>();
                la.Add(b);
                lb.Add(a);
            }

            var now = new Dictionary<PairKey, Pair>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry ea = entries[i];
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry eb = entries[j];
                    if (ea.body != null && ReferenceEquals(ea.body, eb.body)) continue;
                    if (ea.body != null && eb.body != null && joined.TryGetValue(ea.body, out List<Rigidbody2D> partners) && partners.Exists(x => ReferenceEquals(x, eb.body))) continue;
                    bool trigger = ea.collider.isTrigger || eb.collider.isTrigger;
                    // As in Unity: triggers need a body on one side, collisions a dynamic body on one side.
                    if (trigger ? (ea.body == null && eb.body == null) : !(IsDynamic(ea.body) || IsDynamic(eb.body))) continue;
                    // Layers are not checked before this test; Unity skips pairs whose layers are
                    // turned off in its layer collision matrix.
                    if (!PhysicsShape2D.Overlap(ea.shape, eb.shape, out Vector2 point, out Vector2 normal)) continue;
                    var key = new PairKey(ea.collider, eb.collider);
                    // Keep the orientation of a pair that already touched.
                    if (s_pairs.TryGetValue(key, out Pair old) && ReferenceEquals(old.a, eb.collider))
                        now[key] = new Pair { a = eb.collider, b = ea.collider, trigger = trigger, point = point, normal = -normal };
                    else
                        now[key] = new Pair { a = ea.collider, b = eb.collider, trigger = trigger, point = point, normal = normal };
                }
            }

            Dictionary<PairKey, Pair> before = s_pairs;
            s_pairs = now;

            var events = new List<(Pair pair, string phase)>();
            foreach (KeyValuePair<PairKey, Pair> kv in now)
                events.Add((kv.Value, before.ContainsKey(kv.Key) ? "Stay" : "Enter"));
            foreach (KeyValuePair<PairKey, Pair> kv in before)
            {
                if (now.ContainsKey(kv.Key)) continue;
                // A pair whose collider was destroyed, disabled or deactivated is dropped without a message.
                if (!Usable(kv.Value.a) || !Usable(kv.Value.b)) continue;
                // Unity, with Physics2D.callbacksOnDisable at its default, still sends Exit
                // messages for pairs whose collider was disabled or destroyed.
                events.Add((kv.Value, "Exit"));
            }

            foreach ((Pair pair, string phase) in events)
            {
                if (pair.a == null || pair.b == null) continue;
                if (pair.trigger)
                {
                    SendBoth(pair.a, "OnTrigger" + phase + "2D", pair.b);
                    if (pair.a != null && pair.b != null) SendBoth(pair.b, "OnTrigger" + phase + "2D", pair.a);
                }
                else
                {
                    SendBoth(pair.a, "OnCollision" + phase + "2D", MakeCollision(pair.a, pair.b, pair.point, pair.normal));
                    if (pair.a != null && pair.b != null) SendBoth(pair.b, "OnCollision" + phase + "2D", MakeCollision(pair.b, pair.a, pair.point, -pair.normal));
                }
            }
        }

        static bool IsDynamic(Rigidbody2D b) => b != null && b.bodyType == RigidbodyType2D.Dynamic;

        static bool Usable(Collider2D c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // To the collider's GameObject and, if different, its body's GameObject (as Unity does).
        static void SendBoth(Collider2D self, string method, object arg)
        {
            GameObject go = self.gameObject;
            Rigidbody2D body = self.attachedRigidbody;
            GameObject bodyGo = body != null ? body.gameObject : null;
            if (go != null) MonoBehaviour.SendToObject(go, method, arg);
            if (bodyGo != null && !ReferenceEquals(bodyGo, go)) MonoBehaviour.SendToObject(bodyGo, method, arg);
        }

        // The collision as seen by self; normal points from other towards self.
        static Collision2D MakeCollision(Collider2D self, Collider2D other, Vector2 point, Vector2 normal)
        {
            Rigidbody2D selfBody = self.attachedRigidbody;
            Rigidbody2D otherBody = other.attachedRigidbody;
            Vector2 vSelf = selfBody != null ? selfBody.GetPointVelocity(point) : Vector2.zero;
            Vector2 vOther = otherBody != null ? otherBody.GetPointVelocity(point) : Vector2.zero;
            Vector2 rel = vOther - vSelf;
            // One contact is built per pair; Unity can report two for some shape pairs, such as
            // boxes resting face to face.
            var contact = new ContactPoint2D { m_point = point, m_normal = normal };
            return new Collision2D
            {
                m_collider = other,
                m_otherCollider = self,
                m_rigidbody = otherBody,
                m_contacts = new[] { contact },
                m_relativeVelocity = rel
            };
        }
    }
}
