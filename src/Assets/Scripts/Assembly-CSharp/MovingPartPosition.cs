using UnityEngine;

public class MovingPartPosition : MonoBehaviour
{
    [SerializeField] AnimationCurve m_animCurve;
    [SerializeField] Transform m_relativeTo;
    [SerializeField] Transform m_optionalBaseTransform;

    [Header("Offset based on controls")]
    [BitMask(typeof(eControlMask))] [SerializeField] int m_controlPositive;
    [BitMask(typeof(eControlMask))] [SerializeField] int m_controlNegative;
    [SerializeField] float m_speed;
    [SerializeField] float m_speedUpTime;

    float m_currRatio;
    float m_currSpeed;
    Mech m_mech;

    [Header("Offset and curve")]
    [SerializeField] Vector2 m_offset = Vector2.zero;
    Vector2 m_originalOffset = Vector2.zero;

    [Header("Offset relative to angle of other parts")]
    [Tooltip("Degrees rotation to play through full curve")]
    [SerializeField] float m_angleMultiplier = 360.0f;

    // Use this for initialization
    void Awake ()
    {
        // Captured once, so each frame places the part from its authored spot instead of
        // compounding offsets.
        m_originalOffset = transform.localPosition;
        m_mech = GetComponentInParent<Mech>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        float currentRatio = 0.0f;

        if (m_optionalBaseTransform != null || transform.parent != null)
        {
            if ( m_relativeTo != null)
            {
                if (m_angleMultiplier > 0.0f)
                {
                    float baseAngle = m_optionalBaseTransform == null ? transform.parent.localEulerAngles.z : m_optionalBaseTransform.eulerAngles.z;
                    float angleToRelative = Mathf.DeltaAngle(baseAngle, m_relativeTo.eulerAngles.z);
                    // For example, an angle difference of 45 degrees with the default 360 gives a
                    // ratio of 0.125.
                    currentRatio = Mathf.Repeat(angleToRelative, m_angleMultiplier) / m_angleMultiplier;
                }
            }
        }

        if ( m_speed != 0.0f)
        {
            if ( m_mech != null)
            {
                float goalSpeedRatio = 0.0f;
                if (m_mech.GetAnyControlVisuallyOn(m_controlPositive))
                {
                    goalSpeedRatio++;
                }
                if (m_mech.GetAnyControlVisuallyOn(m_controlNegative))
                {
                    goalSpeedRatio--;
                }

                float deltaTime = Time.deltaTime;
                if ( SystemReplay.GetReplaying())
                {
                    // Scaled by playback speed during replay, matching the other moving parts.
                    deltaTime *= SystemReplay.GetPlaybackSpeed();
                }

                if (m_speedUpTime <= 0.0f)
                {
                    // Instant stop / go
                    m_currSpeed = m_speed * goalSpeedRatio;
                }
                else
                {
                    // Slow stop / go
                    float acceleration = (1.0f / m_speedUpTime) * Mathf.Abs(m_speed);
                    m_currSpeed = Utils.AccelerateWithDampeningQuickStop(m_currSpeed, m_speed, acceleration, deltaTime, goalSpeedRatio);
                }

                // Accumulates without bound; wrapping happens after the angle ratio is added.
                m_currRatio += m_currSpeed * deltaTime;

                currentRatio += m_currRatio;
            }
        }

        // Set position
        currentRatio = Mathf.Repeat(currentRatio, 1.0f);
        // The curve maps the wrapped ratio to how far along m_offset to go.
        currentRatio = m_animCurve.Evaluate( currentRatio);
        // For example, a curve value of 0.5 with an offset of (2,0) puts the part 1 unit right of
        // its start.
        transform.localPosition = m_originalOffset + (currentRatio * m_offset);
    }
}
