/*
 * Frames an arena game with a 2D orthographic camera that follows players, mechs, the ball and the
 * goals. Each frame, Update calls UpdateCamera, which picks one of three modes in priority order:
 * the game-over slow zoom, the fixed goal camera, or the normal camera. The normal camera rebuilds
 * a rectangle around everything of interest, keeps it inside the arena edges and eases it toward
 * the previous frame's rectangle. The camera's position and orthographic size then come from that
 * rectangle. Screen shake and an external offset are added on top in every mode, and the shake
 * intensity is recorded for replays and read back while one is playing.
 */
using System;
using UnityEngine;
using System.Linq;

public class CameraGame : MonoBehaviour, ICameraGame
{
    [Header( "Arena specific data" )]
    [SerializeField] public float m_edgeLeft   = -65.0f;
    [SerializeField] public float m_edgeRight  = 65.0f;
    [SerializeField] public float m_edgeBottom = -8.0f;
    [Header( "Shared Data" )]
    [SerializeField] private float m_lerpSpeed          = 1.0f;
    [SerializeField] private Vector2 m_parallaxScale    = Vector2.one;
    [Tooltip( "Space allocated at top of screen for gui (as ratio of screen size)" )]
    [SerializeField] private float m_guiBuffer          = 0f;
    [Tooltip( "Offset applied before camera zooms (when zoomed in you notice this)" )]
    [SerializeField] private float m_offset             = 0;
    [SerializeField] private float m_gameOverLerpTime   = 8f;

    [SerializeField] private float m_orthographicSizeMin    = 5.0f;

    [SerializeField] private float m_radiusPlayer   = 1.0f;
    [SerializeField] private Vector2 m_offsetPlayer = Vector2.zero;

    [SerializeField] private float m_radiusMech             = 1.0f;
    [SerializeField] private Vector2 m_offsetMech           = Vector2.zero;
    [SerializeField] private float m_playerDistanceShowMech = 17f;
    [SerializeField] private float m_mechVelocityLeadMult   = 1f;

    [SerializeField] private float m_radiusBall = 1.0f;

    [SerializeField] private float m_radiusHoop    = 1.0f;
    [SerializeField] private Vector2 m_offsetHoop  = Vector2.zero;
    [Tooltip( "Time before changing between showing/not showing hoops to stop jittering" )]
    [SerializeField] private float m_hoopShownChangeTime        = 1.0f;
    [Tooltip( "Distance ball is to hoop before hoop will be shown" )]
    [SerializeField] private float m_ballDistShowHoop           = 30.0f;
    [Tooltip( "Time after ball is lost by mech before hoop is no longer shown" )]
    [SerializeField] private float m_showHoopUntilLooseBallTime = 8f;

    [Header( "Replay" )]
    [SerializeField] private float m_replayTimeFromEndToZoom    = 8f;

    [Header( "Screenshake global multipliers" )]
    [SerializeField] private float m_shakeIntensityMult = 1.0f;
    [SerializeField] private float m_shakeFalloffMult   = 1.0f;
    [SerializeField] private float m_shakeSpeed         = 60.0f;

    private static CameraGame m_instance = null;

    /// <summary>
    /// Each tracked item fades in and out of the bounds on its own timer. Every mech after the
    /// first shares m_mechEncapsulatorB.
    /// </summary>
    private LerpedEncapsulatedItem m_ballEncapsulator           = new LerpedEncapsulatedItem();
    private LerpedEncapsulatedItem m_hoopEncapsulator           = new LerpedEncapsulatedItem();
    private LerpedEncapsulatedItem m_mechEncapsulatorA          = new LerpedEncapsulatedItem();
    private LerpedEncapsulatedItem m_mechEncapsulatorB          = new LerpedEncapsulatedItem();
    private Vector2 m_targetPosition                            = Vector2.zero;
    /// <summary>
    /// Keeps the framed rectangle between frames. While UpdateGameCamera runs, its top excludes the
    /// GUI strip.
    /// </summary>
    private RectCentered m_bounds                               = new RectCentered();
    private Camera m_camera                                     = null;
    private float m_shakeIntensity                              = 0.0f;
    private float m_shakeFalloff                                = 1.0f;
    private float m_shakeDurationTimer                          = 0f;
    private Vector2 m_screenShakeOffset                         = Vector2.zero;
    private bool m_replayStarted                                = false;
    /// <summary>
    /// The hoop currently framed. It only changes after m_hoopShownChangeTimer passes
    /// m_hoopShownChangeTime, or at once during a replay.
    /// </summary>
    private GameObject m_hoopShown                              = null;
    private float m_hoopShownChangeTimer                        = 0.0f;

    private bool m_slowZoomCam                                  = false;
    private bool m_goalCam                                      = false;
    private int m_slowZoomTargetTeam                            = -1;
    private float m_slowZoomOrthoStart                          = 0f;
    private float m_slowZoomOrthoEnd                            = 13f;
    private Vector2 m_slowZoomCenterPos                         = Vector2.zero;
    private float m_slowZoomRatio                               = 0f;
    private int m_replayTeam                                    = -1;
    private int m_replayMech                                    = -1;
    private Vector2 m_externalOffset                            = Vector2.zero;

    private Replayable m_replayable = null;

    public static CameraGame Get { get { return m_instance; } }
    /// <summary>
    /// Returns the menu camera's interface when no CameraGame has woken, so callers can use it
    /// without checking for null.
    /// </summary>
    public static ICameraGame Interface { get { return m_instance != null ? (ICameraGame)m_instance : (ICameraGame)CameraGameMenu.Interface; } }

    Transform ICameraGame.transform { get { return base.transform; } }

    public Camera GetCamera()
    {
        return m_camera;
    }

    public void Snap()
    {
        UpdateCamera( true );
    }

    /// <summary>
    /// Captures the current size and position as the start of the zoom, so call this only after
    /// m_camera is set in Awake. From then on UpdateCamera runs only the game-over camera until
    /// OnReplayStart or OnGoal clears the flag.
    /// </summary>
    public void SetSlowZoomCam( int winner, float orthoEnd = 13f )
    {
        m_slowZoomCam           = true;
        m_slowZoomTargetTeam    = winner;
        m_slowZoomRatio         = 0f;
        m_slowZoomOrthoStart    = m_camera.orthographicSize;
        m_slowZoomOrthoEnd      = orthoEnd;
        m_slowZoomCenterPos     = (Vector2)m_camera.transform.position;
    }

    public void Shake( CameraShakeData shakeData )
    {
        Shake( shakeData.m_intensity, shakeData.m_duration, shakeData.m_falloff );
    }

    /// <summary>
    /// A new shake replaces the current one only if its scaled intensity is higher; weaker shakes
    /// are ignored. The stored falloff is a divisor of time that takes the intensity to zero in
    /// falloff times m_shakeFalloffMult seconds after the duration ends. For example, intensity 0.5
    /// and falloff 0.15 give 0.3, so intensity drops by about 3.33 per second and reaches zero in
    /// 0.15 s.
    /// </summary>
    public void Shake( float intensity, float duration = 0f, float falloff = 0.15f )
    {
        intensity *= m_shakeIntensityMult;

        if( intensity > m_shakeIntensity )
        {
            m_shakeDurationTimer    = duration;
            m_shakeIntensity        = intensity;
            m_shakeFalloff          = m_shakeIntensity <= 0f  ? 0f : ( falloff * m_shakeFalloffMult / m_shakeIntensity );
        }
    }

    public Vector2 GetParallaxScale()
    {
        return m_parallaxScale;
    }

    /// <summary>
    /// Enters replay framing. Players are no longer fitted, and team and mech choose which mechs
    /// and hoop stay in view. The camera snaps so the replay starts without easing.
    /// </summary>
    public void OnReplayStart( int team = -1, int mech = -1 )
    {
        m_replayStarted = true;
        m_goalCam       = false;
        m_slowZoomCam   = false;
        m_replayTeam    = team;
        m_replayMech    = mech;

        UpdateCamera( true );
    }

    /// <summary>
    /// Switches to the fixed goal camera for the given team's goal. A team below zero makes
    /// UpdateGoalCam log an error and leave the camera as it was.
    /// </summary>
    public void OnGoal( int team = -1, int mech = -1 )
    {
        m_replayStarted = false;
        m_goalCam       = true;
        m_slowZoomCam   = false;
        m_replayTeam    = team;
        m_replayMech    = mech;

        UpdateCamera( true );
    }

    public void SetExternalOffset( Vector2 offset )
    {
        m_externalOffset = offset;
    }

    /// <summary>
    /// A second instance only logs an error, then replaces the static instance. The initial bounds
    /// match the camera's starting view size.
    /// </summary>
    public void Awake()
    {
        if ( m_instance != null )
        {
            Debug.LogError( "Multiple Instances of " + this.name );
        }

        m_instance      = this;
        m_slowZoomCam   = false;
        m_goalCam       = false;

        m_camera = GetComponent<Camera>();
        m_bounds.Size = new Vector2( m_camera.aspect * m_camera.orthographicSize * 2, m_camera.orthographicSize * 2 );

        m_replayable = GetComponent<Replayable>();
    }

    public void Start()
    {
        UpdateCamera( true );
    }

    void Update()
    {
        UpdateCamera( false );
    }

    void UpdateGameOverCam()
    {
        Vector2 targetPos = new Vector2( 0f, m_offset );
        // A winning team of zero or more follows that team's mech; otherwise the ball is followed,
        // two units above its centre.
        if( m_slowZoomTargetTeam >= 0 )
        {
            targetPos = (Vector2)SystemGame.GetMech( m_slowZoomTargetTeam ).transform.position + m_offsetMech;
        }
        else
        {
            targetPos = (Vector2)SystemGame.GetBall().transform.position + new Vector2( 0f, 2f );
        }

        // The ratio advances by frame time over m_gameOverLerpTime. With 8 s, it reaches 0.5 after
        // 4 s and 1 after 8 s, and the same eased value drives both the zoom and the move.
        m_slowZoomRatio += Time.deltaTime / m_gameOverLerpTime;
        m_camera.orthographicSize = Mathf.Lerp( m_slowZoomOrthoStart, m_slowZoomOrthoEnd, Utils.EaseCubic( m_slowZoomRatio ) );
        UpdateScreenshake( false );

        m_camera.transform.position = ( Vector2.Lerp( m_slowZoomCenterPos, targetPos, Utils.EaseCubic( m_slowZoomRatio ) ) + m_screenShakeOffset + m_externalOffset ).WithZ( m_camera.transform.position.z );
    }

    void UpdateGoalCam( bool snap = false )
    {
        // The goal camera always uses a fixed orthographic size of 12.5, whatever happened before.
        m_camera.orthographicSize = 12.5f;

        if( m_replayTeam < 0 || ( Systems.Game == null ) )
        {
            Debug.LogError( "Can't update goal cam" );
            return;
        }

        UpdateScreenshake( snap );

        // Puts the camera 13.5 units to one side of the goal, mirrored for team 1, then scales the
        // offset by screen ratio.
        float goalXOffset = -13.5f;
        if( m_replayTeam == 1 )
        {
            goalXOffset = -goalXOffset;
        }
        goalXOffset = Utils.NormalizeScreenRatioTo1080X( m_camera, goalXOffset );

        // A constant slope, the same on every call, that turns the mech's horizontal distance from
        // the camera into a height change.
        float zoomRatio                 = Mathf.Sin( 6.4f );
        float lowerBounds               = -7f;
        float upperBounds               = 0f;

        // m_replayTeam indexes the goals array directly, so it must be a valid goal index here.
        Vector2 goalPosition        = (Vector2)SystemGame.GetGoals()[m_replayTeam].transform.position;
        Vector2 cameraTargetPosition = goalPosition + new Vector2( goalXOffset, -5.0f );
        if( m_replayMech >= 0 )
        {
            Transform goingMech = SystemGame.GetMech( m_replayMech ).transform;
            // The chest point is three units up along the mech's own rotation, so it follows the
            // mech when it tilts.
            Vector2 chestPosition = (Vector2)( goingMech.position + goingMech.rotation * new Vector3( 0.0f, 3.0f ) );
            float distFromCamera = chestPosition.x - cameraTargetPosition.x;
            float desiredHeightModification = distFromCamera * zoomRatio;

            // The camera height follows the chest, adjusted by distance, but is kept between seven
            // units below the goal and the goal's own height.
            cameraTargetPosition.y = Mathf.Clamp( chestPosition.y - desiredHeightModification, goalPosition.y + lowerBounds, goalPosition.y + upperBounds ); 
        }

        m_camera.transform.position = ( cameraTargetPosition + m_screenShakeOffset + m_externalOffset ).WithZ( m_camera.transform.position.z );
    }

    void UpdateCamera( bool snap )
    {
        // Nothing moves until the player system is valid, so the camera keeps its scene position
        // until then.
        if( !Singleton<SystemPlayers>.GetValid() )
        {
            return;
        }

        if( m_camera == null )
        {
            m_camera = GetComponent<Camera>();
        }

        if( m_slowZoomCam )
        {
            UpdateGameOverCam();
            return;
        }
        else if( m_goalCam )
        {
            UpdateGoalCam( snap );
            return;
        }

        UpdateGameCamera( snap );
        UpdateScreenshake( snap );

        m_camera.transform.position = ( m_bounds.Center + m_screenShakeOffset + m_externalOffset ).WithZ( m_camera.transform.position.z );
        // The size fits the whole rectangle. For 40 by 10 bounds at a 16:9 aspect, 40 × 0.5 / 1.78
        // = 11.25 beats 10 × 0.5 = 5, so the size is 11.25.
        m_camera.orthographicSize   = Mathf.Max( m_bounds.Size.x * 0.5f / m_camera.aspect, m_bounds.Size.y * 0.5f );
    }

    void UpdateGameCamera( bool snap )
    {
        float offset = m_offset;
        // The GUI strip is measured from the size set last frame, and the same amount is added
        // back at the end.
        float guiEdge = m_guiBuffer * ( m_camera.orthographicSize * 2f);
        m_bounds.MaxY -= guiEdge;

        // Last frame's bounds serve as the smoothing origin and as the starting rectangle for
        // items that fade in.
        RectCentered cachedBounds = m_bounds;
        // Each frame starts again from a minimum-size rectangle at the last target, so the view
        // shrinks back when targets spread less.
        m_bounds = new RectCentered( m_targetPosition.x, m_targetPosition.y + offset, m_camera.aspect * m_orthographicSizeMin * 2f, m_orthographicSizeMin * 2f );

        if( !m_replayStarted )
        {
            foreach( PlayerData player in SystemPlayers.GetPlayers() )
            {
                if ( player.GetGameObject() != null )
                {
                    m_bounds.Encapsulate( (Vector2)player.GetGameObject().transform.position + m_offsetPlayer, m_radiusPlayer );
                }
            }
        }

        if( Singleton<SystemGame>.GetValid() )
        {
            float playerDistanceShowMechSquared = m_playerDistanceShowMech * m_playerDistanceShowMech;

            bool usedA = false;
            bool usedB = false;
            int index = 0;
            // During a replay, the ground raycast is allowed only while more than
            // m_replayTimeFromEndToZoom seconds of playback remain.
            bool canZoom = !m_replayStarted || Systems.Replay.GetPlaybackTimeRemaining() > m_replayTimeFromEndToZoom;
            foreach( GameObject mech in SystemGame.GetMechs() )
            {
                if( mech == null )
                {
                    continue;
                }
                bool used = false;

                if( m_replayStarted )
                {
                    // In replays, every mech is framed until near the end. After that, only the
                    // chosen mech is framed, or all mechs when none is chosen.
                    used = m_replayMech == -1 || index == m_replayMech || Systems.Replay.GetPlaybackTimeRemaining() > m_replayTimeFromEndToZoom;
                }
                else
                {
                    // Outside replays, a mech is framed only while some live player is within
                    // m_playerDistanceShowMech, compared by squared distance.
                    used = SystemPlayers.GetPlayers().Exists( ( PlayerData player ) =>
                    {
                        return player.GetGameObject() != null && ( (Vector2)mech.transform.position - (Vector2)player.GetGameObject().transform.position ).sqrMagnitude < playerDistanceShowMechSquared;
                    });
                }

                float radiusMech = m_radiusMech;
                if( m_replayStarted && Systems.Replay.GetPlaybackTimeRemaining() < m_replayTimeFromEndToZoom )
                {
                    radiusMech = 6.5f;
                }

                if( used )
                {
                    Vector2 lead = Vector2.zero;
                    if( !m_replayStarted )
                    {
                        // Shifts the framing point ahead by horizontal velocity, limited to half
                        // the radius. With radius 1 and speed 10, the lead is 0.5.
                        lead = new Vector2( Mathf.Clamp( mech.GetComponent<Rigidbody2D>().velocity.x * m_mechVelocityLeadMult, -radiusMech * 0.5f, radiusMech * 0.5f ), 0f );
                    }
                    
                    if( index == 0 )
                    {
                        m_mechEncapsulatorA.Encapsulate( ref m_bounds, (Vector2)mech.transform.position + m_offsetMech + lead, radiusMech, cachedBounds, 2f, snap );
                        usedA = true;
                    }
                    else
                    {   
                        m_mechEncapsulatorB.Encapsulate( ref m_bounds, (Vector2)mech.transform.position + m_offsetMech + lead, radiusMech, cachedBounds, 2f, snap );
                        usedB = true;
                    }

                    if( canZoom )
                    {
                        // Only once a mech has fully faded in, with its timer at 2 s, does the
                        // ground below it pull the bottom edge down.
                        if( ( index == 0 && m_mechEncapsulatorA.GetRatio( 2f ) >= 1f ) || ( index == 1 && m_mechEncapsulatorB.GetRatio( 2f ) >= 1f ) )
                        {
                            RaycastHit2D potentialEnvironment = Physics2D.Raycast( (Vector2)mech.transform.position, Vector2.down, 30f, Constants.GetLayerMask( eLayers.Environment ) );
                            if( potentialEnvironment.collider != null )
                            {
                                // The bottom is lowered to 2.5 units below the hit point only when
                                // that is below the current bottom; it is never raised here.
                                if( potentialEnvironment.point.y - 2.5f < m_bounds.MinY )
                                {
                                    m_bounds.MinY = potentialEnvironment.point.y - 2.5f;
                                }
                            }
                        }
                    }
                }
                index++;
            }

            // Encapsulators not used this frame fade their item out, so a mech leaving view eases
            // the bounds rather than jumping.
            if( !usedA )
            {
                m_mechEncapsulatorA.Unencapsulate( ref m_bounds, 2f, snap );
            }
            if( !usedB )
            {
                m_mechEncapsulatorB.Unencapsulate( ref m_bounds, 2f, snap );
            }
        }

        if( SystemGame.GetBall() != null )
        {
            GameObject hoopNeeded = null;

            for( int i = 0; i < SystemGame.GetGoals().Length; ++i )
            {
                GameObject hoop = SystemGame.GetGoals()[i];
                if( hoop == null )
                {
                    continue;
                }

                // A hoop on the positive-x side belongs to team 0; all others belong to team 1.
                int teamOfHoop = hoop.transform.position.x > 0f ? 0 : 1;

                bool hoopUsedForReplay = m_replayStarted && teamOfHoop == Systems.Match.GetLastTeamToScore() && Systems.Replay.GetPlaybackTimeRemaining() < m_replayTimeFromEndToZoom;
                // Hoops farther from the ball horizontally than m_ballDistShowHoop are skipped,
                // unless this is the scoring hoop near the end of a replay.
                if( !hoopUsedForReplay && Mathf.Abs( hoop.transform.position.x - SystemGame.GetBall().transform.position.x ) >= m_ballDistShowHoop )
                {
                    continue;
                }

                // A hoop is chosen if its team's mech holds the ball or lost it less than
                // m_showHoopUntilLooseBallTime ago. The first such hoop wins.
                if( hoopUsedForReplay || SystemGame.GetMech( teamOfHoop ).GetHasBall() || !SystemGame.GetMech( teamOfHoop ).GetLostBallForTime( m_showHoopUntilLooseBallTime, float.MaxValue ) )
                {
                    hoopNeeded = hoop;
                    break;
                }
            }

            // The timer runs every frame and resets only when the framed hoop changes, so a change
            // can happen right after a long steady spell.
            m_hoopShownChangeTimer += Time.deltaTime;

            bool shouldChange = m_hoopShown != hoopNeeded && ( m_hoopShownChangeTimer > m_hoopShownChangeTime || m_replayStarted );
            if( shouldChange )
            {
                m_hoopShown             = hoopNeeded;
                m_hoopShownChangeTimer  = 0f;
            }

            if( m_hoopShown != null )
            {
                // Hoops fade in and out over 0.3 s in replays and over 2 s otherwise.
                m_hoopEncapsulator.Encapsulate( ref m_bounds, (Vector2)m_hoopShown.transform.position + m_offsetHoop, m_radiusHoop, cachedBounds, m_replayStarted ? 0.3f : 2f, snap );
            }
            else
            {
                m_hoopEncapsulator.Unencapsulate( ref m_bounds, m_replayStarted ? 0.3f : 2f, snap );
            }
        }

        if( SystemGame.GetBall() != null )
        {
            // The ball's lowest point always lowers the bottom edge, whether or not it is held.
            // Only a held ball is fitted on every side.
            float ballYValueLowest = SystemGame.GetBall().transform.position.y - m_radiusBall;
            if( ballYValueLowest < m_bounds.Min.y )
            {
                m_bounds.MinY = ballYValueLowest;
            }
            if( SystemGame.GetBall().GetHeld() )
            {
                m_ballEncapsulator.Encapsulate( ref m_bounds, (Vector2)SystemGame.GetBall().transform.position, m_radiusBall, cachedBounds, 1f, snap );
            }
            else
            {
                m_ballEncapsulator.Unencapsulate( ref m_bounds, 1f, snap );
            }
        } 

        if( m_bounds.MinY < m_edgeBottom )
        {
            m_bounds.MinY = m_edgeBottom;
        }
        // The left edge is checked first, so when both sides overflow only the left is trimmed
        // here. ClampBounds then restores the aspect and shifts the rectangle.
        if( m_bounds.MinX < m_edgeLeft )
        {
            m_bounds.MinX = m_edgeLeft;
        }
        else if( m_bounds.MaxX > m_edgeRight )
        {
            m_bounds.MaxX = m_edgeRight;
        }

        ClampBounds();
        // Removes m_offset again, so the next frame's start rectangle, which adds it, ends up at
        // this centre.
        m_targetPosition = m_bounds.Center + new Vector2( 0f, -offset );

        if( !snap )
        {    
            float currentOrthoValue = Mathf.Max( cachedBounds.Size.x * 0.5f / m_camera.aspect, cachedBounds.Size.y * 0.5f );
            // The blend factor grows with the current view size, so wide views catch up faster.
            // With m_lerpSpeed 1, size 10 and a 0.016 s frame, t is 0.16; Vector2.Lerp limits t to
            // at most 1.
            m_bounds.Min = Vector2.Lerp( cachedBounds.Min, m_bounds.Min, m_lerpSpeed * currentOrthoValue * Time.deltaTime );
            m_bounds.Max = Vector2.Lerp( cachedBounds.Max, m_bounds.Max, m_lerpSpeed * currentOrthoValue * Time.deltaTime );

            // Smoothing can break the aspect ratio or cross the edges, so the bounds are fixed up
            // again.
            ClampBounds();
        }

        m_bounds.MaxY += guiEdge;
    }

    private void UpdateScreenshake( bool snap )
    {
        // The offset is cleared first, so snapped frames and zero intensity have no shake.
        m_screenShakeOffset = Vector2.zero;
        if( m_replayable != null )
        {
            if( SystemReplay.GetReplaying() )
            {
                if( SystemReplay.GetPlaybackSpeed() > 0f )
                {
                    // During forward playback, the intensity comes from the recorded value,
                    // doubled. While paused or rewinding it is zero. Outside replays, the live
                    // intensity is recorded.
                    m_shakeIntensity = m_replayable.GetCustomFloat() * 2f;
                }
                else
                {
                    m_shakeIntensity = 0f;
                }
            }
            else
            {
                m_replayable.SetCustomFloat( m_shakeIntensity );
            }
        }

        if ( !snap && m_shakeIntensity > 0.0f )
        {
            // The sine has four times the intensity as amplitude but is clipped to plus or minus
            // the intensity, so it spends most of its time at the limits. The vertical part shakes
            // at twice the horizontal frequency.
            m_screenShakeOffset = new Vector2( Mathf.Clamp( 4.0f * m_shakeIntensity * Mathf.Sin( m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity ), Mathf.Clamp( 4.0f * m_shakeIntensity * Mathf.Sin( 2f * m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity ) );
        
            // Recorded intensity is replayed as is, so it is not decayed here.
            if( m_replayable != null && SystemReplay.GetReplaying() && SystemReplay.GetPlaybackSpeed() > 0f )
            {
                return;
            }

            if( m_shakeDurationTimer > 0f )
            {
                m_shakeDurationTimer -= Time.deltaTime;
                if( m_shakeDurationTimer <= 0f )
                {
                    if( m_shakeFalloff > 0f )
                    {
                        // On the frame the duration runs out, only the overshoot time past zero is
                        // used for decay.
                        m_shakeIntensity -= -m_shakeDurationTimer / m_shakeFalloff;
                    }
                    else
                    {
                        m_shakeIntensity = 0f;
                    }
                }
            }
            else if( m_shakeFalloff > 0f )
            {
                m_shakeIntensity -= Time.deltaTime / m_shakeFalloff;
            }
            else
            {
                m_shakeIntensity = 0f;
            }
        }
    }

    private void ClampBounds()
    {
        // Widens whichever side is short so the rectangle matches the camera aspect, keeping the
        // larger half-height. The rectangle is then shifted, not resized, to sit inside the bottom
        // and left, or else the right, edge.
        float halfBoundsAspectHeight = Mathf.Max( m_bounds.Size.x * 0.5f / m_camera.aspect, m_bounds.Size.y * 0.5f );
        m_bounds.Height = halfBoundsAspectHeight * 2f;
        m_bounds.Width  = halfBoundsAspectHeight * m_camera.aspect * 2f;

        if( m_bounds.MinY < m_edgeBottom )
        {
            m_bounds.Center = m_bounds.Center.WithY( m_bounds.Center.y + ( m_edgeBottom - m_bounds.MinY ) );
        }
        if( m_bounds.MinX < m_edgeLeft )
        {
            m_bounds.Center = m_bounds.Center.WithX( m_bounds.Center.x + ( m_edgeLeft - m_bounds.MinX ) );
        }
        else if( m_bounds.MaxX > m_edgeRight )
        {
            m_bounds.Center = m_bounds.Center.WithX( m_bounds.Center.x + ( m_edgeRight - m_bounds.MaxX ) );
        }
    }

    /// <summary>
    /// Lets one point fade into or out of the bounds over a lerp time. A timer rises while the
    /// point is included and falls after it is dropped.
    /// </summary>
    class LerpedEncapsulatedItem
    {
        bool m_included             = false;
        float m_timer               = 0f;
        RectCentered m_originalBounds = new RectCentered();
        Vector2 m_position          = Vector2.zero;
        float m_radius              = 0f;

        public LerpedEncapsulatedItem()
        {

        }

        /// <summary>
        /// The result is not clamped. It can pass 1 after a long inclusion or drop below 0 after
        /// exclusion.
        /// </summary>
        public float GetRatio( float lerpTime )
        {
            return m_timer / lerpTime;
        }

        public void Encapsulate( ref RectCentered bounds, Vector2 point, float radius, RectCentered cachedBounds, float lerpTime, bool snap = false )
        {
            // On first inclusion, the previous frame's bounds become the fixed origin for the
            // blend. A timer that went negative while excluded restarts from zero, while a partly
            // faded timer carries on from where it was.
            if( !m_included )
            {
                m_originalBounds = cachedBounds;
                m_included       = true;
                m_timer          = Mathf.Max( m_timer, 0f );
            }

            m_timer += Time.deltaTime;
            if( snap )
            {
                // Snapping forces a full ratio of 1 at once.
                m_timer = lerpTime;
            }

            float ratio = m_timer / lerpTime;
            bounds.EncapsulateLerp( point, radius, m_originalBounds, ratio );

            // The last point and radius are kept so Unencapsulate can fade out around where the
            // item was.
            m_position  = point;
            m_radius    = radius;
        }

        public void Unencapsulate( ref RectCentered bounds, float lerpTime, bool snap = false )
        {
            if( m_included )
            {
                m_included   = false;
                // Limiting the timer to lerpTime makes the fade-out start from a ratio of 1,
                // however long the item was included.
                m_timer      = Mathf.Min( m_timer, lerpTime );
            }

            m_timer -= Time.deltaTime;
            if( snap )
            {
                m_timer = 0f;
            }

            float ratio = m_timer / lerpTime;
            // Blends from the current bounds, not a stored origin, using the last point, so the
            // item's pull shrinks as the ratio falls.
            bounds.EncapsulateLerp( m_position, m_radius, bounds, ratio );
        }
    }
}
