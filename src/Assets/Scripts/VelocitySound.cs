using UnityEngine;
using System;


/// <summary>
/// Plays the strongest matching sound cue when the velocity change after a collision passes an
/// entry's threshold.
/// </summary>
public class VelocitySound : MonoBehaviour
{
    [SerializeField]
    SoundData[] m_data = null;

    /// <summary>
    /// The minimum amount of time between a sound playing
    /// </summary>
    [SerializeField]
    float m_minRepeatTime = 0;

    [SerializeField]
    bool m_debugPrintVelocity = false;

    //--------------------------------------------------------------------------------------------
    float m_timeSincePlayed = 0;
    /// <summary>
    /// One timer per m_data entry, allocated once in Start.
    /// </summary>
    float[] m_timesSincePlayed = null;

    Vector2 m_prevPos = Vector2.zero;
    Vector2 m_prevVel = Vector2.zero;

    Transform m_transform = null;
    Rigidbody2D m_body = null;
    int m_collisionMask;

    /// <summary>
    /// Shifts the last position so a teleport is not read as speed. This only matters when there is
    /// no Rigidbody2D.
    /// </summary>
    public void IgnoreOffset(Vector2 offset)
    {
        m_prevPos += offset;
    }

    //--------------------------------------------------------------------------------------------
    void Start()
    {
        m_transform = transform;
        m_body = GetComponent<Rigidbody2D>();
        m_prevPos = m_transform.position;
        m_timesSincePlayed = new float[m_data.Length];

        if(m_body != null)
            m_prevVel = m_body.velocity;
    }

    void FixedUpdate()
    {
        if(Time.fixedDeltaTime <= 0 || SystemGame.GetReplayActive())
            return;

        //figure out the velocity
        Vector2 velocity = Vector2.zero;
        if (m_body != null)
        {
            velocity = m_body.velocity;
        }
        else
        {
            velocity = (m_prevPos - (Vector2)m_transform.position) / Time.fixedDeltaTime;
        }

        // This is a change per second. A change of 0.5 over a 0.02 step gives 25.
        float velChange = (m_prevVel - velocity).magnitude / Time.fixedDeltaTime;

        m_prevPos = m_transform.position;
        m_prevVel = velocity;

        m_timeSincePlayed += Time.fixedDeltaTime;

        for (int i = 0; i < m_data.Length; ++i)
        {
            m_timesSincePlayed[i] += Time.fixedDeltaTime;
        }

        //dont play anything if we havent waited the min amount of time
        if(m_timeSincePlayed < m_minRepeatTime)
        {
            // Collisions entered during the cooldown are thrown away, not kept for later.
            m_collisionMask = 0;
            return;
        }

        //try to find a velocity change thats above the min velocity
        //use the highest it can find
        SoundData maxVelSound = null;
        int maxVelIndex = -1;

        // Picks the entry with the highest threshold that is exceeded and whose layers match. On a
        // tie the earlier entry wins.
        for(int i = 0; i < m_data.Length; ++i)
        {
            if(velChange > m_data[i].m_minVelocity)
                if((m_data[i].m_layerMask.value & m_collisionMask) != 0 )
                if (maxVelSound == null || m_data[i].m_minVelocity > maxVelSound.m_minVelocity)
                {
                    maxVelIndex = i;
                    maxVelSound = m_data[i];
                }
        }

        //play the most severe sound
        if (maxVelSound != null && m_timesSincePlayed[maxVelIndex] > maxVelSound.m_minRepeatTime)
        {
            if(m_debugPrintVelocity)
                Debug.Log("Velocity Change: " + velChange);

            // With min 10, max 30 and a change of 20, this gives 0.5. Mathf.Lerp clamps, so
            // anything above max plays at the max volume and pitch.
            float ratio = (velChange - maxVelSound.m_minVelocity) / (maxVelSound.m_maxVelocity - maxVelSound.m_minVelocity);

            float volume = Mathf.Lerp(maxVelSound.m_minVolume, maxVelSound.m_maxVolume, ratio);
            float pitch = Mathf.Lerp(maxVelSound.m_minPitch, maxVelSound.m_maxPitch, ratio);

            AudioSource audio = SystemAudio.PlayWithVolumePitch(maxVelSound.cue, transform,volume,pitch);
            // The camera only shakes when a sound actually started.
            if(maxVelSound.m_screenShakeIntensity > 0 && audio != null)
                CameraGame.Interface.Shake(volume * maxVelSound.m_screenShakeIntensity, .1f,.3f);

            //reset timers
            m_timeSincePlayed = 0;
            // Both the shared cooldown and this entry's own cooldown restart.
            m_timesSincePlayed[maxVelIndex] = 0;
        }

        m_collisionMask = 0;
    }

    void OnEnable()
    {
        // Drops contacts recorded before the component was enabled.
        m_collisionMask = 0;
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        // One bit per layer index, matched against each entry's LayerMask value.
        m_collisionMask |= 1 << col.gameObject.layer;
    }

    //--------------------------------------------------------------------------------------------
    [System.Serializable]
    class SoundData
    {
        public AudioCue cue = null;

        /// <summary>
        /// The sound will play at this volume when the objext is moving at "minVelocity"
        /// </summary>
        public float m_minVolume = 1;

        public float m_maxVolume = 1;

        /// <summary>
        /// The sound is "triggered" when the rigidbodys velocity changes by more than this value (and the colliding object is in the layer mask)
        /// </summary>
        public float m_minVelocity = 0;

        /// <summary>
        /// Amount of time to wati until restarting the sound
        /// </summary>
        public float m_minRepeatTime = 0;

        /// <summary>
        /// pitch values when the object is moving at the minimum velocity
        /// </summary>
        public float m_minPitch = 1;

        /// <summary>
        /// if there is velocity greater than the min velocity, this is the strongest the pitch will be.
        /// </summary>
        public float m_maxPitch = 1;

        public float m_maxVelocity = 100;


        /// <summary>
        /// Layer mask - if the collision doesnt have an object in its layerMask, it wont play
        /// </summary>
        public LayerMask m_layerMask = ~0;

        /// <summary>
        /// The strength of the camera shake - if > 0 the camera will shake based on the velocity change
        /// </summary>
        public float m_screenShakeIntensity = 0;
    }
}
