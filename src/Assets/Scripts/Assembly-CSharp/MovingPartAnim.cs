/*
 * Drives a sprite animation's normalized time each frame instead of letting it play. One part of
 * the time comes from how far m_relativeTo is rotated against the parent or base transform. The
 * other part comes from a speed that builds up while the mech's positive or negative controls are
 * visually on. The two ratios are added and wrapped into 0..1.
 */
using UnityEngine;

public class MovingPartAnim : MonoBehaviour {

    [SerializeField] Transform m_relativeTo;
    [SerializeField] Transform m_optionalBaseTransform;

    #region Anim based on controls
    [Header("Anim based on controls")]
    [BitMask(typeof(eControlMask))] [SerializeField] int m_controlPositive;
    [BitMask(typeof(eControlMask))] [SerializeField] int m_controlNegative;
    [SerializeField] float m_speed;
    [SerializeField] float m_speedUpTime;
    #endregion

    #region Offset relative to angle of other parts
    [Header("Offset relative to angle of other parts")]
    [Tooltip("Degrees rotation to play through full anim")]
    [SerializeField] float m_angleMultiplier = 360.0f;
    #endregion

    #region Optional sprite component override
    [Header("Optional sprite component override")]
    [SerializeField] PowerTools.SpriteAnim m_spriteAnim;
    #endregion

    
    /// <summary>
    /// Control-driven progress, accumulated without wrapping; only its sum with the angle ratio
    /// gets wrapped.
    /// </summary>
    float m_currRatio;
    float m_currSpeed;

    Mech m_mech;

    void Awake(){
        m_mech = GetComponentInParent<Mech>();

        if (m_spriteAnim == null)
        {
            m_spriteAnim = GetComponent<PowerTools.SpriteAnim>();
        }
    }

    void Update(){
        if (m_spriteAnim == null)
        {
            return;
        }

        float newAngRatio = 0.0f;

        if (m_optionalBaseTransform != null || transform.parent != null)
        {
            if (m_relativeTo != null)
            {
                if (m_angleMultiplier > 0.0f)
                {
                    float baseAngle = m_optionalBaseTransform == null ? transform.parent.localEulerAngles.z : m_optionalBaseTransform.eulerAngles.z;
                    float angleToRelative = Mathf.DeltaAngle( baseAngle, m_relativeTo.eulerAngles.z);
                    // Example: a 90 degree difference with the default 360 gives 0.25; -90 repeats
                    // to 270 and gives 0.75.
                    newAngRatio = Mathf.Repeat( angleToRelative, m_angleMultiplier) / m_angleMultiplier;
                }
            }
        }

        if (m_speed != 0.0f)
        {
            if (m_mech != null )
            {
                float goalSpeedRatio = 0.0f;
                if (m_mech.GetAnyControlVisuallyOn(m_controlPositive))
                {
                    // Positive adds 1 and negative subtracts 1, so both on at once cancel to 0.
                    goalSpeedRatio++;
                }
                if (m_mech.GetAnyControlVisuallyOn(m_controlNegative))
                {
                    goalSpeedRatio--;
                }

                float deltaTime = Time.deltaTime;
                if (SystemReplay.GetReplaying())
                {
                    // Scaled so the animation tracks replay playback speed.
                    deltaTime *= SystemReplay.GetPlaybackSpeed();
                }

                // A zero or negative m_speedUpTime changes speed at once. Positive values use an
                // acceleration of |m_speed| divided by m_speedUpTime; for example, speed 2 and 0.5
                // s give 4 per second squared.
                if (m_speedUpTime <= 0.0f)
                {
                    // Instant stop / go
                    m_currSpeed = m_speed * goalSpeedRatio;
                }
                if (m_speedUpTime > 0.0f)
                {
                    // Slow stop / go
                    float acceleration = (1.0f / m_speedUpTime) * Mathf.Abs(m_speed);
                    m_currSpeed = Utils.AccelerateWithDampeningQuickStop(m_currSpeed, m_speed, acceleration, deltaTime, goalSpeedRatio);
                }

                m_currRatio += m_currSpeed * deltaTime;

                newAngRatio += m_currRatio;
            }
        }

        // Set animation
        newAngRatio = Mathf.Repeat(newAngRatio, 1.0f);
        m_spriteAnim.SetNormalizedTime( newAngRatio);
    }
}
