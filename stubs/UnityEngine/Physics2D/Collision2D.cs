// Stand-in for Unity's UnityEngine.Collision2D, ContactPoint2D, RaycastHit2D and ContactFilter2D (plain 2D physics; see README).
namespace UnityEngine
{
    // A contact as seen by the receiver (otherCollider): normal points from collider (the other one) towards the receiver.
    public struct ContactPoint2D
    {
        internal Vector2 m_point, m_normal;

        public Vector2 point => m_point;
        public Vector2 normal => m_normal;
    }

    // Sent with OnCollisionEnter2D/Stay2D/Exit2D: collider is the other collider, otherCollider the receiver's.
    public class Collision2D
    {
        internal Collider2D m_collider, m_otherCollider;
        internal Rigidbody2D m_rigidbody;
        internal ContactPoint2D[] m_contacts;
        internal Vector2 m_relativeVelocity;

        public Collider2D collider => m_collider;
        public Collider2D otherCollider => m_otherCollider;
        public Rigidbody2D rigidbody => m_rigidbody;
        public ContactPoint2D[] contacts => m_contacts;
        // Velocity of the other body relative to the receiver's at the contact point.
        public Vector2 relativeVelocity => m_relativeVelocity;
        public Transform transform => m_rigidbody != null ? m_rigidbody.transform : (m_collider != null ? m_collider.transform : null);
        public GameObject gameObject => m_rigidbody != null ? m_rigidbody.gameObject : (m_collider != null ? m_collider.gameObject : null);
    }

    public struct RaycastHit2D
    {
        internal Vector2 m_centroid, m_point, m_normal;
        internal float m_distance;
        internal Collider2D m_collider;

        // Centre of the swept circle where it hit (the point itself for a ray).
        public Vector2 centroid { get => m_centroid; set => m_centroid = value; }
        public Vector2 point { get => m_point; set => m_point = value; }
        public Vector2 normal { get => m_normal; set => m_normal = value; }
        public float distance { get => m_distance; set => m_distance = value; }
        public Collider2D collider => m_collider;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        internal bool Accepts(Collider2D c)
        {
            if (!useTriggers && c.isTrigger) return false;
            if (useLayerMask && (layerMask.value & (1 << c.gameObject.layer)) == 0) return false;
            return true;
        }
    }
}
