/*
 * Drives a Mech in the menu scene toward target states that callers set through the MenuSet
 * methods. Each Update it presses or releases the body controls to reach a target height, turns an
 * optional canvas look-at point into a target magnet angle, and then rotates the magnet with
 * acceleration-limited velocity in UpdateMagnetArmAngle. A velocity requested while the object is
 * inactive is stored and applied in OnEnable. Awake caches the Mech and Rigidbody2D, and every
 * other method depends on them.
 */
using UnityEngine;


public class MenuMech : MonoBehaviour
{
    [SerializeField]
    private float m_magnetMaxSpeed = 44.0f;
    [SerializeField]
    private float m_magnetAccel = 88f;
    [SerializeField]
    private float m_magnetMinLerpSpeed = 5f;

    private Mech m_mech;
    private float m_targetMagnetAngle;
    private float m_targetBodyHeightRatio;

    private Rigidbody2D m_body;
    private float m_magnetVel;

    private Vector2 m_targetMagnetLookAt = Vector2.zero;

    /// <summary>
    /// Pending velocity held while the object is inactive. Zero means nothing is pending, so a zero
    /// velocity requested while inactive is never applied.
    /// </summary>
    private Vector2 m_startVelocity = Vector2.zero;

	private void OnEnable ()
    {
        if( m_startVelocity != Vector2.zero )
        {
            m_mech.GetComponent<Rigidbody2D>().velocity = m_startVelocity;
            m_startVelocity = Vector2.zero;
        }
    }

    public void SetVelocity( Vector2 vel )
    {
        // An active object gets the velocity at once and any pending value is cleared. An inactive
        // object keeps it until OnEnable.
        if( gameObject.GetActive() )
        {
            m_mech.GetComponent<Rigidbody2D>().velocity = vel;
            m_startVelocity = Vector2.zero;
        }
        else
        {
            m_startVelocity = vel;
        }
    }

    public void MenuSetTargetHeight( float ratio )
    {
        m_targetBodyHeightRatio = ratio;
    }

    public void MenuSetTargetMagnetAngle( float angle )
    {
        m_targetMagnetAngle = angle;
        // Clearing the look-at point makes the fixed angle take effect. Update only overwrites
        // m_targetMagnetAngle while the look-at point is nonzero.
        m_targetMagnetLookAt = Vector2.zero;
    }

    public void MenuSetTargetMagnetLookAt( Vector2 canvasPos )
    {
        // A canvas position of exactly zero means no look-at point, so a target at the canvas
        // origin is ignored.
        m_targetMagnetLookAt = canvasPos;
    }

    public void MenuSetControl( eControl control, bool on )
    {
        m_mech.MenuSetControl( control, on );
    }

    public Vector2 GetVelocity() { return m_body.velocity; }

    private void Awake()
    {
        m_mech = GetComponent<Mech>();
        m_targetBodyHeightRatio = m_mech.MenuGetBodyHeightRatio();
        m_targetMagnetAngle = m_mech.MenuGetMagnetAngle();
        m_body = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        // The magnet starts at Z = 220 degrees. UpdateMagnetArmAngle then turns it from there
        // toward the target angle.
        m_mech.MenuGetMagnet().eulerAngles = m_mech.MenuGetMagnet().eulerAngles.WithZ( 220f );
    }

    private void Update()
    {
        // A 0.05 dead band around the target stops the body from jittering. With a target of 0.5,
        // BodyUp is pressed below 0.45 and BodyDown above 0.55, and both are released in between
        // only if one is mechanically on.
        if( m_mech.MenuGetBodyHeightRatio() < m_targetBodyHeightRatio - 0.05f )
        {
            m_mech.MenuSetControl( eControl.BodyUp, true );
            m_mech.MenuSetControl( eControl.BodyDown, false );
        }
        else if( m_mech.MenuGetBodyHeightRatio() > m_targetBodyHeightRatio + 0.05f )
        {
            m_mech.MenuSetControl( eControl.BodyUp, false );
            m_mech.MenuSetControl( eControl.BodyDown, true );
        }
        else if( m_mech.GetControlMechanicallyOn( eControl.BodyUp ) || m_mech.GetControlMechanicallyOn( eControl.BodyDown ) )
        {
            m_mech.MenuSetControl( eControl.BodyUp, false );
            m_mech.MenuSetControl( eControl.BodyDown, false );
        }

        if( m_targetMagnetLookAt != Vector2.zero )
        {
            // The canvas point goes to screen space through the GUI canvas camera, then to world
            // space through the menu camera. The direction from the magnet to that point becomes
            // the target angle again every frame.
            var worldPos = CameraGameMenu.Get.GetCamera().ScreenToWorldPoint( Systems.Gui.GetCanvas().worldCamera.WorldToScreenPoint( m_targetMagnetLookAt ) );
            var dir = worldPos - m_mech.MenuGetMagnet().position;
            float angle = Utils.GetDirectionAngle( dir.normalized );
            m_targetMagnetAngle = angle;
        }

        UpdateMagnetArmAngle();
    }

    private void UpdateMagnetArmAngle()
    {
        // The first step turns the magnet at most m_magnetMinLerpSpeed degrees per second, which
        // is 0.083 degrees at 60 fps with the default 5. If that step reaches the target, the
        // magnet snaps there and the velocity logic is skipped.
        float magnetAngle = Mathf.MoveTowardsAngle( m_mech.MenuGetMagnet().eulerAngles.z, m_targetMagnetAngle, m_magnetMinLerpSpeed * Time.deltaTime );
        float deltaAngle = Mathf.DeltaAngle( magnetAngle, m_targetMagnetAngle );
        if( deltaAngle == 0 )
        {
            m_mech.MenuGetMagnet().eulerAngles = m_mech.MenuGetMagnet().eulerAngles.WithZ( magnetAngle );
        }
        else
        {
            // Braking test. diffTime is the time needed to stop from the current velocity, and
            // displacementTime is about the time needed to cover the remaining angle at full
            // acceleration. With velocity 44, accel 88 and 11 degrees left, 0.5 >= sqrt(11/88) =
            // 0.35, so the magnet brakes. The square root never gets a negative argument because
            // deltaAngle and maxDeltaVel share a sign.
            float maxDeltaVel = Mathf.Sign( deltaAngle ) * m_magnetAccel;
            var diffTime = Mathf.Abs( m_magnetVel / maxDeltaVel );
            var displacementTime = Mathf.Sqrt( deltaAngle / maxDeltaVel );

            if( displacementTime <= diffTime )
            {
                m_magnetVel = Mathf.MoveTowards( m_magnetVel, 0.0f, m_magnetAccel * Time.deltaTime );
            }
            else
            {
                m_magnetVel = Utils.AccelerateWithDampening( m_magnetVel, m_magnetMaxSpeed, m_magnetAccel, Time.deltaTime, Mathf.Sign( deltaAngle ) );
            }

            // The velocity step is added on top of the minimum-speed step already in magnetAngle.
            magnetAngle += m_magnetVel * Time.deltaTime;
            m_mech.MenuGetMagnet().eulerAngles = m_mech.MenuGetMagnet().eulerAngles.WithZ( magnetAngle );
            // The magnet counts as rotating only when it is more than 2 degrees from the target,
            // and the speed is passed as a magnitude. Both manual magnet controls are released on
            // each step that turns the magnet.
            m_mech.MenuSetMagnetRotating( deltaAngle < -2f || deltaAngle > 2f , Mathf.Abs( m_magnetVel ) );
            m_mech.MenuSetControl( eControl.MagnetLeft, false );
            m_mech.MenuSetControl( eControl.MagnetRight, false );
        }
    }
}
