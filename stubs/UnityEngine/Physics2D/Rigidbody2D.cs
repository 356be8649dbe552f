// Stand-in for Unity's UnityEngine.Rigidbody2D, RigidbodyType2D, ForceMode2D and RigidbodyConstraints2D (plain 2D physics; see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4
    }

    // Integrated by Physics2D.Simulate each fixed step; forces and torques accumulate until then, impulses act at once.
    public class Rigidbody2D : Component
    {
        float m_mass = 1f;
        Vector2 m_centerOfMass;
        bool m_centerOfMassSet;
        float m_inertia;
        bool m_inertiaSet;
        internal Vector2 m_force;
        internal float m_torque;
        internal bool m_hasMovePosition;
        internal Vector2 m_movePosition;

        public Vector2 velocity { get; set; }
        // Degrees per second.
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool simulated { get; set; } = true;
        public RigidbodyConstraints2D constraints { get; set; }

        public float mass
        {
            get => m_mass;
            set => m_mass = Mathf.Max(value, 0.0001f);
        }

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        // World position of the body (its transform); writing moves the transform at once.
        public Vector2 position
        {
            get => transform.position;
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        // World rotation about z in degrees (its transform).
        public float rotation
        {
            get => transform.eulerAngles.z;
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        // Local centre of mass: set by code, else the area-weighted centroid of the attached colliders.
        public Vector2 centerOfMass
        {
            get
            {
                if (m_centerOfMassSet) return m_centerOfMass;
                float area = 0f;
                Vector2 sum = Vector2.zero;
                foreach (PhysicsShape2D s in MassShapes())
                {
                    float a = s.Area(out Vector2 c);
                    area += a;
                    sum += c * a;
                }
                return area > 0f ? (Vector2)transform.InverseTransformPoint(sum / area) : Vector2.zero;
            }
            set { m_centerOfMass = value; m_centerOfMassSet = true; }
        }

        public Vector2 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        // Rotational inertia about the centre of mass, from the mass spread over the attached colliders' areas.
        public float inertia
        {
            get
            {
                if (m_inertiaSet) return m_inertia;
                Vector2 com = worldCenterOfMass;
                float area = 0f, moment = 0f;
                foreach (PhysicsShape2D s in MassShapes())
                {
                    area += s.Area(out _);
                    moment += s.AreaInertia(com);
                }
                // A body without solid colliders: a unit disc of its mass.
                return area > 0f && moment > 0f ? mass * moment / area : mass * 0.5f;
            }
            set { m_inertia = value; m_inertiaSet = true; }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else m_force += force;
        }

        // Force at a world point: also a torque from the lever arm about the centre of mass.
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            AddForce(force, mode);
            AddTorque(PhysicsShape2D.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / inertia * Mathf.Rad2Deg;
            else m_torque += torque;
        }

        // Linear velocity of the body at a world point, including its spin.
        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - worldCenterOfMass;
            float w = angularVelocity * Mathf.Deg2Rad;
            return velocity + new Vector2(-r.y * w, r.x * w);
        }

        // Moves the body to the position during the next physics step.
        public void MovePosition(Vector2 position)
        {
            m_hasMovePosition = true;
            m_movePosition = position;
        }

        // Enabled colliders (on this GameObject or its children) whose attached body is this one.
        internal List<Collider2D> AttachedColliders()
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
                if (c.enabled && ReferenceEquals(c.attachedRigidbody, this)) list.Add(c);
            return list;
        }

        IEnumerable<PhysicsShape2D> MassShapes()
        {
            foreach (Collider2D c in AttachedColliders())
            {
                if (c.isTrigger) continue;
                PhysicsShape2D s = c.GetShape();
                if (s != null) yield return s;
            }
        }
    }
}
