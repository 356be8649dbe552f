/*
 * Drives the ball's squash-and-stretch visuals and a few physics behaviours around it. Each
 * Update, a stretch is worked out from speed and blended with a bounce squash that UpdateBounce
 * starts when a backward circle cast finds a surface just left behind. Collision callbacks record
 * ground and magnet-arm contacts, a stuck flag and hit-ground/own-mech flags. FixedUpdate uses and
 * clears those contacts to push ball and arm apart, and moves the ball up when it falls out of
 * bounds or stays stuck. OnGained/OnDropped keep a holder count and switch the VelocitySound
 * components off while the ball is held.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    /// <summary>
    /// A collider whose name ends with this suffix counts as a magnet arm in OnCollisionEnter2D,
    /// which lets UpdateBallArmPushing push the ball and that arm's body apart.
    /// </summary>
    private static readonly string MAGNET_ARM_COLLIDER_NAME_END = "sionArm";
    private static readonly string TAG_RING = "Ring";

    /// <summary>
    /// Speed band for stretching in flight: at or below min there is no stretch, at or above max
    /// the scale reaches m_squishScaleMax, and in between the squared InverseLerp eases in. At
    /// speed 15 that gives 0.5, then 0.25, then a scale of 1.05.
    /// </summary>
    [SerializeField]
    float m_squishSpeedMin = 10.0f;
    [SerializeField]
    float m_squishSpeedMax = 20.0f;
    [SerializeField]
    float m_squishScaleMax = 1.2f;

    /// <summary>
    /// Band measured against the per-frame change in velocity, not the speed, when a bounce is
    /// detected.
    /// </summary>
    [SerializeField]
    float m_bounceSquishSpeedMin = 3.0f;
    [SerializeField]
    float m_bounceSquishSpeedMax = 30.0f;
    [SerializeField]
    float m_bounceSquishScaleMax = 0.8f;
    /// <summary>
    /// Seconds the bounce squash takes to relax, used as the divisor for the bounce timer.
    /// </summary>
    [SerializeField]
    float m_bounceSquishLerpTime = 0.15f;
    
    [SerializeField]
    float m_ballArmPusherForce = 100.0f;
    /// <summary>
    /// The push only fires when the ground normal and the reversed claw normal are within this many
    /// degrees, tested as dot &gt; cos(angle). At 60 degrees the dot must exceed 0.5.
    /// </summary>
    [SerializeField]
    float m_armPushMinAngle = 60.0f;
    [SerializeField]
    float m_armPushForce = 60.0f;

    [SerializeField]
    bool m_debugSquish;

    [SerializeField]
    Transform m_squishTrans;
    [SerializeField]
    Transform m_visualsTrans;

    /// <summary>
    /// Maps normalized bounce time to a blend factor, and LerpBounceSquish applies it unclamped, so
    /// curve values above 1 overshoot past the rest scale.
    /// </summary>
    [SerializeField]
    AnimationCurve m_bounceSquishCurve;

    // reference to the collider that we use to determin getting stuck. If we are stuck for more than a few seconds, we teleport up
    [SerializeField]
    Collider2D m_stuckCollider;

    // The ball can be held many times by different players. This prevents clipping when this happens.
    int m_heldCounter;

    /// <summary>
    /// Velocity at the last UpdateBounce; its difference from the current velocity gives the
    /// velocity change, and its length sets the cast distance.
    /// </summary>
    Vector2 m_prevVel = Vector2.zero;

    float m_bounceSquishAngle = 0;
    float m_bounceSquishScale = 1;
    float m_bounceSquishTimer = 0;
    Vector2 m_bounceSquishOffset = Vector2.one;
    float m_ballRadius;

    /// <summary>
    /// Contacts gathered by the collision callbacks and cleared at every FixedUpdate; a zero normal
    /// or null body means no contact this step.
    /// </summary>
    Vector2 m_groundNormal = Vector2.zero;
    Rigidbody2D m_clawMech = null;
    Vector2 m_clawNormal = Vector2.zero;
    Vector2 m_clawPoint = Vector2.zero;
    /// <summary>
    /// Debug-only peak of the velocity change, decayed each frame.
    /// </summary>
    float m_velChangeLocalMax = 0;

    Rigidbody2D m_body;

    /// <summary>
    /// Cleared on every gain and drop, then set by collisions while nobody holds the ball.
    /// </summary>
    bool m_hitGroundSinceHeld;
    bool m_hitOwnMechSinceHeld;

    public static implicit operator GameObject(Ball b)
    {
        return b.gameObject;
    }

    public bool GetHeld()
    {
        return m_heldCounter > 0;
    }

    public bool GetHitGroundSinceHeld()
    {
        return m_hitGroundSinceHeld;
    }

    public bool GetHitOwnMechSinceHeld()
    {
        return m_hitOwnMechSinceHeld;
    }

    public Rigidbody2D GetBody()
    {
        return m_body;
    }

    /// <summary>
    /// Runs when a holder takes the ball. It counts the holder and mutes the impact sounds, and in
    /// debug builds it logs more than two holders as a mismatch.
    /// </summary>
    public void OnGained()
    {
        m_hitGroundSinceHeld = false;
        m_hitOwnMechSinceHeld = false;
        ++m_heldCounter;

        foreach(VelocitySound s in GetComponents<VelocitySound>())
        {
            s.enabled = false;
        }

        if (Debug.isDebugBuild && m_heldCounter > 2)
        {
            Debug.LogError("Ball gained mismatch > 2");
        }
    }

    /// <summary>
    /// Mirror of OnGained; the sounds come back only when the last holder lets go.
    /// </summary>
    public void OnDropped()
    {
        m_hitGroundSinceHeld = false;
        m_hitOwnMechSinceHeld = false;
        --m_heldCounter;

        if(m_heldCounter == 0)
        {
            foreach (VelocitySound s in GetComponents<VelocitySound>())
            {
                s.enabled = true;
            }
        }

        if (Debug.isDebugBuild && m_heldCounter < 0)
        {
            Debug.LogError("Ball gained mismatch < 0");
        }
    }

    private void Awake()
    {
        m_body = GetComponent<Rigidbody2D>();
        m_ballRadius = GetComponent<CircleCollider2D>().radius;

        var trail = GetComponentInChildren<TrailRenderer>();

        if (trail != null)
        {
            // Drawn one sorting step below the visuals renderer so the trail sits behind the ball.
            trail.sortingOrder = m_visualsTrans.GetComponent<Renderer>().sortingOrder - 1;
        }
    }

    /// <summary>
    /// Writes both the body and the transform so they agree straight away, and replaces the
    /// velocity outright.
    /// </summary>
    public void TeleportThroughPipe(Vector2 position, Vector2 velocity)
    {
        m_body.position = position;
        m_body.velocity = velocity;

        transform.position = position;
    }

    void Start()
    {
        Reset();
    }

    void Reset()
    {
        // Seeds the previous velocity so the first UpdateBounce doesn't read a jump from zero as
        // an impact.
        m_prevVel = m_body.velocity;
        m_bounceSquishScale = 1;
    }

    void Update()
    {
        // During replay the squish is reset to neutral and nothing else runs.
        if(SystemGame.GetReplayActive())
        {
            m_squishTrans.localPosition = Vector3.zero;
            m_squishTrans.localRotation = Quaternion.identity;
            m_squishTrans.localScale = Vector3.one;
            m_visualsTrans.localRotation = Quaternion.identity;
            return;
        }

        if(Time.deltaTime <= 0)
            return;

        // Squish

        float ballSpeed = m_body.velocity.magnitude;
        float speedDelta = Mathf.InverseLerp(m_squishSpeedMin, m_squishSpeedMax, ballSpeed);

        speedDelta *= speedDelta;
        float ballSquish = Mathf.Lerp(1, m_squishScaleMax, speedDelta);

        // Runs first so that a new hit resets the timer this frame, making bounceInterp 0 and
        // showing the full bounce squash.
        UpdateBounce(1);
        
        // 0 right after a hit, 1 after m_bounceSquishLerpTime, and beyond 1 afterwards.
        float bounceInterp = m_bounceSquishTimer / m_bounceSquishLerpTime;
        
        float bounceSquishScale = LerpBounceSquish(m_bounceSquishScale, 1, bounceInterp) * Mathf.Lerp(1, ballSquish, bounceInterp);
        // Y takes the inverse of X to keep the area roughly constant: 0.8 by 1.25.
        m_squishTrans.localScale = new Vector3(bounceSquishScale, 1 / bounceSquishScale, 1);

        // Turns from the hit surface's normal angle toward the travel direction as the bounce
        // relaxes.
        m_squishTrans.rotation = Quaternion.Euler(0, 0, Mathf.LerpAngle(m_bounceSquishAngle, ExtentionMethods.GetDirectionAngle(m_body.velocity.normalized), bounceInterp));

        m_visualsTrans.rotation = transform.rotation;

		// Squish above 1 makes this negative, so the stretched shape trails behind. Radius 0.5
		// with squish 1.2 gives 0.1 against the velocity.
		Vector2 squishPos = m_body.velocity.normalized * (m_ballRadius - (m_ballRadius * ballSquish));
		Vector3 squishOffset = Vector2.Lerp(m_bounceSquishOffset, squishPos, bounceInterp).WithZ(0);
        m_squishTrans.position = transform.position + squishOffset;

        m_bounceSquishTimer += Time.deltaTime;

        if (m_debugSquish)
        {
            SystemDebug.Log(0, "Ball Speed: " + ballSpeed.ToString("#.#"));
            SystemDebug.Log(1, "Squish: " + m_squishTrans.localScale.x.ToString("#.##") + ", " + m_squishTrans.localScale.y.ToString("#.##"));
        }
    }

    void FixedUpdate()
    {
        // Runs first, consuming contacts reported since the previous step.
        UpdateBallArmPushing();

        // Teleport if out of bounds
        if( this.transform.position.y < -10.0f )
            this.transform.position = this.transform.position.WithY(30.0f);

        // If we are gettting stuck (on the bar at the top), teleport up after a while
        if (m_stuck)
        {
            // m_stuck is cleared at the end of every step, so time builds only while contact with
            // the stuck collider keeps being reported.
            m_timeStuck += Time.fixedDeltaTime;

            if (m_timeStuck > 4)
            {
                // After 4 seconds of continuous contact the ball jumps to y 30, keeping its x.
                transform.position = transform.position.WithY(30f);
            }
        }
        else
        {
            m_timeStuck = 0;
        }
        m_stuck = false;
    }

    /// <summary>
    /// velocitySquish only feeds the offset; Update passes 1, which zeroes that term.
    /// </summary>
    void UpdateBounce(float velocitySquish)
    {
        if (Time.deltaTime <= 0 || SystemGame.GetReplayActive())
        {
            return;
        }
        // Check for collisions.

        float velChangeFrame = (m_prevVel - m_body.velocity).magnitude;

        bool hitSomething = false;
        RaycastHit2D[] hits = new RaycastHit2D[8];
        Vector2 position = transform.position;

        // Hits only what the MechWheel or BallCollide layers collide with, ignoring triggers.
        var filter = new ContactFilter2D()
        {
            useLayerMask = true,
            layerMask = Physics2D.GetLayerCollisionMask((int)eLayers.MechWheel) | Physics2D.GetLayerCollisionMask((int)eLayers.BallCollide),
            useTriggers = false
        };

        Vector2 hitPos = Vector2.zero;
        Vector2 dir = m_body.velocity.normalized;

        float closestHitDistSqr = float.MaxValue;

        Vector2 closestNormal = Vector2.up;

        // Casts from the current position backward along the velocity, over last step's travel, to
        // find the surface just bounced off. All 8 slots are scanned, and unused ones are skipped
        // by the null-collider check.
        if (Physics2D.CircleCast(position, m_ballRadius, -dir, filter, hits, m_prevVel.magnitude*Time.fixedDeltaTime) > 0)
        {
            for (int i = 0; i < hits.Length; ++i)
            {
                if (hits[i].collider != null && hits[i].collider.gameObject != null && hits[i].collider.gameObject != gameObject)
                {
                    float hitDistSqr = (hits[i].centroid - position).sqrMagnitude;
                    if (hitDistSqr < closestHitDistSqr)
                    {
                        closestHitDistSqr = hitDistSqr;
                        hitPos = hits[i].centroid;
                        closestNormal = hits[i].normal;
                        hitSomething = true;
                    }
                }
            }

            // From here on this holds a distance, not a squared distance.
            closestHitDistSqr = Mathf.Sqrt(closestHitDistSqr);
        }

        // Current squash level; a new hit takes over only when it squashes deeper, so a weak hit
        // doesn't cut a strong squash short.
        float thisFrameSquish = LerpBounceSquish(m_bounceSquishScale, 1, m_bounceSquishTimer / m_bounceSquishLerpTime);
        if (hitSomething)
        {
            m_bounceSquishAngle = ExtentionMethods.GetDirectionAngle(closestNormal);

            // With a velocity change of 16.5 and a band of 3..30 this gives 0.5, squared 0.25, so
            // the scale is 1 - 0.2*0.25 = 0.95.
            float bounceCollisionSquish = Mathf.Clamp01(Mathf.InverseLerp(m_bounceSquishSpeedMin, m_bounceSquishSpeedMax, velChangeFrame));
            bounceCollisionSquish *= bounceCollisionSquish;
            float thisFrameBounceSquish = Mathf.Lerp(1, m_bounceSquishScaleMax, bounceCollisionSquish);

            if (thisFrameBounceSquish < thisFrameSquish)
            {
                m_bounceSquishScale = thisFrameBounceSquish;
                // Shifts the squished shape back toward the surface by the hit distance plus how
                // far the shape shrank.
                m_bounceSquishOffset = -dir * (closestHitDistSqr + (m_ballRadius - (m_ballRadius * m_bounceSquishScale) + (2 * (m_ballRadius - (m_ballRadius * velocitySquish)))));
                m_bounceSquishTimer = 0;

                if (m_debugSquish)
                {
                    Debug.DrawLine(transform.position + (-(dir.WithZ(0) * m_ballRadius)), transform.position + (-dir * (closestHitDistSqr + m_ballRadius - (m_bounceSquishScale * m_squishTrans.localScale.x * m_ballRadius))).WithZ(0), Color.white, 2);
                    SystemDebug.Log(4, "bounceSquish: " + m_bounceSquishScale.ToString("#.#"));
                }
            }
        }
        if (m_debugSquish)
        {
            SystemDebug.Log(2, "SpeedChange: " + velChangeFrame.ToString("#.#"));
            if (velChangeFrame > m_velChangeLocalMax)
            {
                SystemDebug.Log(3, "(max): " + velChangeFrame.ToString("#.#"));
                m_velChangeLocalMax = velChangeFrame;
            }
            // Decays by about a third per second.
            m_velChangeLocalMax -= m_velChangeLocalMax * 0.333f * Time.deltaTime;
        }

        m_prevVel = m_body.velocity;
    }

    float LerpBounceSquish(float from, float to, float ratio)
    {
        return Mathf.LerpUnclamped(from, to, m_bounceSquishCurve.Evaluate(ratio));
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // otherCollider is this ball's own collider, so the flag is set when its stuck collider
        // touches anything.
        if (collision.otherCollider == m_stuckCollider)
        {
            m_stuck = true;
        }

        if (collision.gameObject.layer == (int)eLayers.Level || collision.gameObject.layer == (int)eLayers.MechWheelStatic)
        {
            m_groundNormal = collision.contacts[0].normal;
        }

        // Arm contacts are taken only while the ball is free.
        if (m_heldCounter == 0 && collision.collider.name.EndsWith(MAGNET_ARM_COLLIDER_NAME_END))
        {
            m_clawMech = collision.collider.attachedRigidbody;
            m_clawNormal = collision.contacts[0].normal;
            m_clawPoint = collision.contacts[0].point;
        }

        // Classifies the first non-Ring contact after a gain or drop. Touching the root of the
        // last mech that had the ball sets the own-mech flag and leaves classification open;
        // anything else sets the ground flag, which ends it.
        if(!m_hitGroundSinceHeld && m_heldCounter <= 0 && !collision.gameObject.CompareTag(TAG_RING))
        {
            //did we hit our own mech?
            int mechId = Systems.Game.GetLastMechWithBall();

            if (mechId >= 0 && SystemGame.GetMech(mechId).transform == collision.transform.root)
            {
                m_hitOwnMechSinceHeld = true;
            }
            //we hit something else on the level
            else
            {
                m_hitGroundSinceHeld = true;
            }
        }
    }

    bool m_stuck;
    float m_timeStuck;

    /// <summary>
    /// Forwarded so contacts, the stuck flag and the hit flags refresh on every step of sustained
    /// contact.
    /// </summary>
    void OnCollisionStay2D(Collision2D collision)
    {
        OnCollisionEnter2D(collision);
    }

    void UpdateBallArmPushing()
    {
        if (m_groundNormal != Vector2.zero && m_clawNormal != Vector2.zero && m_clawMech != null)
        {
            // The ball gets an impulse along the negated ground normal, and the arm gets one along
            // the negated claw normal at the contact point.
            if (Vector2.Dot(m_groundNormal, -m_clawNormal) > Mathf.Cos(m_armPushMinAngle * Mathf.Deg2Rad))
            {
                m_body.AddForce(-m_groundNormal * m_armPushForce, ForceMode2D.Impulse);
                m_clawMech.AddForceAtPosition(-m_clawNormal * m_ballArmPusherForce, m_clawPoint, ForceMode2D.Impulse);
            }
        }
        // Cleared so only contacts reported since this step count next time.
        m_groundNormal = Vector2.zero;
        m_clawNormal = Vector2.zero;
        m_clawMech = null;
    }
}
