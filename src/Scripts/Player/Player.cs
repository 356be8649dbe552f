/*
 * Runs one networked player character in a 2D physics game. It reads input from a PlayerData,
 * moves a Rigidbody2D using a control velocity plus a ground velocity, detects ground, walls,
 * water and mechs, and drives an animation state machine. Update latches button presses, toggles
 * level or mech switches, sends state when input changes and fades the floating name label.
 * FixedUpdate runs movement, facing and squish detection, and sends a periodic state message as a
 * fallback. Remote copies get their position through RfcState/RfcStateJump and keep a decaying
 * visual offset so the sprite slides toward the new position. Squish, respawn and switch toggles
 * are sent to all clients as RPCs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Pooled effect spawned at the body and then once per nearby sprite-mask owner, both when
    /// squished and when the player is removed.
    /// </summary>
    [SerializeField] private GameObject m_prefabSquishEffect;
    [SerializeField] private GameObject m_prefabSplashEffect;
    /// <summary>
    /// Spawned once while Dead and moved to the respawn position each state update until the
    /// respawn RPC fires.
    /// </summary>
    [SerializeField] private GameObject m_prefabRespawnEffect;

    [Header("Movement"), SerializeField] private float m_speed = 5;

    [Header("Jumping"), SerializeField] private float m_gravity = 40;
    [SerializeField] private float m_maxFallSpeed = 120;
    [Tooltip("When jump button pressed, this vertical impulse is applied"), SerializeField] private float m_jumpImpulse = 12.67f;
    [Tooltip("While holding the button down an additional force is added to the vert movement"), SerializeField] private float m_jumpHoldForce = 20;
    /// <summary>
    /// Hold force is always applied for the first m_jumpHoldTimeMin seconds of a jump, even if the
    /// button is already released, so a tap still gives a minimum jump height.
    /// </summary>
    [SerializeField] private float m_jumpHoldTimeMin = 0.1f;
    /// <summary>
    /// Past this time the hold force stops even if the button is still held, and the release
    /// multiplier and impulse are applied.
    /// </summary>
    [SerializeField] private float m_jumpHoldTimeMax = 0.8f;
    [Tooltip("When jump button released, current upward speed is multiplied by this"), SerializeField] private float m_jumpReleaseSpeedMultiplier = 0.8f;
    [Tooltip("When jump button released, this vertical impulse is applied"), SerializeField] private float m_jumpReleaseImpulse = -0.33f;
    /// <summary>
    /// Used as a fraction per second: at 0.2, each fixed step removes velocity * 0.2 * dt, so
    /// ground velocity drops by roughly a fifth over one second in the air.
    /// </summary>
    [Tooltip("How fast the player loses the ground velocity when in the air"), SerializeField] private float m_groundVelAirDampening = 0.2f;
    /// <summary>
    /// Mirrored in x for the left ray, so one offset describes both head rays.
    /// </summary>
    [SerializeField] private Vector2 m_hitHeadRayStartOffset = Vector2.zero;
    [SerializeField] private float m_hitHeadRayDist = 0.5f;
    /// <summary>
    /// Sideways speed added to control velocity when only one head ray is blocked, steering the
    /// player around a ledge edge while rising.
    /// </summary>
    [SerializeField] private float m_hitHeadAvoidSpeed = 1.0f;
    /// <summary>
    /// Ground or wall hits on these layers count as metal, which picks the mech landing sound when
    /// not in the lobby.
    /// </summary>
    [SerializeField] private LayerMask m_metalSurfaceMask;

    [Header("Water Movement"), SerializeField] private float m_waterSpeedMult = 0.8f;
    /// <summary>
    /// Per-second fraction of vertical control velocity removed while in water, clamped so one step
    /// never removes more than all of it.
    /// </summary>
    [SerializeField] private float m_waterDampeningY = 2.0f;
    [SerializeField] private float m_waterGravityMult = 0.8f;

    /// <summary>
    /// The ground circle cast starts this far above the transform position and moves down by
    /// m_groundDetectorDist.
    /// </summary>
    [Header("Ground detection"), SerializeField] private float m_groundDetectorStartOffset = 0.24f;
    [SerializeField] private float m_groundDetectorRadius = 0.24f;
    [SerializeField] private float m_groundDetectorDist = 0.1f;
    [Tooltip("How long after walking off an edge before can't jump anymore"), SerializeField] private float m_jumpLateTime = 0.1f;

    /// <summary>
    /// x offset is mirrored for leftward casts; y is shifted up and down by
    /// WALL_STICK_HEIGHT_RAY_OFFSET for the two confirmation rays.
    /// </summary>
    [Header("Wall Jump"), SerializeField] private Vector2 m_wallDetectorStartOffset = Vector2.zero;
    [SerializeField] private float m_wallDetectorRadius = 0.02f;
    [SerializeField] private float m_wallDetectorDist = 0.02f;
    [SerializeField] private float m_gravityOnWall = 40;
    /// <summary>
    /// Wall slide speed cap grows from Min to Max once the player has been on the wall longer than
    /// m_onWallStickTime, over m_onWallFallTime more seconds.
    /// </summary>
    [SerializeField] private float m_maxFallSpeedOnWallMin = 1;
    [SerializeField] private float m_maxFallSpeedOnWallMax = 10;
    [SerializeField] private float m_onWallStickTime = 1;
    [SerializeField] private float m_onWallFallTime = 2;

    /// <summary>
    /// Converted in Awake to a dot-product limit: two contact normals must point within this many
    /// degrees of exactly opposite for a squish.
    /// </summary>
    [Header("Squishing"), SerializeField] private float m_squishAngle = 45;
    /// <summary>
    /// Threshold for the sum of the two touching bodies' point velocities along their contact
    /// normals, not for the player's own speed.
    /// </summary>
    [SerializeField] private float m_squishVelocity = 100;
    [SerializeField] private float m_respawnTime = 5;

    [Header("Other"), SerializeField] private Transform m_visuals;
    [SerializeField] private TextMesh m_textName;
    /// <summary>
    /// Halved when applied and mirrored in x to match facing; a share of the player's velocity is
    /// then added.
    /// </summary>
    [SerializeField] private Vector2 m_lobbyBallKickVelocity = new Vector2(5.0f, 10.0f);
    [SerializeField] private float m_lobbyBallKickPlrVelMult = 0.5f;

    [SerializeField] private CircleCollider2D m_bodyCollider;

    [Header("Audio"), SerializeField] private AudioCue m_soundSquish;

    [SerializeField] private AudioCue m_soundJump;
    [SerializeField] private AudioCue m_soundLandLobby;
    [SerializeField] private AudioCue m_soundLandMech;

    /// <summary>
    /// Units per second the teleport effect travels toward the mech.
    /// </summary>
    [Header("Teleport"), SerializeField] private float m_teleportSpeed = 350.0f;
    [SerializeField] private GameObject m_prefabTeamSelectEffect;
    [SerializeField] private GameObject m_prefabTeleportEffect;
    [SerializeField] private GameObject m_prefabTeleportInEffect;
    [SerializeField] private GameObject m_prefabTeleportOutEffect;

    private enum eState
    {
        None,
        Idle,
        Run,
        Jump,
        Fall,
        Land,
        Wall,
        Dead
    }

    private enum eSurfaceType
    {
        None,
        Metal,
        Other
    }

    /// <summary>
    /// Within this horizontal distance the remote x offset shrinks at a fixed rate instead of by
    /// lerp.
    /// </summary>
    static readonly float NET_X_LERP_CLOSE_ENOUGH = 1.0f;

    private PlayerData m_data;
    private Rigidbody2D m_body;
    private SpriteRenderer m_sprite;
    private AnimStateMachine m_states;
    private PhotonView m_net;

    /// <summary>
    /// -1 means Initialise has not been called; GetInitialised and the lazy PlayerData lookup both
    /// test for it.
    /// </summary>
    private int m_playerId = -1;

    /// <summary>
    /// Last velocity written to the body; compared with the body's velocity next step to find
    /// outside pushes.
    /// </summary>
    private Vector2 m_velocity;
    /// <summary>
    /// Player-driven part of the velocity (run input, jump, gravity), kept apart from the velocity
    /// of whatever the player stands on.
    /// </summary>
    private Vector2 m_controlVelocity;
    /// <summary>
    /// Velocity of the surface under or beside the player, taken from its rigidbody each step it is
    /// touched and dampened in the air.
    /// </summary>
    private Vector2 m_groundVelocity;
    private Vector2 m_groundNormal = Vector2.up;

    /// <summary>
    /// Set in Update when A is pressed and cleared in FixedUpdate after movement, so a press
    /// between physics steps reaches UpdateControlledMovement.
    /// </summary>
    private bool m_jumpButtonPressed;
    /// <summary>
    /// Remembers a press made in the air; a jump fires on the next step that allows jumping as long
    /// as A is still held.
    /// </summary>
    private bool m_jumpButtonQueued;
    private bool m_onGround;
    private bool m_onWall;
    /// <summary>
    /// True from the jump impulse until the hold phase ends; while true the player is neither
    /// snapped to the ground nor moved along the ground tangent.
    /// </summary>
    private bool m_jumping;
    private bool m_teleporting;
    /// <summary>
    /// Set by OnTriggerStay2D and cleared at the end of each FixedUpdate, so it holds only while a
    /// water trigger keeps reporting contact.
    /// </summary>
    private bool m_inWater;

    private eSurfaceType m_landSurfaceType;

    /// <summary>
    /// Seconds since m_onGround last changed; used for late jumps and to delay Idle/Run switching
    /// to Fall by 0.2 s.
    /// </summary>
    private float m_groundStateTimer;
    private float m_jumpTimer;
    /// <summary>
    /// Seconds since m_onWall last changed; used for late wall jumps and to delay leaving the wall.
    /// </summary>
    private float m_wallStateTimer;
    /// <summary>
    /// Grows while sliding on a wall (and briefly after leaving it) and sets how fast the wall
    /// slide speed cap rises.
    /// </summary>
    private float m_wallStickTimer;

    /// <summary>
    /// Switch currently in reach; refreshed by OnTriggerStay2D and cleared by Update after 0.1 s
    /// without contact.
    /// </summary>
    private Control m_control;
    private float m_timeSinceControl;

    private Mech m_inMech;
    private bool m_inFriendlyMech;
    private bool m_inHostileMech;

    /// <summary>
    /// Makes the first received network position snap with no visual offset.
    /// </summary>
    private bool m_firstRPC = true;
    /// <summary>
    /// Gap between the drawn sprite and the authoritative transform on remote copies; it is added
    /// to the sprite position and decays toward zero.
    /// </summary>
    private Vector2 m_netPosOffset = Vector2.zero;
    private float m_netLastInput;
    private bool m_netLastJump;
    private float m_netTimeSinceSend;
    /// <summary>
    /// 0 means positions are sent in world space; a value n &gt; 0 means relative to the mech of
    /// team n - 1.
    /// </summary>
    private int m_netRelativeBody;

    /// <summary>
    /// Vertical distance above and below the wall cast start at which the two confirmation rays are
    /// fired.
    /// </summary>
    private readonly static float WALL_STICK_HEIGHT_RAY_OFFSET = 0.4f;

    /// <summary>
    /// Collisions reported since the last squish check; filled by the collision callbacks and
    /// cleared in UpdateSquishing.
    /// </summary>
    private List<Collision2D> m_currentCollisions = new List<Collision2D>();

    private Transform m_respawnEffect;

    private float m_timeAlive;

    /// <summary>
    /// Computed in Awake as -cos(m_squishAngle); the default 45 gives about -0.707.
    /// </summary>
    private float m_squishAngleDotMax = -1;

    /// <summary>
    /// Sprite local offset scaled by the player's scale; m_spriteOffsetUnscaled keeps the Awake
    /// value so rescaling never compounds.
    /// </summary>
    private Vector3 m_spriteOffset = Vector3.one;
    private Vector3 m_spriteOffsetUnscaled = Vector3.one;

    /// <summary>
    /// Label's local offset saved before it is unparented, so Update can keep placing it relative
    /// to the player.
    /// </summary>
    private Vector2 m_textNameOffset = Vector2.zero;

    public bool GetInitialised()
    {
        // True once Initialise has been given an id other than -1, even if the PlayerData has not
        // been found yet.
        return m_playerId != -1;
    }

    public PlayerData GetData()
    {
        return m_data;
    }

    public Mech GetInMech()
    {
        return m_inMech;
    }

    public bool GetInFriendlyMech()
    {
        return m_inFriendlyMech;
    }

    public bool GetInHostileMech()
    {
        return m_inHostileMech;
    }

    public void SetSpawnVel(Vector2 velocity)
    {
        // Ground velocity gets the same value, so the spawn speed is carried by the ground part
        // that UpdateMovement dampens in the air; in the air the control x part is overwritten by
        // input each step.
        m_body.velocity = velocity;
        m_velocity = velocity;
        m_groundVelocity = velocity;
    }

    public void TeleportThroughPipe(Vector2 position, Vector2 velocity)
    {
        // Body and transform are both set, and ground velocity is given the exit speed for the
        // same reason as in SetSpawnVel.
        m_body.position = position;
        m_body.velocity = velocity;
        transform.position = position;
        m_velocity = velocity;
        m_groundVelocity = velocity;
    }
    
    public void AddMechNetOffset(Vector2 offset)
    {
        // Moves only the transform; the body and the stored velocities are left as they are.
        transform.position = transform.position + (Vector3)offset;
    }
    
    public void Initialise(int playerId)
    {
        // PlayerData is looked up lazily from this id in Start or Update, so this may be called
        // before or after Start.
        m_playerId = playerId;
    }

    void Awake()
    {
        m_body = GetComponent<Rigidbody2D>();
        m_sprite = m_visuals.GetComponent<SpriteRenderer>();
        m_states = GetComponent<AnimStateMachine>();
        m_net = GetComponent<PhotonView>();
        // Unscaled sprite offset is stored once so later scale changes always start from this
        // value.
        m_spriteOffsetUnscaled = m_sprite.transform.localPosition;
        m_spriteOffset = m_spriteOffsetUnscaled;
        // Example: 45 degrees gives cos 0.707, so the limit is -0.707 and normals must be more
        // than 135 degrees apart.
        m_squishAngleDotMax = -Mathf.Cos(m_squishAngle * Mathf.Deg2Rad);

        TrailRenderer trail = GetComponentInChildren<TrailRenderer>();

        if (trail != null)
        {
            // Trail is drawn one sorting step below the sprite.
            trail.sortingOrder = m_sprite.sortingOrder - 1;
        }
    }

    void Start()
    {
        // May leave m_data null if the player id is not set or not found; Update retries until it
        // succeeds.
        InitPlayerData();

        m_states.RegisterCallbacks(OnEnterState, OnExitState, UpdateState);

        // Names are shown when online or in the lobby, but never while a replay is playing.
        bool showPlayerNames = Systems.Net.IsOnline || Systems.Lobby != null;
        showPlayerNames &= Systems.Replay == null || !SystemReplay.GetReplaying();

        m_textName.gameObject.SetActive(showPlayerNames);

        if (showPlayerNames)
        {
            m_textName.text = m_data == null ? string.Empty : m_data.GetName();
            m_textName.GetComponent<Renderer>().sortingOrder = 1000;
            // Label starts fully transparent; Update fades it in from camera zoom and time alive.
            m_textName.color = m_textName.color.WithAlpha(0.0f);

            if (m_textName.transform.parent != null)
            {
                m_textNameOffset = m_textName.transform.localPosition;
                // Unparented with world position kept, so label position no longer follows the
                // player's flipping x scale; Update repositions it each frame and OnDestroy must
                // destroy it separately.
                m_textName.transform.SetParent(null, true);
            }
        }

        Systems.Players.CallbackPlayerRemoved += OnPlayerUnassigned;
        Systems.Players.CallbackPlayerNamesChanged += OnPlayerNamesChanged;

        // Reset so the first network position received after Start snaps instead of building a
        // visual offset.
        m_firstRPC = true;
    }

    void Update()
    {
        m_timeAlive += Time.deltaTime;

        // Keeps retrying the PlayerData lookup each frame, since the player may be registered
        // after this object starts.
        if (m_data == null && m_playerId != -1)
        {
            InitPlayerData();
        }

        if (m_data == null)
            return;

        // Dead players skip input, networking and label updates; FixedUpdate zeroes their velocity
        // and the Dead state handles respawn.
        if (m_states.GetInState<eState>(eState.Dead))
            return;

        if (Systems.Lobby != null)
        {
            m_textName.text = m_data.GetName();
        }

        m_timeSinceControl += Time.deltaTime;
        // OnTriggerStay2D refreshes the timer each physics step while touching a switch, so the
        // switch is dropped 0.1 s after contact ends.
        if (m_timeSinceControl > 0.1f)
        {
            m_control = null;
        }
        if (m_control && m_data.GetButtonPressedB())
        {
            // Flips the local switch first and then sends the result, so the RPC carries the state
            // after the toggle.
            m_control.ToggleSwitch(false);
            m_data.OnSwitchFlipped(m_control.GetTeamId());
            if (Systems.Net.IsOnline && m_net.isMine)
            {
                // Builds RfcCtrlOn/RfcCtrlOff, with the team id appended for mech switches, e.g.
                // team 1 switched on gives RfcCtrlOn1; a negative team id keeps the level variant.
                string rpcStr = "RfcCtrl" + (m_control.GetOn() ? "On" : "Off");
                if (m_control.GetTeamId() >= 0) rpcStr += m_control.GetTeamId();
                m_net.RPC(rpcStr, PhotonTargets.All, new object[] {(byte)m_control.GetControl()});
                Systems.Net.SendRPCsImmediately();
            }
        }
        if (m_data.GetButtonPressedA())
        {
            m_jumpButtonPressed = true;
        }

        // Sends early when input changes, but never more often than the minimum interval;
        // FixedUpdate covers the maximum interval.
        if (m_net.isMine && m_netTimeSinceSend > Systems.Net.GetPlayerSendTimeMin())
        {
            // Example: move input going from 0.50 to 0.54 is below the 0.05 threshold and sends
            // nothing; a change in jump button state always qualifies.
            if (m_netLastJump != m_data.GetButtonA() || Mathf.Abs(m_netLastInput - m_data.GetMoveInput()) >= 0.05f)
            {
                SendState();
            }
        }

        UpdateNetMovement();
        NetDrawError();

        if (m_textName != null)
        {
            const float zoomOutDist = 14.0f, zoomInDist = 12.0f;

            if (Systems.Net.IsOnline || Systems.Lobby != null)
            {
                float dist = CameraGame.Interface.GetCamera().orthographicSize;
                // InverseLerp clamps: orthographic size 14 or more gives alpha 0, 12 or less gives
                // 1, and 13 gives 0.5.
                float textAlpha = Mathf.InverseLerp(zoomOutDist, zoomInDist, dist);

                if (m_timeAlive < 1.0f)
                    textAlpha *= Mathf.Lerp(0.0f, 1.0f, (m_timeAlive - 0.2f) / 0.35f);

                if (SystemDebug.Data.m_hudDisabled)
                    textAlpha = 0.0f;

                // Uses the network offset too, so on remote copies the label follows the drawn
                // sprite rather than the transform.
                m_textName.transform.position = transform.position + (Vector3) (m_textNameOffset + m_netPosOffset);
                m_textName.color = m_textName.color.WithAlpha(textAlpha);

                m_textName.gameObject.SetActive(textAlpha > 0.0f && !SystemReplay.GetReplaying());
            }
        }

    }

    void FixedUpdate()
    {
        if (m_data == null)
            return;

        // Counted in fixed time and reset by SendState, which runs both here and in Update.
        m_netTimeSinceSend += Time.fixedDeltaTime;

        // Periodic send when no input change has triggered a send within the maximum interval.
        if (m_net.isMine && m_netTimeSinceSend > Systems.Net.GetPlayerSendTimeMax())
        {
            SendState();
        }

        if (!m_data.GetLocal())
        {
            // Remote players advance their received input once per physics step.
            m_data.OnNetInputFixedUpdate();
        }

        if (!m_states.GetInState<eState>(eState.Dead))
        {
            UpdateMovement();

            if (m_data.GetMoveInput() != 0.0f)
            {
                // Flips the x scale when the sign of input differs from the sign of the scale;
                // zero input keeps the current facing.
                if ((m_data.GetMoveInput() < 0) != (transform.localScale.x < 0))
                {
                    transform.localScale = transform.localScale.WithX(-transform.localScale.x);
                }
            }

            // Cleared only after movement has used it, so each press is seen by at most one
            // physics step.
            m_jumpButtonPressed = false;

            UpdateSquishing();
        }
        else
        {
            // While dead all velocity parts and the body velocity are held at zero.
            m_controlVelocity = Vector2.zero;
            m_groundVelocity = Vector2.zero;
            m_velocity = Vector2.zero;
            m_body.velocity = m_velocity;
        }

        // Cleared here so OnTriggerStay2D must set it again during the next physics step for water
        // to still count.
        m_inWater = false;
    }

    // NOTE: a two part acceleration system is used where the player has in control and ground  velocity, added together for final velocity.
    //       this is needed because when walking inside mech with onboard mech physics we need to move with the floors, but when jumping the player
    //       should be able to move seperately infront of the mechs.

    void UpdateMovement()
    {
        // get the actual position and velocity, to resolve out later
        Vector2 position = transform.position;

        // Difference between the velocity set last step and what physics produced, i.e. how much a
        // mech or other body pushed the player.
        Vector2 prevMechVelDelta = m_velocity - m_body.velocity;
        Vector2 prevGroundVelocity = m_groundVelocity;

        // update ground and wall state
        UpdateGroundState(ref position);

        // lose ground speed when in the air
        if (!m_onGround && !m_onWall)
        {
            m_groundVelocity -= m_groundVelocity * m_groundVelAirDampening * Time.fixedDeltaTime;
        }

        // adjust the control velocity with any potential change in ground velocity (so player moves through floor)
        Vector2 controlDeltaGround = m_groundVelocity - prevGroundVelocity;
        // Removes the ground change from control velocity so their sum stays the same when the
        // surface velocity changes, keeping the player moving with the floor.
        m_controlVelocity -= controlDeltaGround;

        // adjust the control velocity with any potential mech velocity push, so player doesn't collide into mechs
        m_controlVelocity -= prevMechVelDelta;

        // accelerate the velocities
        UpdateControlledMovement();

        // the actual required velocity
        m_velocity = m_controlVelocity + m_groundVelocity;

        // set (not incremental)
        m_body.velocity = m_velocity;

        // The position may have been snapped to ground or wall in UpdateGroundState; z is kept
        // from the transform.
        transform.position = position.WithZ(transform.position.z);

        Vector3 nvsOffset = m_spriteOffset + m_netPosOffset.WithZ(0);
        // Sprite is placed from the transform plus scaled offset and network offset, so remote
        // copies draw where the smoothed position is.
        m_sprite.transform.position = transform.position + nvsOffset;
    }

    void UpdateGroundState(ref Vector2 position)
    {
        bool onGroundPrev = m_onGround;
        bool onWallPrev = m_onWall;
        
        // Reset every step; stays up unless the ground cast hits a solid collider this step.
        m_groundNormal = Vector3.up;
        m_onGround = false;

        // Circle cast starts m_groundDetectorStartOffset above the feet and travels down
        // m_groundDetectorDist, against the layers the player collides with.
        RaycastHit2D[] hits = Physics2D.CircleCastAll((Vector2)transform.position + new Vector2(0, m_groundDetectorStartOffset), 
        m_groundDetectorRadius, Vector2.down, m_groundDetectorDist, Constants.LAYER_PLAYER_COLLIDE);

        RaycastHit2D hitInfo = new RaycastHit2D();

        foreach (RaycastHit2D hit in hits)
        {
            // Triggers are skipped and the first solid hit in cast order is used.
            if (hit.collider != null && !hit.collider.isTrigger)
            {
                hitInfo = hit;
                break;
            }
        }

        if (hitInfo.collider != null)
        {
            if (hitInfo.collider.gameObject.IsInLayerMask(m_metalSurfaceMask))
            {
                m_landSurfaceType = eSurfaceType.Metal;
            }
            else
            {
                m_landSurfaceType = eSurfaceType.Other;
            }

            m_onGround = true;
            m_groundNormal = hitInfo.normal;

            // Uses the collider's own rigidbody, else the one on its root object, so parts of a
            // moving mech report its velocity at the contact point.
            Rigidbody2D rbody = hitInfo.collider.GetComponent<Rigidbody2D>();
            if (rbody == null)
            {
                rbody = hitInfo.collider.transform.root.GetComponent<Rigidbody2D>();
            }

            if (rbody)
            {
                m_groundVelocity = rbody.GetPointVelocity(hitInfo.point);
            }
            else
            {
                m_groundVelocity = Vector3.zero;
            }

            if (!m_jumping)
            {
                // When not jumping, casts the body collider down to the ground hit distance and
                // pulls the position down so the body rests on the surface instead of hovering.
                hitInfo = Physics2D.CircleCast((Vector2)transform.position + m_bodyCollider.offset, m_bodyCollider.radius, Vector2.down, hitInfo.distance, Constants.LAYER_PLAYER_COLLIDE);
                if (hitInfo.collider != null && !hitInfo.collider.isTrigger)
                {
                    position.y -= hitInfo.distance - (m_bodyCollider.offset.y - m_bodyCollider.radius);
                }
            }
        }

        // wall raycasts
        bool onWallState = false;

        // Walls are only tested in the air and only on the side the move input points to, so
        // holding toward a wall is needed to cling.
        if (!m_onGround)
        {
            if (m_data.GetMoveInput() > 0.0f)
            {
                onWallState = WallRayCast(Vector2.right, ref position);
            }
            else if (m_data.GetMoveInput() < 0.0f)
            {
                onWallState = WallRayCast(Vector2.left, ref position);
            }
            else
            {
                onWallState = false;
                // With no input the wall state drops at once, without the 0.2 s delay used below.
                m_onWall = onWallState;
            }
        }
        else if (m_wallStateTimer > 0.2f)
        {
            onWallState = false;
        }

        // Grabbing a wall is applied at once; leaving it waits until the current wall state is
        // older than 0.2 s, so brief misses do not drop the player.
        if (onWallState || m_wallStateTimer > 0.2f)
        {
            m_onWall = onWallState;
        }

        m_groundStateTimer += Time.fixedDeltaTime;

        if (onGroundPrev != m_onGround)
        {
            // Both timers restart on any change, so they measure time in the current on/off state.
            m_groundStateTimer = 0.0f;
        }

        m_wallStateTimer += Time.deltaTime;

        if (onWallPrev != m_onWall)
        {
            m_wallStateTimer = 0.0f;
        }
    }

    void UpdateControlledMovement()
    {
        float speed = m_speed;

        // Water scales run speed: default 5 * 0.8 = 4.
        if (m_inWater)
            speed *= m_waterSpeedMult;

        // horizontal movement
        if (SystemGame.GetGameStarted())
        {
            float horMove = m_data.GetMoveInput();

            if (m_onGround && !m_jumping)
            {
                // On ground and not jumping, the whole control velocity is replaced with input
                // along the ground tangent, which also drops any vertical part and lets the player
                // follow slopes.
                m_controlVelocity = horMove * speed * m_groundNormal.GetTangentR();
            }
            else if (!m_onWall)
            {
                m_controlVelocity.x = horMove * speed;
            }
            else
            {
                // Pressing into a wall gives no horizontal control speed; the player stays against
                // it through the wall snap and ground velocity.
                m_controlVelocity.x = 0.0f;
            }
        }
        else
        {
            m_controlVelocity.x = 0.0f;
        }

        // jump
        bool doJump = false;

        // Jump is allowed on ground, on a wall, in water, within m_jumpLateTime after leaving
        // ground while moving down, or within m_jumpLateTime of any wall state change.
        if (m_onGround || m_onWall || m_inWater || (m_controlVelocity.y < 0.0f && m_groundStateTimer < m_jumpLateTime) || m_wallStateTimer < m_jumpLateTime)
        {
            // Fires on a fresh press, or on a press queued in the air if A is still held now.
            doJump = m_jumpButtonPressed || (m_jumpButtonQueued && m_data.GetButtonA());
        }
        else if (m_jumpButtonPressed)
        {
            m_jumpButtonQueued = true;
        }
        else if (m_jumpButtonQueued && !m_data.GetButtonA())
        {
            // Releasing A drops a queued jump, so only a held press carries over to landing.
            m_jumpButtonQueued = false;
        }

        if (doJump)
        {
            m_jumping = true;
            m_jumpButtonQueued = false;
            m_jumpTimer = 0.0f;
            m_states.SetState<eState>(eState.Jump);
            // Replaces vertical control velocity, so any fall speed is cancelled by the jump.
            m_controlVelocity.y = m_jumpImpulse;
        }

        if (m_jumping)
        {
            m_jumpTimer += Time.deltaTime;
        }
        if (m_jumping)
        {
            // press and hold jump higher jump
            if (m_jumpTimer < m_jumpHoldTimeMin || (m_data.GetButtonA() && m_jumpTimer < m_jumpHoldTimeMax))
            {
                // Example with defaults: hold force 20 adds 20 * dt each step, up to 0.8 s, or for
                // 0.1 s even if released.
                m_controlVelocity.y += m_jumpHoldForce * Time.fixedDeltaTime;
            }
            // let go of jump early
            else
            {
                m_jumping = false;

                if (m_controlVelocity.y > 0)
                {
                    // Only upward speed is cut; e.g. 10 becomes 8, then the release impulse makes
                    // it 7.67.
                    m_controlVelocity.y *= m_jumpReleaseSpeedMultiplier;
                }

                m_controlVelocity.y += m_jumpReleaseImpulse;
            }

            // avoid head hitting terrains
            const float hitHeadMinVelocity = 3.0f;
            // Head rays are only cast while rising faster than 3 units per second.
            if (m_controlVelocity.y > hitHeadMinVelocity)
            {
                bool hitHeadL = HitHeadRayCast(true);
                bool hitHeadR = HitHeadRayCast(false);

                // avoid the ledge, or ceiling
                if (hitHeadL && !hitHeadR && m_controlVelocity.x >= 0.0f)
                {
                    m_controlVelocity.x += m_hitHeadAvoidSpeed;
                }
                else if (hitHeadR && !hitHeadL && m_controlVelocity.x <= 0.0f)
                {
                    m_controlVelocity.x -= m_hitHeadAvoidSpeed;
                }
            }
        }

        // longer the player stays on the wall the longer they stay there, so you can wall jump up
        if ((!m_onGround && m_onWall && m_controlVelocity.y <= 0.01f) || (!m_onWall && m_wallStateTimer < 0.1f))
        {
            m_wallStickTimer += Time.deltaTime;
        }
        else
        {
            m_wallStickTimer = 0.0f;
        }

        // gravity
        if (!m_onGround || m_controlVelocity.y > 0)
        {
            float inWaterPerc = m_inWater ? m_waterGravityMult : 1.0f;

            float gravity = m_gravity * inWaterPerc;
            float maxFallSpeed = m_maxFallSpeed * inWaterPerc;

            if (m_onWall && m_controlVelocity.y <= 0.01f)
            {
                gravity = m_gravityOnWall * inWaterPerc;
                // Example with defaults (stick 1, fall 2, min 1, max 10): timer 2 s gives 0.5,
                // squared 0.25, so the cap is 1 + 9 * 0.25 = 3.25.
                float wallStickPerc = Mathf.InverseLerp(m_onWallStickTime, m_onWallStickTime + m_onWallFallTime, m_wallStickTimer);
                wallStickPerc *= wallStickPerc;
                maxFallSpeed = Mathf.Lerp(m_maxFallSpeedOnWallMin, m_maxFallSpeedOnWallMax, wallStickPerc) * inWaterPerc;
            }

            // Utils.AccelerateWithDampening is given -maxFallSpeed and -gravity to move vertical
            // speed down toward the cap.
            m_controlVelocity.y = Utils.AccelerateWithDampening(m_controlVelocity.y, -maxFallSpeed, -gravity, Time.fixedDeltaTime);
        }

        if (m_inWater)
        {
            // Clamp01 keeps the removed fraction at or below the whole speed even for large time
            // steps.
            m_controlVelocity.y -= m_controlVelocity.y * Mathf.Clamp01(m_waterDampeningY * Time.fixedDeltaTime);
        }
    }

    // adjust network position to make up for overall network lag
    void UpdateNetMovement()
    {
        // Dead remote players keep their current offset.
        if (m_states.GetInState(eState.Dead))
            return;

        // Only remote copies when online; the owner's sprite is placed in UpdateMovement.
        if (Systems.Net.IsOnline && !m_net.isMine)
        {
            float currDist = Mathf.Abs(m_netPosOffset.x);

            float xSpeed = 0.0f;
            if (currDist <= NET_X_LERP_CLOSE_ENOUGH)
            {
                // Within 1 unit the x offset shrinks at 60% of run speed, only while the remote
                // player has move input; xSpeed stays 0 so the lerp below leaves x alone.
                float linearSpeed = m_data.GetMoveInput() != 0.0f ? m_speed * 0.6f * Time.deltaTime : 0.0f;
                m_netPosOffset = new Vector2(Mathf.MoveTowards(m_netPosOffset.x, 0.0f, linearSpeed), m_netPosOffset.y);
            }
            else
            {
                // Farther than 1 unit the x offset closes by a lerp fraction per frame instead.
                xSpeed = Systems.Net.GetPlayerLerpSpeed().x * Time.deltaTime;
            }

            float ySpeed = Systems.Net.GetPlayerLerpSpeed().y * Time.deltaTime;

            m_netPosOffset = new Vector2(
                Mathf.Lerp(m_netPosOffset.x, 0.0f, xSpeed),
                Mathf.Lerp(m_netPosOffset.y, 0.0f, ySpeed)
            );

            ContactFilter2D contactFilter = new ContactFilter2D
            {
                useLayerMask = true,
                layerMask = Physics2D.GetLayerCollisionMask(10),
                useTriggers = false
            };

            Collider2D[] foundColliders = new Collider2D[4];

            Vector2 collDetectPos = (Vector2)transform.position + m_netPosOffset + m_bodyCollider.offset;
            // A slightly smaller circle (80% radius) at the drawn position tests whether the
            // sprite overlaps solid geometry.
            float collDetectRadius = m_bodyCollider.radius * 0.8f;

            int hits = Physics2D.OverlapCircle(collDetectPos, collDetectRadius, contactFilter, foundColliders);

            if (hits > 0)
            {
                // Any hit other than the player's own body collapses the offset at twice run speed
                // so the sprite does not stay inside walls.
                if (Array.Exists(foundColliders, item => item != null && item.gameObject != m_bodyCollider.gameObject))
                {
                    m_netPosOffset = new Vector2(
                        Mathf.MoveTowards(m_netPosOffset.x, 0.0f, m_speed * 2 * Time.deltaTime),
                        Mathf.MoveTowards(m_netPosOffset.y, 0.0f, m_speed * 2 * Time.deltaTime)
                    );
                }
            }

            m_sprite.transform.position = transform.position + m_spriteOffset + m_netPosOffset.WithZ(0);
        }
    }

    void UpdateSquishing()
    {
        // Only the owner detects squishes; others learn of them through the RfcSquish RPC.
        if (m_net.isMine)
        {
            bool hitSomething = false;

            // Tests each pair of recorded collisions with different objects and stops after the
            // first squish, so one step sends at most one RPC.
            for (int i = 0; i < m_currentCollisions.Count && !hitSomething; ++i)
            {
                Collision2D collA = m_currentCollisions[i];
                float velA = 0.0f;

                if (collA.rigidbody != null)
                {
                    // Speed of the touching body along the contact normal at the contact point;
                    // static colliders without a rigidbody count as 0.
                    velA = Vector2.Dot(collA.contacts[0].normal, collA.rigidbody.GetPointVelocity(collA.contacts[0].point));
                }

                for (int j = i; j < m_currentCollisions.Count && !hitSomething; ++j)
                {
                    Collision2D collB = m_currentCollisions[j];

                    if (collA.gameObject == collB.gameObject)
                    {
                        continue;
                    }

                    float velB = 0.0f;

                    if (collB.rigidbody != null)
                    {
                        velB = Vector2.Dot(collB.contacts[0].normal, collB.rigidbody.GetPointVelocity(collB.contacts[0].point));
                    }

                    // Combined closing speed must reach m_squishVelocity; e.g. 60 + 45 = 105
                    // passes the default 100.
                    if (velA + velB < m_squishVelocity)
                    {
                        continue;
                    }

                    // Normals pointing nearly opposite mean the player is pinched between two
                    // surfaces.
                    if (Vector2.Dot(collA.contacts[0].normal, collB.contacts[0].normal) < m_squishAngleDotMax)
                    {
                        if (Application.isEditor)
                        {
                            // Editor-only log of the angle between normals measured from straight
                            // opposite, and each body's normal speed.
                            string debugMsg = "Squish: Angle: " + (180.0f - Mathf.Rad2Deg * Mathf.Acos(Vector2.Dot(collA.contacts[0].normal, collB.contacts[0].normal)));

                            if (collA.rigidbody != null)
                            {
                                debugMsg += "\n - VelA " + Vector2.Dot(collA.contacts[0].normal, collA.rigidbody.GetPointVelocity(collA.contacts[0].point));
                            }
                            if (collB.rigidbody != null)
                            {
                                debugMsg += "\n - VelB " + Vector2.Dot(collB.contacts[0].normal, collB.rigidbody.GetPointVelocity(collB.contacts[0].point));
                            }

                            Debug.Log(debugMsg);
                        }

                        m_net.RPC("RfcSquish", PhotonTargets.All);
                        hitSomething = true;
                    }
                }
            }
        }

        // Clears reported collisions so the next check sees only newer contacts.
        m_currentCollisions.Clear();
    }

    void OnEnterState(string oldState, string newState)
    {
        switch (m_states.GetState<eState>())
        {
            case eState.Dead:
                // Dead players stop being simulated and lose all collisions, including their
                // triggers, and mech membership is cleared.
                m_body.isKinematic = true;
                Array.ForEach(GetComponentsInChildren<Collider2D>(), item => item.enabled = false);
                m_inMech = null;
                m_inFriendlyMech = false;
                m_inHostileMech = false;
                // Resets to world space so later position sends are not relative to a mech.
                m_netRelativeBody = 0;
                m_textName.gameObject.SetActive(false);
                break;

            case eState.Land:
            case eState.Wall:

                if (Systems.Lobby != null)
                {
                    // Landing and wall sounds play on landing or grabbing a wall: the lobby sound
                    // in the lobby, otherwise only the mech sound on metal, nothing on other
                    // surfaces.
                    SystemAudio.Play(m_soundLandLobby, transform);
                }
                else if (m_landSurfaceType == eSurfaceType.Metal)
                {
                    SystemAudio.Play(m_soundLandMech, transform);
                }
                break;

            case eState.Jump:

                SystemAudio.Play(m_soundJump, transform);
                break;
        }
    }
    void OnExitState(string oldState, string newState)
    {
        switch (m_states.GetState<eState>())
        {
            case eState.Dead:
                m_body.isKinematic = false;
                // Reverses what the Dead case in OnEnterState set up; the label comes back only
                // when online.
                Array.ForEach(GetComponentsInChildren<Collider2D>(), item => item.enabled = true);
                m_textName.gameObject.SetActive(Systems.Net.IsOnline);
                break;
        }
    }

    void UpdateState(string state)
    {
        // State updates are ignored until PlayerData is available.
        if (m_data == null)
        {
            return;
        }

        switch (m_states.GetState<eState>())
        {
            case eState.Idle:

                if (m_onWall)
                {
                    m_states.SetState(eState.Wall);
                }
                else if (!m_onGround && m_groundStateTimer > 0.2f)
                {
                    m_states.SetState(eState.Fall);
                }
                else if (!Utils.ApproximatelyZero(m_data.GetMoveInput()))
                {
                    m_states.SetState(eState.Run);
                }
                break;

            case eState.Run:

                if (m_onWall)
                {
                    m_states.SetState(eState.Wall);
                }
                else if (!m_onGround && m_groundStateTimer > 0.2f)
                {
                    m_states.SetState(eState.Fall);
                }
                else if (Utils.ApproximatelyZero(m_data.GetMoveInput()))
                {
                    m_states.SetState(eState.Idle);
                }
                break;

            case eState.Jump:

                // The first 0.1 s of a jump is kept so ground still detected at takeoff does not
                // end it at once.
                if (m_states.GetStateTime() > 0.1f)
                {
                    // Land once grounded with the hold phase over; otherwise Fall when control
                    // velocity turns downward.
                    if (m_onGround && !m_jumping)
                    {
                        m_states.SetState(eState.Land);
                    }
                    else if (m_controlVelocity.y < 0)
                    {
                        m_states.SetState(eState.Fall);
                    }
                }
                break;

            case eState.Fall:

                if (m_onWall)
                {
                    m_states.SetState(eState.Wall);
                }
                else if (m_onGround)
                {
                    m_states.SetState(eState.Land);
                }
                break;

            case eState.Land:

                if (m_onWall)
                {
                    m_states.SetState(eState.Wall);
                }
                else if (!m_onGround)
                {
                    m_states.SetState(eState.Fall);
                }
                break;

            case eState.Wall:

                if (!m_onWall)
                {
                    if (m_onGround)
                    {
                        m_states.SetState(eState.Land);
                    }
                    else
                    {
                        m_states.SetState(eState.Fall);
                    }
                }
                break;

            case eState.Dead:

                // After m_respawnTime seconds dead the owner sends the respawn RPC to all clients;
                // the state time keeps growing, so it can be sent again until the state changes.
                if (m_states.GetStateTime() > m_respawnTime && m_net.isMine)
                {
                    m_net.RPC("RfcRespawn", PhotonTargets.All);
                }
                else if (m_net.isMine)
                {
                    // During the first second dead, the owner spawns the respawn effect once,
                    // passes it the respawn time and keeps moving it to the respawn position.
                    if (m_respawnEffect == null && m_states.GetStateTime() < 1.0f)
                    {
                        m_respawnEffect = ExtentionsMethodsPool.Spawn(m_prefabRespawnEffect).transform;
                        m_respawnEffect.SendMessage("MsgSetTime", m_respawnTime);
                    }

                    if (m_respawnEffect != null)
                    {
                        m_respawnEffect.position = FindRespawnPosition();
                    }
                }

                break;
        }
    }

    void InitPlayerData()
    {
        // Runs only once data is missing and an id is set, so repeated calls after success do
        // nothing.
        if (m_data == null && m_playerId != -1)
        {
            m_data = SystemPlayers.GetPlayer(m_playerId);

            if (m_data != null)
            {
                // Links the data back to this object and applies body parts and scale before
                // subscribing to later part and team changes.
                m_data.SetGameObject(gameObject);

                if (Systems.Net.IsOnline)
                {
                    m_textName.text = m_data.GetName();
                }

                GetComponent<PlayerParts>().Inititalise(m_data);
                m_spriteOffset = m_spriteOffsetUnscaled;
                // Scales x and y of the sprite offset by player scale, starting from the unscaled
                // value each time.
                m_spriteOffset.Scale(new Vector3(m_data.GetPlayerScale(), m_data.GetPlayerScale(), 1));
                m_data.CallbackOnChangeParts += OnChangeParts;
                m_data.CallbackOnChangeTeam += OnChangeParts;
            }
        }
    }

    void OnChangeParts()
    {
        // Team changes reuse this handler, so parts and scale are reapplied on either change.
        GetComponent<PlayerParts>().Inititalise(m_data);
        m_spriteOffset = m_spriteOffsetUnscaled;
        m_spriteOffset.Scale(new Vector3(m_data.GetPlayerScale(), m_data.GetPlayerScale(), 1));
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (m_data == null)
        {
            return;
        }

        if (other.tag == Constants.TAG_CONTROL)
        {
            Control control = other.transform.GetComponent<Control>();
            if (control != null)
            {
                // Takes a new switch when none is held or it is the same one, and replaces a level
                // switch with a mech switch when both are touched.
                if (m_control == null || m_control == control ||
                    // prefer level controls over mech controls when multiple selected
                    (m_control.GetIsLevelControl() && !control.GetIsLevelControl()))
                {
                    m_timeSinceControl = 0.0f;
                    m_control = control;
                }
            }
        }
        else if (other.tag == Constants.TAG_MECH)
        {
            Mech mech = other.transform.GetComponentInParent<Mech>();
            if (mech != null)
            {
                m_inMech = mech;
                bool wasInHostileMech = m_inHostileMech;

                // Entering an enemy team's mech counts as hostile; OnEnterHostileMech fires only
                // when changing from not hostile to hostile.
                m_inFriendlyMech = mech.GetTeam() == m_data.GetTeamId();
                m_inHostileMech = !m_inFriendlyMech;

                if (!wasInHostileMech && m_inHostileMech)
                {
                    m_data.OnEnterHostileMech();
                }

                // Mech of team n is sent as n + 1, so 0 stays free for world space.
                m_netRelativeBody = mech.GetTeam() + 1;
            }
        }
        else if (other.gameObject.layer == (int)eLayers.Water)
        {
            m_inWater = true;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (m_data == null)
        {
            return;
        }

        if (other.tag == Constants.TAG_PLAYER)
        {
            // Player contact is ignored during replay.
            if (SystemReplay.GetReplaying())
                return;

            // The other player's trigger collider is expected on a child, so the Player is taken
            // from its parent.
            Player otherPlayer = other.transform.parent.GetComponent<Player>();

            if (otherPlayer != null)
            {
                // Intruder in a hostile mech touching a defender inside their own mech: the
                // defender records the ejection and the intruder is teleported back to its own
                // mech.
                if (m_inHostileMech && otherPlayer.GetInFriendlyMech() && m_data.GetTeamId() != otherPlayer.GetData().GetTeamId())
                {
                    if (otherPlayer.GetData() != null)
                    {
                        otherPlayer.GetData().OnEjectPlayer(m_data);
                    }

                    TeleportToMech();
                }
            }
        }
        else if (Systems.Lobby != null)
        {
            // player is in the lobby
            if (m_data.GetLocal())
            {
                if (other.tag == Constants.TAG_LOBBY_TEAMA)
                {
                    SystemAudio.Play("SoundLobbyTeamSelect", transform);
                    // Team pad A sets team 0 and pad B team 1, each playing a sound and spawning a
                    // team-tinted effect 0.3 units above the player.
                    m_data.SetTeamId(0);
                    GameObject teamSelectEffect = ExtentionsMethodsPool.Spawn(m_prefabTeamSelectEffect, (Vector3)((Vector2)transform.position + Vector2.up * 0.3f), Quaternion.Euler(-90, 0, 0));
                    teamSelectEffect.SendMessage("MsgSetTeam", 0, SendMessageOptions.RequireReceiver);
                }
                else if (other.tag == Constants.TAG_LOBBY_TEAMB)
                {
                    SystemAudio.Play("SoundLobbyTeamSelect", transform);
                    m_data.SetTeamId(1);
                    GameObject teamSelectEffect = ExtentionsMethodsPool.Spawn(m_prefabTeamSelectEffect, (Vector3)((Vector2)transform.position + Vector2.up * 0.3f), Quaternion.Euler(-90, 0, 0));
                    teamSelectEffect.SendMessage("MsgSetTeam", 1, SendMessageOptions.RequireReceiver);
                }
                else if (other.tag == Constants.TAG_LOBBY_PARTS)
                {
                    m_data.SelectRandomBodyParts();
                }
            }
            
            if (other.tag == Constants.TAG_LOBBY_DISCONNECT)
            {
                Systems.Lobby.CrushPlayer(m_data);
            }
            else if (other.gameObject.name == "BallNoBounce")
            {
                Rigidbody2D ballBody = other.transform.parent.GetComponent<Rigidbody2D>();

                SystemAudio.Play("SoundBasketballLobbyThrow", transform);
                // Example with defaults facing left: kick (5, 10) flips to (-5, 10), halved to
                // (-2.5, 5), plus half the player's velocity.
                ballBody.velocity = 
                    new Vector2(Utils.Flip(m_lobbyBallKickVelocity.x, transform.localScale.x < 0), m_lobbyBallKickVelocity.y) * 0.5f +
                    m_velocity * m_lobbyBallKickPlrVelMult;

                Vector2 kickPos = (Vector2)transform.position + new Vector2(Utils.Flip(0.25f, transform.localScale.x < 0), 0.5f);

                // The ball body is moved to a point in front of and above the player, and the jump
                // between old and new position is passed to the ball's visual snap offset.
                other.transform.parent.GetComponentInChildren<LobbyBall>().AddSnapOffset(kickPos - (Vector2)other.transform.position);
                ballBody.MovePosition(kickPos);
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Leaving any mech trigger clears all mech membership and sends positions in world space
        // again.
        if (other.tag == Constants.TAG_MECH)
        {
            m_inMech = null;
            m_inFriendlyMech = false;
            m_inHostileMech = false;
            m_netRelativeBody = 0;
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        // Enter and stay both add, so the squish check sees new and ongoing contacts.
        m_currentCollisions.Add(coll);
    }

    void OnCollisionStay2D(Collision2D coll)
    {
        m_currentCollisions.Add(coll);
    }

    bool HitHeadRayCast(bool left)
    {
        Vector2 headOffset = m_hitHeadRayStartOffset;
        if (left)
        {
            headOffset.x = -headOffset.x;
        }

        // Ray from the mirrored head offset straight up; any solid hit within m_hitHeadRayDist
        // counts as blocked.
        RaycastHit2D[] hits = Physics2D.RaycastAll((Vector2)transform.position + headOffset, Vector2.up, m_hitHeadRayDist, Constants.LAYER_PLAYER_COLLIDE);
        return Array.Exists(hits, item => item.collider != null && !item.collider.isTrigger);
    }

    bool WallRayCast(Vector2 direction, ref Vector2 position)
    {
        Vector2 offset = m_wallDetectorStartOffset;
        // Leftward casts mirror the x offset so both sides use one setting.
        if (direction.x < 0)
            offset.x = offset.x * -1;

        bool onWallState = false;

        RaycastHit2D[] hits = Physics2D.CircleCastAll((Vector2)transform.position + offset, m_wallDetectorRadius, direction, m_wallDetectorDist, Constants.LAYER_PLAYER_COLLIDE);

        RaycastHit2D hitInfo = new RaycastHit2D();

        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider != null && !hit.collider.isTrigger)
            {
                hitInfo = hit;
                // First solid hit in cast order is the wall candidate.
                onWallState = true;
                break;
            }
        }

        // Confirmation rays reach 1.5 times the cast distance plus radius, e.g. (0.02 + 0.02) *
        // 1.5 = 0.06 with defaults.
        float rayDist = (m_wallDetectorDist + m_wallDetectorRadius) * 1.5f;

        if (onWallState)
        {
            // Needs solid hits both 0.4 above and 0.4 below the cast start, so ledges and corners
            // shorter than the player do not count as walls.
            offset.y = offset.y + WALL_STICK_HEIGHT_RAY_OFFSET;

            RaycastHit2D[] hitsExtra = Physics2D.RaycastAll((Vector2)transform.position + offset, direction, rayDist, Constants.LAYER_PLAYER_COLLIDE);

            bool hitAbove = Array.Exists(hitsExtra, item => item.collider != null && !item.collider.isTrigger);
            if (!hitAbove)
            {
                onWallState = false;
            }
        }

        if (onWallState)
        {
            // Shifted by twice the offset because offset.y was already raised by one offset above.
            offset.y = offset.y - WALL_STICK_HEIGHT_RAY_OFFSET * 2;

            RaycastHit2D[] hitsExtra = Physics2D.RaycastAll((Vector2)transform.position + offset, direction, rayDist, Constants.LAYER_PLAYER_COLLIDE);

            bool hitBelow = Array.Exists(hitsExtra, item => item.collider != null && !item.collider.isTrigger);
            if (!hitBelow)
            {
                onWallState = false;
            }
        }

        if (onWallState)
        {
            Rigidbody2D rbody = hitInfo.collider.transform.root.GetComponent<Rigidbody2D>();

            if (rbody)
            {
                // Velocity of the wall's root body sampled at the player's position, so the player
                // moves with a moving mech wall.
                m_groundVelocity = rbody.GetPointVelocity(transform.position);
            }
            else
            {
                m_groundVelocity = Vector3.zero;
            }

            // Pulls the player against the wall only when not moving up, so an upward jump along
            // the wall is not held back.
            if (m_controlVelocity.y <= 0.01f)
            {
                position.x += direction.x * (hitInfo.distance + m_wallDetectorStartOffset.x + m_wallDetectorRadius - m_bodyCollider.radius);
            }

            if (hitInfo.collider.gameObject.IsInLayerMask(m_metalSurfaceMask))
            {
                m_landSurfaceType = eSurfaceType.Metal;
            }
            else
            {
                m_landSurfaceType = eSurfaceType.Other;
            }
        }

        return onWallState;
    }

    void OnDrawGizmos()
    {
        // Draws the ground cast start and end circles, and one wall circle per side, yellow while
        // detected.
        Utility.DrawCircleGizmo((Vector2)transform.position + new Vector2(0, m_groundDetectorStartOffset), m_groundDetectorRadius, (m_onGround ? Color.yellow : Color.white).WithAlpha(0.2f));
        Utility.DrawCircleGizmo((Vector2)transform.position + new Vector2(0, m_groundDetectorStartOffset - m_groundDetectorDist), m_groundDetectorRadius, (m_onGround ? Color.yellow : Color.white).WithAlpha(0.2f));
        Utility.DrawCircleGizmo((Vector2)transform.position + m_wallDetectorStartOffset + Vector2.right * m_wallDetectorDist, m_wallDetectorRadius, (m_onWall ? Color.yellow : Color.white).WithAlpha(0.2f));
        Utility.DrawCircleGizmo((Vector2)transform.position + m_wallDetectorStartOffset.WithX(-1 * m_wallDetectorStartOffset.x) + Vector2.left * m_wallDetectorDist, m_wallDetectorRadius, (m_onWall ? Color.yellow : Color.white).WithAlpha(0.2f));
    }

    void TeleportToMech()
    {
        // Teleports are skipped during replay.
        if (SystemReplay.GetReplaying())
            return;

        StartCoroutine(CoroutineTeleportPlayer());
    }

    IEnumerator CoroutineTeleportPlayer()
    {
        // A teleport already running ignores further requests.
        if (m_teleporting)
        {
            yield break;
        }

        m_teleporting = true;

        SystemAudio.Play("SoundEject", transform);

        if (m_prefabTeleportOutEffect != null)
        {
            Instantiate(m_prefabTeleportOutEffect, transform.position, Quaternion.identity);
        }

        Vector2 startPos = transform.position + Vector3.up;
        GameObject effect = Instantiate(m_prefabTeleportEffect, startPos, Quaternion.identity);
        effect.SendMessage("MsgSetTeam", m_data.GetTeamId());

        Mech mech = m_data.GetMech();

        // Moves the effect toward one unit above the mech's teleport point until it is within one
        // unit, rechecking the target each frame as the mech moves.
        while (((Vector2)effect.transform.position - (mech.GetTeleportPos() + Vector2.up)).sqrMagnitude > 1.0f)
        {
            if (effect != null)
            {
                effect.transform.position = Vector2.MoveTowards(effect.transform.position, mech.GetTeleportPos() + Vector2.up, m_teleportSpeed * Time.deltaTime).WithZ(0);
                effect.transform.rotation = Utils.GetDirectionRotation((mech.GetTeleportPos() - (Vector2)effect.transform.position).normalized);
            }
            yield return Wait.ForEndOfFrame();
        }

        // The player is placed at the teleport point after the effect arrives and its velocity is
        // zeroed.
        transform.position = mech.GetTeleportPos().WithZ(0);
        m_body.velocity = Vector3.zero;

        m_teleporting = false;

        // Particles and sprite are stopped and hidden at once, and the object is destroyed five
        // seconds later so the particles can fade.
        ParticleSystem[] emitters = effect.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < emitters.Length; ++i)
        {
            emitters[i].Stop();
        }

        effect.GetComponent<SpriteRenderer>().enabled = false;

        if (m_prefabTeleportInEffect != null)
        {
            Instantiate(m_prefabTeleportInEffect, ((Vector2)transform.position).WithZ(-1), Quaternion.identity);
        }

        yield return new WaitForSeconds(5);

        Destroy(effect);
    }

    Vector2 FindRespawnPosition()
    {
        // Without a game system, such as in the lobby, respawn is at (0, 1).
        if (Systems.Game == null)
        {
            return Vector2.up;
        }

        return Systems.Game.GetPlayerSpawnPosition(m_data);
    }

    void OnPlayerUnassigned(PlayerData data)
    {
        // Callback fires for any removed player; only the matching one reacts.
        if (data != m_data)
        {
            return;
        }

        Vector2 spawnPos = (Vector2) transform.position + Vector2.up * 0.3f;
        float randRot = UnityEngine.Random.Range(0, 360);

        GameObject effect = ExtentionsMethodsPool.Spawn(m_prefabSquishEffect, spawnPos, 0);
        effect.SendMessage("MsgSetTeam", m_data.GetTeamId());

        SystemAudio.Play(m_soundSquish, transform);

        Collider2D[] nearbyColliders = Physics2D.OverlapCircleAll(spawnPos, 1.0f);
        List<SpriteMaskHelper> maskHelpers = new List<SpriteMaskHelper>();

        foreach (Collider2D col in nearbyColliders)
        {
            SpriteMaskHelper maskHelper = col.GetComponentInParent<SpriteMaskHelper>();

            // One splash per distinct SpriteMaskHelper within 1 unit, all sharing one random
            // rotation; lobby splashes are scaled to 85%.
            if (maskHelper != null && !maskHelpers.Contains(maskHelper))
            {
                effect = ExtentionsMethodsPool.Spawn(m_prefabSplashEffect, spawnPos, randRot);

                if (Systems.Lobby != null)
                {
                    effect.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
                }

                effect.SendMessage("MsgSetTeam", m_data.GetTeamId());
                maskHelper.AddSprite(effect);
                maskHelpers.Add(maskHelper);
            }
        }

        // Destroying this object runs OnDestroy, which removes the label and the callbacks.
        Destroy(gameObject);
    }

    private void OnPlayerNamesChanged()
    {
        if (m_textName != null)
        {
            m_textName.text = m_data == null ? string.Empty : m_data.GetName();
        }
    }

    void OnReplayStarted()
    {
        // Clears the network offset and redraws the sprite at the transform, and destroys the name
        // label.
        m_netPosOffset = Vector2.zero;
        m_sprite.transform.position = transform.position + m_spriteOffset + m_netPosOffset.WithZ(0);

        if (m_textName != null)
            Destroy(m_textName.gameObject);

        m_textName = null;
    }

    void SendState()
    {
        Vector2 position = transform.position;

        // Inside a mech, converts the world position into the mech's local frame by removing its
        // position and undoing its rotation.
        if (m_netRelativeBody > 0)
        {
            Transform bodyTr = SystemGame.GetMech(m_netRelativeBody - 1).transform;
            position -= (Vector2) bodyTr.position;
            position = Quaternion.Inverse(bodyTr.rotation) * position;
        }

        // The jump button picks which RPC is sent, so the button state costs no extra field; input
        // goes as a byte and coordinates as shorts.
        m_net.RPC(m_data.GetButtonA() ? "RfcStateJump" : "RfcState", PhotonTargets.Others, ConvertAnalogInput(m_data.GetMoveInput()),
            SystemReplay.ConvertPos(position.x), SystemReplay.ConvertPos(position.y), (byte)m_netRelativeBody);

        m_netTimeSinceSend = 0.0f;
        m_netLastInput = m_data.GetMoveInput();
        m_netLastJump = m_data.GetButtonA();
        // Records what was sent for Update's change test and flushes at once instead of waiting
        // for the next send.
        Systems.Net.SendRPCsImmediately();
    }

    void OnDestroy()
    {
        if (m_textName != null)
        {
            // Label was unparented in Start, so it is not destroyed with this object and has to be
            // removed here.
            Destroy(m_textName.gameObject);
        }

        if (m_data != null)
        {
            m_data.CallbackOnChangeParts -= OnChangeParts;
            m_data.CallbackOnChangeTeam -= OnChangeParts;
        }

        Systems.Players.CallbackPlayerRemoved -= OnPlayerUnassigned;
        Systems.Players.CallbackPlayerNamesChanged -= OnPlayerNamesChanged;
    }

    public static byte ConvertAnalogInput(float value)
    {
        // Maps -1..1 to 0..255: -1 gives 0, 1 gives 255, and 0 gives 127.5, which Mathf.RoundToInt
        // rounds to 128.
        return (byte)Mathf.RoundToInt(((value + 1) * 0.5f) * 255);
    }

    public static float ConvertAnalogInput(byte value)
    {
        // deadzone around zero value, fudges the conversion back to float
        if (value == 127 || value == 128)
            return 0.0f;
        // Example: 255 gives 1, 0 gives -1, 64 gives about -0.498.
        return (value / 127.5f) - 1.0f;
    }

    [PunRPC]
    void RfcState(byte analogInput, short posX, short posY, byte relativeBody)
    {
        if (m_data != null)
        {
            // Input is applied only once PlayerData exists; the position is applied regardless.
            m_data.SetNetInput(ConvertAnalogInput(analogInput), false);
        }

        NetSetPos(posX, posY, relativeBody);
    }

    [PunRPC]
    void RfcStateJump(byte analogInput, short posX, short posY, byte relativeBody)
    {
        if (m_data != null)
        {
            m_data.SetNetInput(ConvertAnalogInput(analogInput), true);
        }

        NetSetPos(posX, posY, relativeBody);
    }

    private void NetSetPos(short posX, short posY, byte relativeBody)
    {
        if (SystemReplay.GetReplaying())
            return;

        // Decodes shorts back to positions and, for mech-relative sends, rotates by the mech's
        // rotation and adds its position, reversing SendState.
        Vector2 remotePos = new Vector2(SystemReplay.ConvertPos(posX), SystemReplay.ConvertPos(posY));

        if (relativeBody > 0)
        {
            Transform bodyTr = SystemGame.GetMech(relativeBody - 1).transform;
            remotePos = bodyTr.rotation * remotePos;
            remotePos += (Vector2) bodyTr.position;
        }

        // Snaps with no offset on the first message, or when grounded and the vertical gap is
        // beyond the teleport distance.
        if (m_firstRPC || (m_onGround && Mathf.Abs(transform.position.y - remotePos.y) > Systems.Net.GetPlayerTeleportDist().y))
        {
            m_netPosOffset = Vector2.zero;
        }
        else
        {
            // Otherwise the jump between old and new transform position is added to the offset, so
            // the sprite stays where it was drawn and then slides.
            m_netPosOffset += (Vector2)transform.position - remotePos;
        }

        transform.position = remotePos;
        m_sprite.transform.position = transform.position + m_spriteOffset + m_netPosOffset.WithZ(0);

        m_firstRPC = false;
    }

    private void NetDrawError()
    {
        // Debug lines from transform to sprite show the current network error.
        if (!Systems.Net.GetPlayerDrawError())
            return;

        // Red lines stay for 2 seconds and build a trail; green shows only this frame.
        Debug.DrawLine(transform.position + m_spriteOffset, m_sprite.transform.position, Color.red, 2);
        Debug.DrawLine(transform.position + m_spriteOffset, m_sprite.transform.position, Color.green);
    }

    [PunRPC]
    void RfcSquish()
    {
        if (SystemReplay.GetReplaying())
            return;

        // Warns and returns when no player data is set.
        if (m_data == null)
        {
            Debug.LogWarning("Received RfcSquish with no player data set");
            return;
        }

        Vector2 spawnPos = (Vector2) transform.position + Vector2.up * 0.3f;
        float randRot = UnityEngine.Random.Range(0, 360);

        GameObject effect = ExtentionsMethodsPool.Spawn(m_prefabSquishEffect, spawnPos, 0);
        effect.SendMessage("MsgSetTeam", m_data.GetTeamId());

        // Entering Dead runs OnEnterState, which makes the body kinematic, turns off colliders and
        // clears mech membership.
        m_states.SetState(eState.Dead);

        SystemAudio.Play(m_soundSquish, transform);
        m_data.OnSquished();

        if (Systems.Commentator != null)
        {
            Systems.Commentator.AddCommentToQueue(Comment.eCommentType.Squish, Comment.eCommentTeamFocus.Both);
        }

        Collider2D[] nearbyColliders = Physics2D.OverlapCircleAll(spawnPos, 1.0f);
        List<SpriteMaskHelper> maskHelpers = new List<SpriteMaskHelper>();

        foreach (Collider2D col in nearbyColliders)
        {
            SpriteMaskHelper maskHelper = col.GetComponentInParent<SpriteMaskHelper>();

            if (maskHelper != null && !maskHelpers.Contains(maskHelper))
            {
                effect = ExtentionsMethodsPool.Spawn(m_prefabSplashEffect, spawnPos, randRot);

                if (Systems.Lobby != null)
                {
                    effect.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
                }

                effect.SendMessage("MsgSetTeam", m_data.GetTeamId());
                maskHelper.AddSprite(effect);
                maskHelpers.Add(maskHelper);
            }
        }
    }

    [PunRPC]
    void RfcRespawn()
    {
        if (SystemReplay.GetReplaying())
            return;

        // Keeps the transform's z and goes back to Idle, whose exit from Dead restores physics and
        // colliders.
        transform.position = FindRespawnPosition().WithZ(transform.position.z);
        m_states.SetState<eState>(eState.Idle);
    }

    /// <summary>
    /// The RPC name chosen in Update picks one of these: no suffix for level switches, 0 or 1 for
    /// that team's mech.
    /// </summary>
    [PunRPC]
    void RfcCtrlOn(byte controlId)
    {
        SetLevelControl(controlId, true);
    }

    [PunRPC]
    void RfcCtrlOn0(byte controlId)
    {
        SetMechControl(0, controlId, true);
    }

    [PunRPC]
    void RfcCtrlOn1(byte controlId)
    {
        SetMechControl(1, controlId, true);
    }

    [PunRPC]
    void RfcCtrlOff(byte controlId)
    {
        SetLevelControl(controlId, false);
    }

    [PunRPC]
    void RfcCtrlOff0(byte controlId)
    {
        SetMechControl(0, controlId, false);
    }
    
    [PunRPC]
    void RfcCtrlOff1(byte controlId)
    {
        SetMechControl(1, controlId, false);
    }
    
    void SetMechControl(int mech, int controlId, bool value)
    {
        // Mech index is the team id encoded in the RPC name; controlId is cast to eControl.
        SystemGame.GetMech(mech).NetSetControl((eControl)controlId, value);
    }
    
    void SetLevelControl(int controlId, bool value)
    {
        // Level switches are set through the LevelControls instance by numeric id.
        LevelControls.Get().NetSetControl(controlId, value);
    }
}
