/*
 * Sets a part's local z rotation each frame from up to three sources added together. These are the
 * angle of m_relativeTo against a base transform, the distance between them along a rotated
 * direction, and a spinning angle driven by mech or level controls. The spinning angle also picks
 * up rotation applied from outside, detected by comparing the current angle with the value written
 * last frame. When networked, the owner sends speed and angle through Photon. Other clients snap
 * on the first packet and then ease out the remaining difference.
 */
using UnityEngine;

public class MovingPartRotate : MonoBehaviour, IPunObservable
{
    [Tooltip("Degrees rotation per unit translated")]
    [SerializeField] float m_distanceMultiplier;

    [SerializeField] Transform m_relativeTo;
    [SerializeField] Transform m_optionalBaseTransform;
    #region Angle based on controls
    [Header("Angle based on controls")]
    [BitMask(typeof(eControlMask))] [SerializeField] int m_controlPositive;
    [BitMask(typeof(eControlMask))] [SerializeField] int m_controlNegative;
    [SerializeField] float m_speed;
    [SerializeField] float m_speedUpTime;
    #endregion

    #region Angle relative to other parts
    [Header("Angle relative to other parts")]
    [Tooltip("Degrees rotation per degree part's rotated")]
    [SerializeField] float m_angleMultiplier = 1.0f;
    [Tooltip("Direction movement is in relative to angle")]
    [SerializeField] Vector2 m_distanceDirection = Vector2.right;
    #endregion

    #region Set if not using mech controls
    [Header("Set if not using mech controls")]
    [SerializeField] LevelControls m_levelControls;
    #endregion

    #region Set if networked
    [Header("Set if networked")]
    [SerializeField] PhotonView m_net;
    [SerializeField] float m_netMinSpeed;
    [SerializeField] float m_netLerpSpeed;
    #endregion

    float m_currAngle;
    float m_currSpeed;
    Mech m_mech;

    /// <summary>
    /// Angle this component last wrote; a different current angle means something else rotated the
    /// part.
    /// </summary>
    float m_cachedAngle;

    /// <summary>
    /// Angular difference from the last received angle that is still to be worked into m_currAngle.
    /// </summary>
    float m_netAngOffset;
    bool m_firstSync = true;

    
    public float GetCurrentSpeed()
    {
        return m_currSpeed;
    }

    /// <summary>
    /// True when exactly one of the positive and negative controls is on; both on cancel out.
    /// </summary>
    public bool GetLevelControlsRotating()
    {
        float goalSpeedRatio = 0.0f;
        if (GetAnyControlOn(m_controlPositive))
        {
            goalSpeedRatio++;
        }
        if (GetAnyControlOn(m_controlNegative))
        {
            goalSpeedRatio--;
        }
        return Utils.ApproximatelyZero(goalSpeedRatio) == false;
    }

    public void Rotate( float angle)
    {
        m_currAngle += angle;
        transform.localEulerAngles = transform.localEulerAngles + new Vector3( 0.0f,0.0f, angle);

        // Advancing the cached angle along with the transform keeps Update from counting this
        // rotation a second time as an outside change.
        m_cachedAngle += angle;
    }

    void Awake(){
        m_mech = GetComponentInParent<Mech>();
        m_cachedAngle = transform.localEulerAngles.z;
    }
    
	void Update () {
        float goalAngle = 0.0f;

        if (m_relativeTo != null)
        {
            if (m_angleMultiplier != 0.0f)
            {
                float baseAngle = 0.0f;
                if (m_optionalBaseTransform != null)
                {
                    baseAngle = m_optionalBaseTransform.eulerAngles.z;
                }
                else if (transform.parent != null)
                {
                    baseAngle = transform.parent.localEulerAngles.z;
                }
                // Example: base 10, m_relativeTo at 40 and multiplier 2 give 60.
                goalAngle = Mathf.DeltaAngle( baseAngle, m_relativeTo.eulerAngles.z) * m_angleMultiplier;
            }

            if ( m_distanceMultiplier != 0.0f)
            {
                if (m_optionalBaseTransform != null || transform.parent != null)
                {
                    Vector2 distDir = (m_optionalBaseTransform == null ? transform.parent.rotation : m_optionalBaseTransform.rotation) * m_distanceDirection;
                    Vector2 pos = m_optionalBaseTransform == null ? transform.parent.position : m_optionalBaseTransform.position;
                    Vector2 dist = pos - (Vector2)m_relativeTo.transform.position;
                    // Distance along the rotated m_distanceDirection, times degrees per unit,
                    // wrapped into 0..360.
                    goalAngle += Mathf.Repeat( Vector2.Dot(dist, distDir) * m_distanceMultiplier, 360.0f);
                }
            }
        }

        if (m_speed != 0.0f)
        {
            if (m_net != null)
            {
                // diff starts as the whole offset. A positive m_netLerpSpeed or m_netMinSpeed each
                // replace it with a smaller step and take that step off the stored offset.
                float diff = m_netAngOffset;
                if (m_netLerpSpeed > 0)
                {
                    diff = Mathf.LerpAngle( 0, m_netAngOffset, m_netLerpSpeed * Time.deltaTime);
                    m_netAngOffset -= diff;
                }
                if (m_netMinSpeed > 0)
                {
                    diff = Mathf.MoveTowardsAngle(0, m_netAngOffset, m_netMinSpeed * Time.deltaTime);
                    m_netAngOffset -= diff;
                }
                m_currAngle += diff;
            }
            float goalSpeedRatio=0.0f;
            if ( GetAnyControlOn( m_controlPositive))
            {
                goalSpeedRatio ++;
            }
            if (GetAnyControlOn( m_controlNegative))
            {
                goalSpeedRatio --;
            }
            
            float deltaTime = Time.deltaTime;
            if (SystemReplay.GetReplaying())
            {
                deltaTime *= SystemReplay.GetPlaybackSpeed();
            }

            if (m_speedUpTime == 0.0f)
            {
                // Instant stop / go
                m_currSpeed = m_speed * goalSpeedRatio;
            }
            else
            {
                // Slow stop / go
                float acceleration = (1.0f / m_speedUpTime) * Mathf.Abs( m_speed);
                m_currSpeed = Utils.AccelerateWithDampeningQuickStop(m_currSpeed, m_speed, acceleration, deltaTime, goalSpeedRatio);
            }

            // DeltaAngle wraps the step into -180..180, so a 200 degree step in one frame acts as
            // -160.
            m_currAngle += Mathf.DeltaAngle( m_currAngle,m_currAngle + m_currSpeed * deltaTime);

            // See if part was moved independently of traget location
            // If that has happened, then we need to update target location to account for reset position
            m_currAngle += transform.localEulerAngles.z - m_cachedAngle;

            // Kept in 0..360 so the value cannot grow without bound.
            m_currAngle = Mathf.Repeat( m_currAngle, 360.0f);
            goalAngle += m_currAngle;
        }

        // With m_speed at zero, the rotation comes only from the relative-part terms.
        transform.localEulerAngles = new Vector3(0.0f,0.0f, goalAngle);
        m_cachedAngle = goalAngle;
    }

    /// <summary>
    /// Networked parts read the mechanical control state and others read the visual one. The mech
    /// is checked before level controls, and with neither set the result is false.
    /// </summary>
    private bool GetAnyControlOn( int controlMask)
    {
        if ( m_net == null)
        {
            if (m_mech != null && m_mech.GetAnyControlVisuallyOn(controlMask))
            {
                return true;
            }
            if ( m_levelControls != null && m_levelControls.GetAnyControlVisuallyOn(controlMask))
            {
                return true;
            }
        }
        else
        {
            if (m_mech != null && m_mech.GetAnyControlMechanicallyOn(controlMask))
            {
                return true;
            }
            if (m_levelControls != null && m_levelControls.GetAnyControlMechanicallyOn(controlMask))
            {
                return true;
            }
        }
        return false;
    }

    private void OnEnable()
    {
        // So the first packet after re-enabling snaps instead of easing.
        m_firstSync = true;
    }


    /// <summary>
    /// Written and read in the same order: speed first, then the angle packed by
    /// SystemNet.ConvertAngle and read back as a short.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (m_net == null)
        {
            return;
        }
        if (stream.isWriting)
        {
            stream.SendNext(m_currSpeed);
            stream.SendNext(SystemNet.ConvertAngle(transform.localEulerAngles.z));
        }
        else
        {
            m_currSpeed = (float)stream.ReceiveNext();
            float ang = SystemNet.ConvertAngle((short)stream.ReceiveNext());
            if (m_firstSync || m_netLerpSpeed <= 0.0f)
            {
                m_firstSync = false;
                m_netAngOffset = 0.0f;
                // m_cachedAngle is left unchanged, so the next Update treats this snap as an
                // outside rotation and folds it into m_currAngle.
                transform.localEulerAngles = new Vector3(0.0f, 0.0f, ang);
            }
            else
            {
                m_netAngOffset = Mathf.DeltaAngle( transform.localEulerAngles.z, ang);
            }
        }
    }
}
