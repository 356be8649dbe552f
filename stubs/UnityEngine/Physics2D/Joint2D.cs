// Stand-in for Unity's UnityEngine.Joint2D, AnchoredJoint2D, WheelJoint2D, HingeJoint2D, SpringJoint2D, JointMotor2D and JointSuspension2D (data only, no joint solver; see README).
namespace UnityEngine
{
    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }

    public struct JointSuspension2D
    {
        public float dampingRatio { get; set; }
        public float frequency { get; set; }
        public float angle { get; set; }
    }

    // Joints hold their data for the code to read and write; nothing constrains the bodies.
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }

    public class AnchoredJoint2D : Joint2D
    {
        Vector2 m_connectedAnchor;

        public Vector2 anchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;

        // With autoConfigureConnectedAnchor, the point matching the anchor: local to connectedBody, or in world space without one.
        public Vector2 connectedAnchor
        {
            get
            {
                if (!autoConfigureConnectedAnchor) return m_connectedAnchor;
                Vector3 world = transform.TransformPoint(new Vector3(anchor.x, anchor.y, 0f));
                return connectedBody != null ? (Vector2)connectedBody.transform.InverseTransformPoint(world) : (Vector2)world;
            }
            set => m_connectedAnchor = value;
        }

        // World positions of both anchors.
        internal Vector2 WorldAnchor => transform.TransformPoint(new Vector3(anchor.x, anchor.y, 0f));
        internal Vector2 WorldConnectedAnchor
        {
            get
            {
                Vector2 c = connectedAnchor;
                return connectedBody != null ? (Vector2)connectedBody.transform.TransformPoint(new Vector3(c.x, c.y, 0f)) : c;
            }
        }
    }

    public class WheelJoint2D : AnchoredJoint2D
    {
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; } = new JointMotor2D { motorSpeed = 0f, maxMotorTorque = 10000f };
        public JointSuspension2D suspension { get; set; } = new JointSuspension2D { dampingRatio = 0.7f, frequency = 2f, angle = 90f };
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
    }

    public class SpringJoint2D : AnchoredJoint2D
    {
        float m_distance = 1f;

        public SpringJoint2D() { autoConfigureConnectedAnchor = false; }

        public bool autoConfigureDistance { get; set; } = true;
        public float frequency { get; set; } = 1f;
        public float dampingRatio { get; set; }

        // With autoConfigureDistance, the current distance between the two anchors.
        public float distance
        {
            get => autoConfigureDistance ? (WorldAnchor - WorldConnectedAnchor).magnitude : m_distance;
            set => m_distance = value;
        }
    }
}
