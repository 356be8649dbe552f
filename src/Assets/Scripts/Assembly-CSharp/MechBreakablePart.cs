/*
 * Lets a mech part break off under a sudden jolt. While attached it stays kinematic with its
 * collider off and follows the root body. Each physics step outside replay it measures how fast
 * the root body's velocity at the part's position changed. Above m_breakVelocity it rolls
 * m_breakChance; on success the part detaches, keeps its world pose, takes that velocity and gets
 * a random spin.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class MechBreakablePart : MonoBehaviour
{
    bool m_broken;

    [Tooltip("> 500 is a decent hit")]
    [SerializeField] float m_breakVelocity = 500.0f;
    [SerializeField] float m_breakChance = 0.1f;
    [SerializeField] float m_maxSpin = 640.0f;

    Rigidbody2D m_body;

    Rigidbody2D m_mechBody;

    Vector2 m_prevVel = Vector2.zero;

    Collider2D m_collider;

    void Awake()
    {
        gameObject.layer = 14;
        m_body = GetComponent<Rigidbody2D>();
        m_body.isKinematic = true;
        m_mechBody = transform.root.GetComponent<Rigidbody2D>();
        m_collider = GetComponent<Collider2D>();
        if (m_collider != null)
        {
            m_collider.enabled = false;
        }
    }

    void FixedUpdate()
    {
        if (m_broken)
        {
            return;
        }
        if (Time.fixedDeltaTime <= 0.0f || SystemGame.GetReplayActive())
        {
            return;
        }
        Vector2 velAtWorld = m_mechBody.GetPointVelocity(transform.position);

        // Change in point velocity per second. For example, going from (0,0) to (0,-15) in a 0.02
        // s step gives 750, which is over the default 500.
        float accel = (((m_prevVel - velAtWorld) / Time.fixedDeltaTime)).magnitude;
        if (accel > m_breakVelocity && UnityEngine.Random.value < m_breakChance)
        {
            m_broken = true;
            transform.SetParent(null, true);
            m_body.isKinematic = false;
            m_body.velocity = velAtWorld;
            m_body.angularVelocity = UnityEngine.Random.value * m_maxSpin;
            if (m_collider)
            {
                m_collider.enabled = true;
            }
        }
        m_prevVel = velAtWorld;
    }
}
