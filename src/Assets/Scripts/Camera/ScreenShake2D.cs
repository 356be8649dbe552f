using UnityEngine;

// Shakes its object's local position and angle. Shake(intensity) starts a shake that fades out over m_duration;
// the offset is applied after other scripts move the object (LateUpdate) and taken back out the next frame.
public class ScreenShake2D : MonoBehaviour
{
    [SerializeField] private float m_maxOffset = 0.5f;    // offset at intensity 1 (units)
    [SerializeField] private float m_maxAngle = 0f;       // angle at intensity 1 (degrees)
    [SerializeField] private float m_duration = 0.5f;     // seconds for an intensity of 1 to fade out

    private float m_intensity;
    private Vector3 m_appliedOffset;
    private float m_appliedAngle;
    private Vector3 m_shakenPosition;
    private float m_shakenAngle;
    private bool m_applied;

    public void SetMaxOffset( float offset ) { m_maxOffset = offset; }
    public void SetMaxAngle( float angle ) { m_maxAngle = angle; }

    public void Shake( float intensity )
    {
        m_intensity = Mathf.Max( m_intensity, intensity );
    }

    private void LateUpdate()
    {
        // Take out last frame's shake, unless something else has placed the object since
        Vector3 basePos = transform.localPosition;
        float baseAngle = transform.localEulerAngles.z;
        if ( m_applied )
        {
            if ( basePos == m_shakenPosition )
                basePos -= m_appliedOffset;
            if ( Mathf.Approximately( baseAngle, m_shakenAngle ) )
                baseAngle -= m_appliedAngle;
        }

        m_appliedOffset = Vector3.zero;
        m_appliedAngle = 0f;
        if ( m_intensity > 0f )
        {
            float strength = m_intensity * m_intensity;
            m_appliedOffset = new Vector3( Random.Range( -1f, 1f ), Random.Range( -1f, 1f ), 0f ) * ( m_maxOffset * strength );
            m_appliedAngle = Random.Range( -1f, 1f ) * m_maxAngle * strength;
            m_intensity = m_duration > 0f ? Mathf.Max( 0f, m_intensity - Time.deltaTime / m_duration ) : 0f;
        }

        transform.localPosition = basePos + m_appliedOffset;
        transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, transform.localEulerAngles.y, baseAngle + m_appliedAngle );
        m_shakenPosition = transform.localPosition;
        m_shakenAngle = transform.localEulerAngles.z;
        m_applied = true;
    }
}
