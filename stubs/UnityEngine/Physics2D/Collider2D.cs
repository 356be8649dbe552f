// Stand-in for Unity's UnityEngine.Collider2D, CircleCollider2D, BoxCollider2D, EdgeCollider2D and PolygonCollider2D (plain 2D physics; see README).
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // The first Rigidbody2D on this GameObject or its parents.
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers) => Physics2D.IsTouchingLayers(this, layerMask);

        // World-space shape from the transform (position, rotation, lossyScale) and offset; null if none.
        internal virtual PhysicsShape2D GetShape() => null;

        internal Vector2 WorldPoint(Vector2 local) => transform.TransformPoint(new Vector3(local.x, local.y, 0f));

        internal PhysicsShape2D ShapeFromLocalPoints(Vector2[] local, bool solid)
        {
            if (local == null || local.Length == 0) return null;
            var world = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) world[i] = WorldPoint(local[i] + offset);
            return PhysicsShape2D.MakePolygon(world, solid);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape2D GetShape()
        {
            Vector3 s = transform.lossyScale;
            return PhysicsShape2D.MakeCircle(WorldPoint(offset), radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override PhysicsShape2D GetShape()
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            return ShapeFromLocalPoints(new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) }, true);
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override PhysicsShape2D GetShape() => ShapeFromLocalPoints(points, false);
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override PhysicsShape2D GetShape() => ShapeFromLocalPoints(points, true);
    }
}
