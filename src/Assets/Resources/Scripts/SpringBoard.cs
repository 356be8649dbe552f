/*
 * Drives a 2D spring from a level control: each physics step, the connected anchor is placed along
 * this object's up direction from its parent, at a distance set by the control's mechanical state.
 */
using UnityEngine;

public class SpringBoard : MonoBehaviour
{
    [SerializeField] eControl m_controlId;
    [SerializeField] float m_offSpringDist = 0f;
    [SerializeField] float m_onSpringDist = 1f;

    LevelControls m_controls;
    SpringJoint2D m_spring;

    void Awake()
    {
        m_controls = GetComponentInParent<LevelControls>();
        m_spring = GetComponent<SpringJoint2D>();
    }

    void FixedUpdate()
    {
        if (m_controls == null)
        {
            return;
        }

        // Adds an offset to the joint's current distance: a distance of 2, with the control on and
        // an on-offset of 1, places the anchor 3 units away.
        float dist = m_spring.distance + (m_controls.GetControlMechanicallyOn(m_controlId) ? m_onSpringDist : m_offSpringDist);
        // Auto-configuration is turned off so the anchor set below is kept.
        m_spring.autoConfigureConnectedAnchor = false;
        m_spring.connectedAnchor = transform.parent.position + (transform.rotation * (Vector2.up * dist));
    }
}
