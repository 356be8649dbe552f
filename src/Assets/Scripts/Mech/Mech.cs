/*
 * Runs one player-operated, two-wheeled mech: every fixed step it reads the on/off state of its
 * child Control switches into a flag mask, works out which teams are inside, then applies body
 * height, wheel drive or braking, thruster rotation and lift, and magnet rotation and ball pull,
 * in that order. Physics reads the network flag mask; the owning client copies its local mask into
 * it when it sends state, and offline or with fewer than two players it uses the local mask
 * directly. Remote copies keep received position and angle differences as offsets and absorb them
 * gradually. Copies of both masks saved at the end of each step give the pressed and released
 * edges that drive sounds, effects and the magnet throw.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class Mech : MonoBehaviour, IPunObservable
{
    #region private
    /// <summary>
    /// Passed to the magnet arm's and thruster's AnimStateMachine whenever those limbs switch on or
    /// off.
    /// </summary>
    private enum eLimbActiveState
    {
        On,
        Off
    }

    /// <summary>
    /// Added along the arm's x-facing in the goal correction in UpdateMagnet to estimate how far in
    /// x the magnet reaches from the arm's position.
    /// </summary>
    private static readonly float ARM_LENGTH = 13.8f;
    /// <summary>
    /// Largest distance, plus the current radial offset, that the goal correction may pull the
    /// magnet arm back along its own axis.
    /// </summary>
    private static readonly float MAGNET_ASSIST_DIST = 2.0f;
    #endregion

    #region parameters
    /// <summary>
    /// m_centerOfMass is written to the body's local centre of mass in Awake, before any physics
    /// step.
    /// </summary>
    [Header("Prefab values")]
    [SerializeField] private Vector2 m_centerOfMass = Vector2.zero;
    /// <summary>
    /// Seconds with nobody inside before, in a real game, UpdateControls clears every control and
    /// drives the body down.
    /// </summary>
    [SerializeField] private float m_noPlayersShutdownTime = 10.0f;
    /// <summary>
    /// Seconds the on-side tilt test in UpdateControls must keep passing before BodyDown is forced;
    /// the timer then restarts, so it can fire again.
    /// </summary>
    [SerializeField] private float m_onSideLowerLegsTime = 10.0f;

    /// <summary>
    /// Team 0 starts with the magnet arm at 45 degrees and counts as shooting toward +x; any other
    /// value starts at 135 degrees and counts as shooting toward -x.
    /// </summary>
    [Header("Instance values")]
    [SerializeField] private int m_team;

    [Header("Wheels")]
    [Tooltip("Max speed wheels give the mech")]
    [SerializeField] private float m_wheelSpeed = 5.0f;
    [Tooltip("Maximum power the wheels have")]
    [SerializeField] private float m_wheelTorqueMax = 333.33f;
    [Tooltip("How much the wheel torque is multiplied depending on speed (x is ratio of m_wheelSpeed y is ratio of m_wheelTorqueMax")]
    [SerializeField] private AnimationCurve m_wheelTorqueCurve;
    [Tooltip("How much force is used to brake")]
    [SerializeField] private float m_wheelBrakeTorque = 83.33f;

    /// <summary>
    /// Change in the 0..1 height ratio per second; at 0.2 a full travel from bottom to top takes 5
    /// seconds.
    /// </summary>
    [SerializeField] private float m_bodyHeightSpeed = 0.2f;
    /// <summary>
    /// Remaps the height ratio before it is turned into wheel anchor positions.
    /// </summary>
    [SerializeField] private AnimationCurve m_bodyHeightCurve;
    /// <summary>
    /// Both ends are negated when written to the wheel anchors, so at the defaults anchor y runs
    /// from 3.0 at ratio 0 to -7.7 at ratio 1.
    /// </summary>
    [SerializeField] private float m_bodyHeightMin = -3.0f;
    [SerializeField] private float m_bodyHeightMax = 7.7f;

    [Header("Thruster")]
    [SerializeField] private float m_thrusterRotateSpeed = 30.0f;
    [SerializeField] private float m_thrusterRotateAccel = 15.0f;
    [SerializeField] private float m_thrusterRotateDecel = 360.0f;
    /// <summary>
    /// m_thrusterMaxSpeed.y also sets vertical damping: each unit of vertical speed removes
    /// acceleration.y / maxSpeed.y of lift, 50 / 10 = 5 at the defaults.
    /// </summary>
    [Tooltip("Max speed thruster gives the mech")]
    [SerializeField] private Vector2 m_thrusterMaxSpeed = new Vector2(5.0f, 10.0f);
    [Tooltip("How quickly the thruster accelerates the mech")]
    [SerializeField] private Vector2 m_thrusterAcceleration = new Vector2(5.0f, 50.0f);
    /// <summary>
    /// The hover cap's blend factor is (ground distance - 5) / m_thrusterHoverHeight, so at 18 it
    /// reaches full effect 23 units above the ground.
    /// </summary>
    [Tooltip("Height above ground that the thruster will hover the mech")]
    [SerializeField] private float m_thrusterHoverHeight = 18.0f;
    [Tooltip("Applies torque to slow mech rotation when thrusting")]
    [SerializeField] private float m_thrusterStabilityTorque = 2.0f;
    /// <summary>
    /// At 0.5 the height used is halfway between the ground distance and the water-surface
    /// distance.
    /// </summary>
    [Tooltip("Amount to take the water height instead of ground height for jet calculations")]
    [SerializeField] private float m_jetWaterHeightRatio = 0.5f;

    [Header("Magnet")]
    [SerializeField] private float m_magnetRotateSpeed = 45.0f;
    [SerializeField] private float m_magnetRotateAccel = 30.0f;
    [SerializeField] private float m_magnetRotateDecel = 360.0f;
    /// <summary>
    /// Evaluated over the arm angle wrapped into 0..360 to give the arm's local y position.
    /// </summary>
    [SerializeField] private AnimationCurve m_magnetAngleOffsetY;
    /// <summary>
    /// Evaluated over seconds since the magnet last switched on; the result scales
    /// m_magnetOffsetDistance to push the arm out along its own axis.
    /// </summary>
    [SerializeField] private AnimationCurve m_magnetOnOffset;
    /// <summary>
    /// Same as m_magnetOnOffset but used while the magnet is off, timed from the moment it switched
    /// off.
    /// </summary>
    [SerializeField] private AnimationCurve m_magnetOffOffset;
    [SerializeField] private float m_magnetOffsetDistance = 1.0f;
    /// <summary>
    /// Peak pull on the ball, reached only where both falloff curves evaluate to 1.
    /// </summary>
    [SerializeField] private float m_magnetForce = 2000.0f;
    /// <summary>
    /// Impulse given to the ball on the step the magnet turns off, scaled by the same angle and
    /// distance falloff as the pull.
    /// </summary>
    [SerializeField] private float m_magnetThrowImpulse = 125.0f;
    /// <summary>
    /// Measured in world units as the ball's sideways offset from the line the magnet faces along;
    /// inside it the angle falloff is evaluated at 0.
    /// </summary>
    [Tooltip("The magnet has full angular force when the magnet is in line with the magnet, or this amount either side")]
    [SerializeField] private float m_magnetForceWidth = 2.0f;
    [Tooltip("Controls the force falloff of the magnet over angle")]
    [SerializeField] private AnimationCurve m_magnetAngleMult;
    [Tooltip("Controls the force falloff of the magnet over distance")]
    [SerializeField] private AnimationCurve m_magnetDistanceMult;
    [Tooltip("This dampens the velocity of the ball when it's being sucked in by the magnet")]
    [SerializeField] private float m_magnetDampeningForce = 0.6f;

    [Header("Facade")]
    [SerializeField] private ToJ.Mask m_facadeMask;
    /// <summary>
    /// At facade ratio 0 the mask sits at m_facadeMaskOnPos and at ratio 1 at m_facadeMaskOffPos,
    /// eased cubically between.
    /// </summary>
    [SerializeField] private Vector2 m_facadeMaskOffPos = Vector2.zero;
    [SerializeField] private Vector2 m_facadeMaskOnPos = Vector2.zero;
    /// <summary>
    /// Seconds for the facade ratio to travel fully between 0 and 1.
    /// </summary>
    [SerializeField] private float m_facadeMaskLerpTime = 0.5f;
    /// <summary>
    /// Enabled while the facade is shown or still fading; deactivated once the ratio reaches 0.
    /// </summary>
    [SerializeField] private GameObject[] m_facadeContainers;

    [Header("Audio")]
    [SerializeField] private AudioCue m_soundJetStart;
    [SerializeField] private AudioCue m_soundJetLoop;
    [SerializeField] private AudioCue m_soundJetEnd;
    [SerializeField] private AudioCue m_soundMagnetOn;
    [SerializeField] private AudioCue m_soundMagnetOff;
    [SerializeField] private AudioCue m_soundEngineLoop;
    [SerializeField] private AudioCue m_soundMagnetRotate;
    [SerializeField] private AudioCue m_soundJetRotate;
    [SerializeField] private AudioCue m_soundMagnetRatchet;
    [SerializeField] private AudioCue m_soundLegsRatchet;
    /// <summary>
    /// Ratchet clicks when a timer starting at 1 runs out; the magnet timer loses degrees turned
    /// times this value, so at 1.0 it clicks once per degree.
    /// </summary>
    [SerializeField] private float m_soundMagnetRatchetSpeed = 1.0f;
    /// <summary>
    /// The legs timer loses wheel-anchor movement times this value each step.
    /// </summary>
    [SerializeField] private float m_soundLegsRatchetSpeed = 3.0f;
    /// <summary>
    /// Caps the legs timer's loss per step, so at 0.1 the legs ratchet plays at most once every ten
    /// fixed steps.
    /// </summary>
    [SerializeField] private float m_soundLegsRatchetMaxFreq = 0.1f;

    [Header("Children")]
    [SerializeField] private Transform m_teleporter;
    [SerializeField] private Transform m_thruster;
    [SerializeField] private Transform m_magnetArm;

    /// <summary>
    /// Point the ball's distance and direction are measured from.
    /// </summary>
    [SerializeField] private Transform m_magnetHand;

    [SerializeField] private GameObject m_jetEffects;
    [SerializeField] private GameObject m_magnetSuckEffect;

    /// <summary>
    /// Moved to the ball and enabled only while this mech holds the ball.
    /// </summary>
    [SerializeField] private GameObject m_ballCollisionSimulator;
    /// <summary>
    /// Both attachment bodies are overwritten each step from the main body's motion and snapped
    /// back to a fixed local pose.
    /// </summary>
    [SerializeField] private Rigidbody2D m_attachmentBody;
    [SerializeField] private Rigidbody2D m_magnetArmAttachmentBody;

    /// <summary>
    /// Filled by EditorUpdateRandomParts; entry i is switched by bit i of the mask given to
    /// SetRandomParts.
    /// </summary>
    [SerializeField][HideInInspector] private GameObject[] m_randomParts;
    #endregion

    #region private
    private Rigidbody2D m_body;
    private WheelJoint2D[] m_wheelJoints;
    /// <summary>
    /// Every Control switch under this mech, gathered once in Awake.
    /// </summary>
    private Control[] m_controls;
    /// <summary>
    /// Body height from 0 (fully lowered) to 1 (fully raised).
    /// </summary>
    private float m_bodyHeightRatio = 0.0f;
    /// <summary>
    /// Read in Start from the first wheel's CircleCollider2D and used to turn wheel spin into
    /// linear speed.
    /// </summary>
    private float m_wheelRadius = 1.0f;

    /// <summary>
    /// m_controlFlags mirrors the switches; m_controlFlagsPrev holds its value from the previous
    /// fixed step for edge detection.
    /// </summary>
    private BitMask m_controlFlags;
    private BitMask m_controlFlagsPrev;

    /// <summary>
    /// Becomes true the first step anyone is inside and is never reset here.
    /// </summary>
    private bool m_playersInsideEver = false;

    /// <summary>
    /// Zero on every step someone is inside, otherwise seconds since the mech was last occupied.
    /// </summary>
    private float m_noPlayersInsideTimer = 0.0f;
    private float m_mechOnSideTimer = 0.0f;

    private bool m_hasBall = false;
    /// <summary>
    /// Both start large so that, before the ball is first held or lost, they read as long past.
    /// </summary>
    private float m_timeSinceBallGained = 999.0f;
    private float m_timeSinceBallLost = 999.0f;

    /// <summary>
    /// Signed thruster turn speed in degrees per second, carried between steps so turns speed up
    /// and slow down.
    /// </summary>
    private float m_thrustCurrRotateSpeed = 0.0f;

    private List<AudioSource> m_audioSourceLegs = new List<AudioSource>();
    private List<AudioSource> m_audioSourceEngine = new List<AudioSource>();

    private bool m_magnetOn = false;
    /// <summary>
    /// Seconds since the magnet last switched on or off; drives the on and off offset curves.
    /// </summary>
    private float m_magnetTimer = 0.0f;
    private float m_magnetCurrRotateSpeed = 0.0f;
    private List<AudioSource> m_audioSourceMagnetRotate = new List<AudioSource>();
    private List<AudioSource> m_audioSourceJetsRotate = new List<AudioSource>();
    private float m_soundLegsRatchetTimer = 1.0f;
    private float m_soundMagnetRatchetTimer = 1.0f;

    /// <summary>
    /// Smoothed distance the arm is pulled back along its axis toward a goal; never positive.
    /// </summary>
    private float m_magnetArmDunkCorrectionCurr;

    private AnimStateMachine m_magnetAnimState;
    private AnimStateMachine m_thrusterAnimState;

    /// <summary>
    /// Set only when a game system exists; the magnet pull checks it for null.
    /// </summary>
    private Rigidbody2D m_ball;

    /// <summary>
    /// Indexed by team id 0 or 1; rebuilt every fixed step in UpdateControls.
    /// </summary>
    private bool[] m_teamsInside = new bool[2];

    /// <summary>
    /// 1 means the facade is fully shown, 0 fully hidden; m_facadeOn is the direction it is moving
    /// toward.
    /// </summary>
    private float m_facadeRatio = 1.0f;
    private bool m_facadeOn = true;

    /// <summary>
    /// The mask physics reads; on the owner it is refreshed from m_controlFlags when state is sent,
    /// on remotes it comes from the received packet.
    /// </summary>
    private BitMask m_netControlFlags;
    private BitMask m_netControlFlagsPrev;

    /// <summary>
    /// Last step's engine, magnet-turn and thruster-turn states, compared each step to start or
    /// stop looping sounds only on change.
    /// </summary>
    private bool m_engineOnCached = false;
    private bool m_magnetRotatingCached = false;
    private bool m_thrusterRotatingCached = false;

    /// <summary>
    /// Set from outside; counts as the magnet turning for its rotation sound and pitch but does not
    /// move the arm.
    /// </summary>
    private bool m_menuRotatingMagnet = false;
    private float m_menuRotatingMagnetSpeed = 0.0f;

    /// <summary>
    /// Handle to the jet loop, started on the thruster's pressed edge and stopped on its released
    /// edge or by StopAudioLoops.
    /// </summary>
    private AudioSource m_audioSourceJetLoop;
    #endregion

    #region networking
    private PhotonView m_net;
    /// <summary>
    /// Level time of the last send, used to throttle sends to the mech send interval.
    /// </summary>
    private float m_netTimeLastSent = 0.0f;
    /// <summary>
    /// True until the first packet arrives; that packet snaps state instead of smoothing it.
    /// </summary>
    private bool m_netFirstSync = true;
    /// <summary>
    /// Remaining differences between received and local state, moved into the body a little each
    /// fixed step by UpdateNetworkPositions.
    /// </summary>
    private Vector2 m_netPosOffset = Vector2.zero;
    private float m_netAngOffset = 0.0f;
    private float m_netMagnetAngleOffset = 0.0f;
    private float m_netHeightOffset = 0.0f;
    private float m_netJetAngleOffset = 0.0f;
    #endregion

    #region accessors
    public Vector2 GetTeleportPos()
    {
        return m_teleporter.position;
    }

    public bool GetMagnetOn()
    {
        return m_magnetOn;
    }

    public bool GetHasBall()
    {
        return m_hasBall;
    }

    public bool GetHadBallForTime(float minTimeHeld = 0.5f, float maxTimeHeld = float.MaxValue)
    {
        // True while the ball has been held longer than minTimeHeld and less than maxTimeHeld;
        // because m_timeSinceBallGained stops advancing once the ball is lost, it also stays true
        // for 0.2 s after a loss, still reporting that hold length.
        return m_timeSinceBallGained > minTimeHeld && m_timeSinceBallGained < maxTimeHeld && (m_hasBall || (!m_hasBall && m_timeSinceBallLost < 0.2f));
    }

    public bool GetLostBallForTime(float minTimeLost = 0.5f, float maxTimeLost = float.MaxValue)
    {
        // Mirror of GetHadBallForTime: true between the bounds while the ball is away, and for 0.2
        // s after regaining it, since m_timeSinceBallLost stops advancing while the ball is held.
        return m_timeSinceBallLost > minTimeLost && m_timeSinceBallLost < maxTimeLost && (!m_hasBall || (m_hasBall && m_timeSinceBallGained < 0.2f));
    }

    public float GetTimeSinceBallGained()
    {
        return m_timeSinceBallGained;
    }

    public float GetTimeSinceBallLost()
    {
        return m_timeSinceBallLost;
    }

    public int GetTeam()
    {
        return m_team;
    }

    public void ShowFacade(bool snap = false)
    {
        // Without snap, the facade slides in over m_facadeMaskLerpTime through Update; with snap,
        // UpdateFacade jumps straight to the end.
        m_facadeOn = true;
        if (snap)
        {
            UpdateFacade(true);
        }
    }

    public void HideFacade(bool snap = false)
    {
        m_facadeOn = false;
        if (snap)
        {
            UpdateFacade(true);
        }
    }

    public bool GetPlayersInsideEver()
    {
        return m_playersInsideEver;
    }

    public bool GetAnyPlayerInside()
    {
        // UpdateControls zeroes the timer on every step anyone is inside, and the debug controls
        // hold it at zero too, so both count as inhabited.
        return m_noPlayersInsideTimer <= 0.0f;
    }

    public bool GetPlayersInside(int teamId)
    {
        // teamId must be 0 or 1; any other value is outside the array.
        return m_teamsInside[teamId];
    }

    public bool GetAnyControlVisuallyOn(int controlMask)
    {
        // The post-decrement makes itr run from COUNT - 1 down to 0, testing each bit set in
        // controlMask.
        for (int itr = (int)eControl.COUNT,
                 itrEnd = 0; itr-- > itrEnd;)
        {
            if (BitMask.IsSet(controlMask, itr))
            {
                if (GetControlVisuallyOn((eControl)itr))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool GetAnyControlMechanicallyOn(int controlMask)
    {
        for (int itr = (int)eControl.COUNT,
                 itrEnd = 0; itr-- > itrEnd;)
        {
            if (BitMask.IsSet(controlMask, itr))
            {
                if (GetNetControlOn((eControl)itr))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool GetControlVisuallyOn(eControl control)
    {
        // While the component is enabled the local flag mask is current; when it is disabled
        // FixedUpdate no longer refreshes that mask, so the switch itself is asked, and false is
        // returned if this mech has no switch for that control.
        if (this.enabled)
        {
            return (m_controlFlags.Value & (1 << (int)control)) != 0;
        }
        else
        {
            Control controlComp = this.GetControl(control);
            if (controlComp != null)
            {
                return controlComp.GetOn();
            }
        }

        return false;
    }

    public bool GetControlMechanicallyOn(eControl control)
    {
        // Mechanically means the network mask, the one the physics code reads.
        return GetNetControlOn(control);
    }

    public void OnBallGained()
    {
        // Only the change from not held to held resets the timer, so repeated calls while holding
        // keep the hold time running.
        if (!m_hasBall)
        {
            m_hasBall = true;
            m_timeSinceBallGained = 0.0f;
        }
    }

    public void OnBallLost()
    {
        if (m_hasBall)
        {
            m_hasBall = false;
            m_timeSinceBallLost = 0.0f;
        }
    }

    public void OnGameComplete()
    {
        this.StopAudioLoops();
    }

    public void SetRandomParts(BigBadBitMask mask)
    {
        // Bit itr of the mask shows or hides m_randomParts[itr]; null entries are logged and
        // skipped.
        for (int itr = 0; itr < m_randomParts.Length; itr++)
        {
            GameObject randomPart = m_randomParts[itr];
            if (randomPart == null)
            {
                Debug.LogError("Null optional part in mech, update mech parts");
                continue;
            }

            randomPart.SetActive(mask.GetAt(itr));
        }
    }

    public void EditorUpdateRandomParts()
    {
        // Parts marked with MechRandomPart come first, then every object listed in each slot's
        // weighted entries; this order is the bit order SetRandomParts uses.
        var randomParts = GetComponentsInChildren<MechRandomPart>(true);
        List<GameObject> randomPartGOs = randomParts.ConvertToList((item) => { return item.gameObject; });

        var randomSlots = GetComponentsInChildren<MechRandomSlot>(true);
        foreach (MechRandomSlot slot in randomSlots)
        {
            List<WeightedGameObject> weightedObjs = slot.EditorGetObjects();
            foreach (WeightedGameObject weightedGO in weightedObjs)
            {
                randomPartGOs.AddRange(weightedGO.m_gameObjects);

                foreach (GameObject go in weightedGO.m_gameObjects)
                {
                    if (go == null)
                    {
                        Debug.Log("Found null gameObject in " + slot.gameObject.name);
                    }
                }
            }
        }

        m_randomParts = randomPartGOs.ToArray();
        Debug.Log("Updated Mech Parts- Num Found: " + m_randomParts.Length);
    }

    public float GetTimeSinceInhabited()
    {
        return m_noPlayersInsideTimer;
    }

    public bool GetCaptured()
    {
        // Returns false as soon as any player of this mech's own team is inside; true only when at
        // least one player of another team is inside and none of its own.
        bool captured = false;

        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            if (playerData != null && playerData.GetGameObject() != null)
            {
                Player player = playerData.GetGameObject().GetComponent<Player>();
                if (player.GetInMech() == this)
                {
                    if (playerData.GetTeamId() == this.GetTeam()) {
                        return false;
                    }
                    else
                    {
                        captured = true;
                    }
                }
            }
        }
        
        return captured;
    }

    public float MenuGetMagnetAngle()
    {
        return m_magnetArm.eulerAngles.z;
    }

    public float MenuGetMagnetSpeed()
    {
        return m_magnetCurrRotateSpeed;
    }

    public float MenuGetMagnetDecel()
    {
        return m_magnetRotateDecel;
    }

    public float MenuGetBodyHeightRatio()
    {
        return m_bodyHeightRatio;
    }

    public Transform MenuGetMagnet()
    {
        return m_magnetArm;
    }

    public void MenuSetMagnetRotating(bool isRotating, float speed)
    {
        // The menu flag only affects the magnet rotation sound and its pitch in UpdateMagnet.
        m_menuRotatingMagnet = isRotating;
        m_menuRotatingMagnetSpeed = speed;
    }

    public void MenuSetControl(eControl control, bool on)
    {
        // Flips the switch only when it differs, passing true to ToggleSwitch where NetSetControl
        // passes false.
        if (GetControl(control).GetOn() != on)
    {
            GetControl(control).ToggleSwitch(true);
        }
    }
    #endregion

    #region overrides

    //---------------------------------------------------------------------------------------
    private void Awake()
    {
        m_body = GetComponent<Rigidbody2D>();
        // The mass centre is set before anything else touches the body.
        m_body.centerOfMass = m_centerOfMass;
        m_wheelJoints = GetComponents<WheelJoint2D>();
        m_controls = GetComponentsInChildren<Control>();
        m_net = GetComponent<PhotonView>();
        m_magnetAnimState = m_magnetArm.GetComponent<AnimStateMachine>();
        m_thrusterAnimState = m_thruster.GetComponent<AnimStateMachine>();

        // Gives each team its starting magnet arm angle: 45 degrees for team 0, 135 for the other
        // team.
        if (m_team == 0)
        {
            m_magnetArm.localEulerAngles = new Vector3(0, 0, 45);
        }
        else
        {
            m_magnetArm.localEulerAngles = new Vector3(0, 0, 135);
        }
    }

    private IEnumerator Start()
    {
        // The first wheel's CircleCollider2D radius is used for every wheel's speed calculation.
        if (m_wheelJoints.Length > 0)
        {
            m_wheelRadius = m_wheelJoints[0].connectedBody.GetComponent<CircleCollider2D>().radius;
        }

        //Only if the mech is in a proper level
        if (Systems.Game != null)
        {
            // Registers with the game and caches the ball's body; outside a game m_ball stays null
            // and the magnet has nothing to pull.
            SystemGame.RegisterMech(gameObject, m_team);
            m_ball = SystemGame.GetBall().GetComponent<Rigidbody2D>();
        }

        m_jetEffects.SetActive(false);
        m_magnetSuckEffect.SetActive(false);

        // JointSuspension2D is a struct, so each joint's copy is changed and written back to set
        // the suspension angle to 90 degrees.
        foreach (WheelJoint2D wheelJoint in m_wheelJoints)
        {
            JointSuspension2D suspension = wheelJoint.suspension;
            suspension.angle = 90.0f;
            wheelJoint.suspension = suspension;
        }

        // Starts with the facade fully shown.
        ShowFacade(true);

        // Parts are synced one frame later, after every Start call of the first frame has run.
        yield return null;

        Systems.Match.SyncMechParts(this, m_randomParts);
    }

    //---------------------------------------------------------------------------------------
    private void Update()
    {
        // Debug keys and the facade animation run per rendered frame; all physics work happens in
        // FixedUpdate.
        UpdateDebugControls();

        UpdateFacade();
    }

    //---------------------------------------------------------------------------------------
    private void FixedUpdate()
    {
        // Only one ball timer advances per step, which is what lets the grace windows in
        // GetHadBallForTime and GetLostBallForTime read the other one's frozen value.
        if (m_hasBall)
        {
            m_timeSinceBallGained += Time.fixedDeltaTime;
        }
        else
        {
            m_timeSinceBallLost += Time.fixedDeltaTime;
        }

        // Controls are read first because every later update reads this step's flags.
        UpdateControls();

        UpdateBodyHeight();

        UpdateWheels();

        UpdateThruster();

        UpdateMagnet();

        UpdateNetworkPositions();

        // The attachment body copies the body's velocities and is snapped back to a fixed local
        // pose, so it moves with the mech without drifting.
        m_attachmentBody.velocity = m_body.velocity;
        m_attachmentBody.angularVelocity = m_body.angularVelocity;
        m_attachmentBody.transform.localPosition = new Vector3(0.0f, -0.85f, 0.0f);
        m_attachmentBody.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);

        // The magnet arm attachment takes the body's velocity at its own point and the body's spin
        // plus the arm's turn speed, so it matches the swinging arm.
        m_magnetArmAttachmentBody.velocity = m_body.GetPointVelocity(m_magnetArmAttachmentBody.transform.position);
        m_magnetArmAttachmentBody.angularVelocity = m_body.angularVelocity + m_magnetCurrRotateSpeed;
        m_magnetArmAttachmentBody.transform.localPosition = Vector3.zero;
        m_magnetArmAttachmentBody.transform.localRotation = Quaternion.identity;

        // Saved last so every update above sees this step's presses and releases against the
        // previous step.
        m_controlFlagsPrev.Value = m_controlFlags.Value;
        m_netControlFlagsPrev.Value = m_netControlFlags.Value;
    }
    #endregion

    #region private

    //---------------------------------------------------------------------------------------
    private void UpdateControls()
    {
        //Set what controls are on
        foreach (Control control in m_controls)
        {
            // The switch states are the input; the code below may override them and push the
            // result back to the switches.
            if (control.GetOn())
            {
                m_controlFlags.SetAt(control.GetControl());
            }
            else
            {
                m_controlFlags.UnsetAt(control.GetControl());
            }
        }
        
        //Update inside flags
        bool otherTeamAlreadyInside = m_teamsInside[Constants.GetOtherTeamId(GetTeam())];
        
        // The other team's flag from the previous step is kept above to detect its first entry;
        // both flags are then rebuilt from scratch.
        m_teamsInside[0] = false;
        m_teamsInside[1] = false;

        foreach (PlayerData playerData in SystemPlayers.GetPlayers())
        {
            // Players with a negative team id are ignored.
            if (playerData.GetPlayer() && playerData.GetPlayer().GetInMech() == this)
            {
                if (playerData.GetTeamId() >= 0)
                {
                    m_teamsInside[playerData.GetTeamId()] = true;
                }
            }
        }

        // Fires only on the step another team first gets in; PlayInvadeCommentary checks again
        // after the two-second delay, so a brief entry adds no comment.
        if (!otherTeamAlreadyInside && m_teamsInside[Constants.GetOtherTeamId(GetTeam())])
        {
            Invoke("PlayInvadeCommentary", 2);
        }

        if (m_teamsInside[0] || m_teamsInside[1])
        {
            if (!m_playersInsideEver)
            {
                m_playersInsideEver = true;
            }

            HideFacade();
            // Zero marks the mech as occupied for GetAnyPlayerInside.
            m_noPlayersInsideTimer = 0.0f;
        }
        else
        {
            m_noPlayersInsideTimer += Time.fixedDeltaTime;
            // At the default 10 s, from then on every step clears all controls and, unless the
            // body is already fully down, sets BodyDown; the switch loop below then turns the real
            // switches to match.
            if (m_noPlayersInsideTimer > m_noPlayersShutdownTime)
            {
                if (Systems.Game != null)
                {
                    m_controlFlags.Clear();
                    if (m_bodyHeightRatio > 0.0f)
                    {
                        m_controlFlags.SetAt(eControl.BodyDown);
                    }
                }
            }

            // The facade begins to return after 2 seconds empty, well before the shutdown.
            if (m_noPlayersInsideTimer > 2.0f)
            {
                ShowFacade();
            }
        }

        //If the mech has been on it's side for the allocate amount of time crouch it up
        if (Utils.IsWithinAngle(transform.eulerAngles.z, 75.0f, -75.0f))
        {
            // While the tilt test passes, m_mechOnSideTimer counts up; at m_onSideLowerLegsTime,
            // if the body is not fully lowered, BodyDown replaces BodyUp and the timer restarts.
            m_mechOnSideTimer += Time.fixedDeltaTime;
            if (m_mechOnSideTimer > m_onSideLowerLegsTime && m_bodyHeightRatio > 0.0f)
            {
                m_controlFlags.SetAt(eControl.BodyDown);
                m_controlFlags.UnsetAt(eControl.BodyUp);
                m_mechOnSideTimer = 0.0f;
            }
        }
        else
        {
            m_mechOnSideTimer = 0.0f;
        }

        // Pushes any forced changes back onto the switches so they show what the mech is doing.
        foreach (Control control in m_controls)
        {
            if (m_controlFlags.IsSet(control.GetControl()) != control.GetOn())
            {
                control.ToggleSwitch(false);
            }
        }

        // Offline, or with fewer than two players in the room, physics uses the local mask
        // directly instead of waiting for a send.
        if (Systems.Net.IsOffline || PhotonNetwork.playerList.Length < 2)
        {
            m_netControlFlags = m_controlFlags;
        }
    }

    //---------------------------------------------------------------------------------------
    private void UpdateBodyHeight()
    {
        // The first wheel's anchor y before the change is kept to measure movement for the legs
        // ratchet; this method reads joints 0 and 1, so the mech needs at least two.
        float wheelAnchorYBefore = m_wheelJoints[0].anchor.y;

        if (GetNetControlOn(eControl.BodyUp))
        {
            // At the default speed of 0.2 and a fixed step of 0.02 s the ratio rises 0.004 per
            // step; reaching 1 switches BodyUp off if its switch is on.
            m_bodyHeightRatio += m_bodyHeightSpeed * Time.fixedDeltaTime;
            if (m_bodyHeightRatio >= 1.0f)
            {
                if (GetControlVisuallyOn(eControl.BodyUp))
                {
                    GetControl(eControl.BodyUp).ToggleSwitch(false);
                }
            }
        }

        if (GetNetControlOn(eControl.BodyDown))
        {
            m_bodyHeightRatio -= m_bodyHeightSpeed * Time.fixedDeltaTime;
            if (m_bodyHeightRatio <= 0.0f)
            {
                if (GetControlVisuallyOn(eControl.BodyDown))
                {
                    GetControl(eControl.BodyDown).ToggleSwitch(false);
                }
            }
        }

        // Keeps the ratio within 0..1, which also clamps any network height offset added in the
        // previous step.
        m_bodyHeightRatio = Mathf.Clamp01(m_bodyHeightRatio);

        // Passing the ratio through SystemNet.ConvertHeight and back applies the same quantisation
        // as the sent height.
        float updatedBodyRatio = SystemNet.ConvertHeight(SystemNet.ConvertHeight(m_bodyHeightRatio));
        updatedBodyRatio = m_bodyHeightCurve.Evaluate(updatedBodyRatio);
        foreach (WheelJoint2D joint in m_wheelJoints)
        {
            // Every wheel anchor takes the same y, from -m_bodyHeightMin at ratio 0 to
            // -m_bodyHeightMax at ratio 1.
            joint.anchor = joint.anchor.WithY(Mathf.Lerp(-m_bodyHeightMin, -m_bodyHeightMax, updatedBodyRatio));;
        }

        // The wheels also spread as the body rises: x goes from -6 to -7 for joint 0 and 6 to 7
        // for joint 1.
        m_wheelJoints[0].anchor = m_wheelJoints[0].anchor.WithX(Mathf.Lerp(-6.0f, -7.0f, updatedBodyRatio));
        m_wheelJoints[1].anchor = m_wheelJoints[0].anchor.WithX(Mathf.Lerp(6.0f, 7.0f, updatedBodyRatio));

        // Anchor movement times m_soundLegsRatchetSpeed, capped at m_soundLegsRatchetMaxFreq, runs
        // the ratchet timer down; at 3.0, moving 0.05 units takes 0.15, capped to 0.1, so a click
        // every ten such steps.
        float wheelAnchorDelta = Mathf.Abs(wheelAnchorYBefore - m_wheelJoints[0].anchor.y);
        m_soundLegsRatchetTimer -= Mathf.Min(m_soundLegsRatchetMaxFreq, wheelAnchorDelta * m_soundLegsRatchetSpeed);
        if (m_soundLegsRatchetTimer <= 0.0f)
        {
            m_soundLegsRatchetTimer = 1.0f;
            SystemAudio.Play(m_soundLegsRatchet, transform);
        }
    }

    //---------------------------------------------------------------------------------------
    private void UpdateWheels()
    {
        float wheelDirection = 0.0f;

        // Left adds 1 and right subtracts 1, so both at once cancel out and the wheels brake.
        if (GetNetControlOn(eControl.WheelsLeft))
        {
            wheelDirection += 1.0f;
        }
        if (GetNetControlOn(eControl.WheelsRight))
        {
            wheelDirection -= 1.0f;
        }

        if (wheelDirection != 0.0f)
        {
            //Apply motor torque to wheel bodies directly
            //So the wheels act as if they're their own bodies rather than the mech
            foreach (WheelJoint2D joint in m_wheelJoints)
            {
                // Torque goes on each wheel's own body, not through the joint motor.
                Rigidbody2D wheelBody = joint.connectedBody;

                //Calculate linear velocity
                //Degrees per second / 360 to get rotations per second
                //Rotations per second * radius * 2 * PI = linear speed
                //Then calculate speed ratio for torque
                float wheelLinear = wheelDirection * (wheelBody.angularVelocity / 360) * 2.0f * Mathf.PI * m_wheelRadius;
                // wheelLinear is the wheel's surface speed in the driven direction, negative when
                // it spins against it; at 2.5 with m_wheelSpeed 5 the curve is read at 0.5 and its
                // value scales m_wheelTorqueMax.
                float motorTorque = wheelDirection * m_wheelTorqueMax * m_wheelTorqueCurve.Evaluate(wheelLinear / m_wheelSpeed);

                wheelBody.AddTorque(motorTorque);

                // The joint motor is released while driving so the braking motor set in the other
                // branch doesn't resist the torque.
                joint.useMotor = false;
            }
        }
        else
        {
            //Apply manual reverse torque
            foreach (WheelJoint2D joint in m_wheelJoints)
            {
                // While the thruster fires, braking drops to 0.1, so the wheels turn almost
                // freely; otherwise a zero-speed motor holds them with m_wheelBrakeTorque.
                float brakeTorque = GetNetControlOn(eControl.ThrusterOn) ? 0.1f : m_wheelBrakeTorque;

                //Apply force as a motor to the wheels with 0 speed
                joint.useMotor = true;
                joint.motor = new JointMotor2D()
                {
                    motorSpeed = 0.0f,
                    maxMotorTorque = brakeTorque
                };
            }
        }

        // The engine counts as running only while a drive direction is held, and its loop starts
        // and stops only when that changes.
        bool engineOn = wheelDirection != 0.0f;
        if (!m_engineOnCached && engineOn)
        {
            SystemAudio.Play(m_soundEngineLoop, transform, ref m_audioSourceEngine);
        }
        else if (m_engineOnCached && !engineOn)
        {
            foreach (AudioSource audio in m_audioSourceEngine)
            {
                SystemAudio.Stop(audio);
            }
            m_audioSourceEngine.Clear();
        }
        m_engineOnCached = engineOn;
    }

    //---------------------------------------------------------------------------------------
    private void UpdateThruster()
    {
        float thrustDirection = 0.0f;
        if (GetNetControlOn(eControl.ThrusterLeft))
        {
            thrustDirection += 1.0f;
        }
        if (GetNetControlOn(eControl.ThrusterRight))
        {
            thrustDirection -= 1.0f;
        }
        // Turn speed builds toward m_thrusterRotateSpeed in the held direction using the accel
        // rate, and falls back toward zero using the much larger decel rate when nothing is held.
        m_thrustCurrRotateSpeed = Utils.AccelerateWithDampening(m_thrustCurrRotateSpeed, m_thrusterRotateSpeed, thrustDirection != 0.0f ? m_thrusterRotateAccel : m_thrusterRotateDecel, Time.fixedDeltaTime, thrustDirection);
        float thrustArmAngle = m_thruster.localEulerAngles.z + m_thrustCurrRotateSpeed * Time.fixedDeltaTime;
        // The new angle is quantised through the same angle conversion used when it is sent.
        thrustArmAngle = SystemNet.ConvertAngle(SystemNet.ConvertAngle(thrustArmAngle));
        m_thruster.localEulerAngles = m_thruster.localEulerAngles.WithZ(thrustArmAngle);

        if (GetNetControlOn(eControl.ThrusterOn))
        {
            // World angle, so it includes the body's tilt.
            float thrustAngle = m_thruster.eulerAngles.z;

            Vector2 thrustForce = Vector2.zero;

            //Thrust on the X axis
            //Calculate the angle offset of our current velocity against the desired X max speed using our current angle
            //Use that as a modifier to scale our force
            //This allows us to thrust to the right while moving to the left, and we'll add to the left velocity until the right velocity hits our desired max force
            float leftRightAngleDampeningModifier = (m_thruster.rotation * Vector2.up).x;

            // leftRightAngleDampeningModifier is the thruster's x facing; the helper's result is
            // treated as acceleration and turned into force by the body mass.
            thrustForce.x = Utils.CalcAccelerateWithDampeningForce(m_body.velocity.x, m_thrusterMaxSpeed.x, m_thrusterAcceleration.x, leftRightAngleDampeningModifier) * m_body.mass;

            //Thrust on the Y axis
            float maxThrustHeight = float.MaxValue;
            // Finds the ground up to 1000 units below; with no hit maxThrustHeight stays at
            // float.MaxValue and the hover cap later works at full strength.
            RaycastHit2D hit = Physics2D.Raycast(m_thruster.position, Vector2.down, 1000.0f, Constants.GetLayerMask(eLayers.Environment));

            if (hit.collider != null)
            {
                maxThrustHeight = hit.distance;
                // The water ray stops at the ground distance, so only water above that ground
                // counts.
                RaycastHit2D waterHit = Physics2D.Raycast(m_thruster.position, Vector2.down, Mathf.Min(maxThrustHeight, 1000.0f), Constants.GetLayerMask(eLayers.Water));
                if (waterHit.collider != null)
                {
                    // With ground at 20, water at 10 and a ratio of 0.5 the height used is 15.
                    maxThrustHeight = Mathf.Lerp(maxThrustHeight, waterHit.distance, m_jetWaterHeightRatio);
                }
            }

            //Map 0-90 degree up angle to 90-180 degree up angle
            float controlAngle = thrustAngle;
            // Angles strictly between 0 and 180 are bent toward 90 by a signed square: 45 gives
            // -0.5, then -0.25, then 67.5; angles from 180 up to 360 pass through unchanged.
            if (controlAngle > 0.0f && controlAngle < 180.0f)
            {
                controlAngle = (((controlAngle - 90.0f) / 90.0f));
                controlAngle = Mathf.Sign(controlAngle) * Mathf.Pow(controlAngle, 2.0f);

                controlAngle = ((controlAngle) * 90.0f) + 90.0f;
            }

            // y of the up vector turned by controlAngle, which is cos(controlAngle): 1 at 0, 0 at
            // 90, -1 at 180.
            float upDampening = (Quaternion.Euler(0.0f, 0.0f, controlAngle) * Vector2.up).y;

            thrustForce.y = upDampening * m_thrusterAcceleration.y;

            // Lift falls with upward speed, so vertical speed settles where upDampening *
            // m_thrusterMaxSpeed.y.
            thrustForce.y -= m_body.velocity.y * (m_thrusterAcceleration.y / m_thrusterMaxSpeed.y);

            // While thrust points upward, lift is capped between its own value and the force that
            // just cancels gravity; Lerp clamps the blend, so below 5 units there is no cap, and
            // 14 units up with the default hover height blends halfway.
            if (upDampening > 0.0f)
            {
                thrustForce.y = Mathf.Min(thrustForce.y, Mathf.Lerp(thrustForce.y, -Physics2D.gravity.y, ((maxThrustHeight - 5.0f) / m_thrusterHoverHeight)));
            }

            // Acceleration is turned into force by the body mass.
            thrustForce.y *= m_body.mass;

            // Applied at the mass-weighted centre of the body and both wheels
            // (CalcActualCenterOfMass), not at the body's own centre.
            m_body.AddForceAtPosition(thrustForce, CalcActualCenterOfMass(), ForceMode2D.Force);

            // Spin under 0.2 degrees per second is zeroed; any other spin gets a constant opposing
            // torque scaled by mass.
            if (Mathf.Abs(m_body.angularVelocity) < 0.2f)
            {
                m_body.angularVelocity = 0.0f;
            }

            if (m_body.angularVelocity != 0)
            {
                m_body.AddTorque(-Mathf.Sign(m_body.angularVelocity) * m_thrusterStabilityTorque * m_body.mass);
            }
        }

        // Start and stop sounds, effects and animation use edges of the local mask, not the
        // network mask.
        if (GetControlPressed(eControl.ThrusterOn))
        {
            SystemAudio.Play(m_soundJetStart, transform);
            m_audioSourceJetLoop = SystemAudio.Play(m_soundJetLoop, transform);
            m_jetEffects.SetActive(true);
            m_thrusterAnimState.SetState(eLimbActiveState.On);
        }
        else if (GetControlReleased(eControl.ThrusterOn))
        {
            SystemAudio.Stop(ref m_audioSourceJetLoop);
            SystemAudio.Play(m_soundJetEnd, transform);
            m_jetEffects.SetActive(false);
            m_thrusterAnimState.SetState(eLimbActiveState.Off);
        }

        // The turn sound loop starts and stops only when turning begins or ends.
        bool thrusterRotating = thrustDirection != 0.0f;
        if (!m_thrusterRotatingCached && thrusterRotating)
        {
            SystemAudio.Play(m_soundJetRotate, transform, ref m_audioSourceJetsRotate);
        }
        else if (m_thrusterRotatingCached && !thrusterRotating)
        {
            foreach (AudioSource source in m_audioSourceJetsRotate)
            {
                SystemAudio.Stop(source);
            }
            m_audioSourceJetsRotate.Clear();
        }
        m_thrusterRotatingCached = thrusterRotating;
    }

    //---------------------------------------------------------------------------------------
    private void UpdateMagnet()
    {
        float magnetDirection = 0.0f;
        if (GetNetControlOn(eControl.MagnetLeft))
        {
            magnetDirection += 1.0f;
        }
        if (GetNetControlOn(eControl.MagnetRight))
        {
            magnetDirection -= 1.0f;
        }
        // Same turn model as the thruster, using the magnet's speed, acceleration and
        // deceleration.
        m_magnetCurrRotateSpeed = Utils.AccelerateWithDampening(m_magnetCurrRotateSpeed, m_magnetRotateSpeed, magnetDirection != 0.0f ? m_magnetRotateAccel : m_magnetRotateDecel, Time.fixedDeltaTime, magnetDirection);
        float magnetArmAngle = m_magnetArm.localEulerAngles.z + m_magnetCurrRotateSpeed * Time.fixedDeltaTime;
        magnetArmAngle = SystemNet.ConvertAngle(SystemNet.ConvertAngle(magnetArmAngle));
        m_magnetArm.localEulerAngles = m_magnetArm.localEulerAngles.WithZ(magnetArmAngle);

        // The arm's local position is rebuilt each step from zero, keeping only z: y comes from
        // the angle curve, then the on or off curve pushes it out along the arm.
        Vector3 magnetArmPos = Vector2.zero.WithZ(m_magnetArm.localPosition.z);
        magnetArmPos.y = m_magnetAngleOffsetY.Evaluate(Mathf.Repeat(magnetArmAngle, 360.0f));
        // Counts up from the last on/off change, where UpdateMagnet resets it to zero.
        m_magnetTimer += Time.fixedDeltaTime;
        float magnetArmOffsetDir = 0.0f;
        if (m_magnetOn)
        {
            magnetArmOffsetDir = m_magnetOnOffset.Evaluate(m_magnetTimer);
        }
        else
        {
            magnetArmOffsetDir = m_magnetOffOffset.Evaluate(m_magnetTimer);
        }
        // Pushes the arm along its own local x axis by the curve value times
        // m_magnetOffsetDistance.
        magnetArmPos += m_magnetArm.localRotation * Vector2.right * magnetArmOffsetDir * m_magnetOffsetDistance;
        m_magnetArm.localPosition = magnetArmPos;

        //Magnet bounce correction towards goal
        if (Systems.Game != null)
        {
            // Goal 0 is taken when Utils.IsWithinAngle reports the arm within -90..90 degrees,
            // otherwise goal 1.
            int goalInDirection = Utils.IsWithinAngle(m_magnetArm.eulerAngles.z, -90.0f, 90.0f) ? 0 : 1;
            float goalX = SystemGame.GetGoals()[goalInDirection].transform.position.x;

            //determine if correction movement is positive or negative
            float dirZ = Mathf.Cos(m_magnetArm.eulerAngles.z * (Mathf.PI / 180.0f));

            //calc the reference X position.  This is an approximation since we're using the current rotation, not necessarily what it'll be next frame
            float refPosX = transform.position.x + (transform.rotation * magnetArmPos).x;
            // dirZ is the cosine of the arm's world angle, giving the x share of the arm's length;
            // the reach estimate is the arm's world x plus ARM_LENGTH times that share.
            refPosX += dirZ * ARM_LENGTH;

            //correct towards the goal
            float correction = goalX - refPosX;

            //transition correction so there's no jitters
            m_magnetArmDunkCorrectionCurr = Mathf.Lerp(m_magnetArmDunkCorrectionCurr, Mathf.Clamp(correction / dirZ, -(MAGNET_ASSIST_DIST + magnetArmOffsetDir * m_magnetOffsetDistance), 0.0f), Time.fixedDeltaTime * 2.5f);

            // The x gap to the goal is divided by dirZ to get a distance along the arm, clamped to
            // between -(MAGNET_ASSIST_DIST + current offset) and 0 so the arm is only drawn back,
            // then eased in at 2.5 x dt per step (5% at 0.02 s); the result moves the arm along
            // its own axis.
            m_magnetArm.position = m_magnetArm.position + m_magnetArm.rotation * Vector2.right * m_magnetArmDunkCorrectionCurr;
        }

        // The on sound follows the local press edge, the off sound the network release edge.
        if (GetControlPressed(eControl.MagnetOn))
        {
            SystemAudio.Play(m_soundMagnetOn, transform);
        }
        else if (GetNetControlReleased(eControl.MagnetOn))
        {
            SystemAudio.Play(m_soundMagnetOff, transform);
        }

        // Runs while the magnet is on and on the single step after it turns off, when the throw
        // impulse is applied.
        if (GetNetControlOn(eControl.MagnetOn) || GetNetControlReleased(eControl.MagnetOn))
        {
            if (m_ball != null)
            {
                Vector2 magnetFacing = (Vector2)(m_magnetArm.rotation * Vector3.right);
                Vector2 delta = m_ball.position - (Vector2)m_magnetHand.position;
                // angleOffset is the ball's signed sideways distance from the line the magnet
                // faces along, measured before delta is normalised.
                float angleOffset = Vector2.Dot(Utils.GetVector2Tangent(magnetFacing), delta);

                float distance = Utils.NormalizeMag(ref delta);
                // Within m_magnetForceWidth the angle falloff is read at 0; outside it, at the
                // angle between the ball direction and the facing.
                bool withinMinForceDistance = Mathf.Abs(angleOffset) < m_magnetForceWidth;
                float angleDif = withinMinForceDistance ? 0.0f : Vector2.Angle(delta, magnetFacing);
                // Every force and impulse below is scaled by the product of the angle and distance
                // falloffs.
                float totalScale = m_magnetAngleMult.Evaluate(angleDif) * m_magnetDistanceMult.Evaluate(distance);

                if (GetNetControlOn(eControl.MagnetOn))
                {
                    float magnetForce = (m_magnetForce * totalScale);
                    // -delta points from the ball toward the hand; velocity is then damped by
                    // Clamp01(m_magnetDampeningForce / dt) / dt, so with 0.6 and dt 0.02 the clamp
                    // gives 1 and the factor is 50.
                    Vector2 forceDirection = -delta * magnetForce;

                    //Dampen force
                    forceDirection -= m_ball.velocity * (Mathf.Clamp01(m_magnetDampeningForce / Time.fixedDeltaTime) / Time.fixedDeltaTime) * totalScale;

                    m_ball.AddForce(forceDirection);
                }

                if (GetNetControlReleased(eControl.MagnetOn))
                {
                    // The throw goes along the magnet's facing, with the same falloff as the pull.
                    float magnetThrowImpulse = m_magnetThrowImpulse * totalScale;
                    Vector2 impulseDirection = magnetFacing * magnetThrowImpulse;

                    m_ball.AddForce(impulseDirection, ForceMode2D.Impulse);

                    // After holding the ball over a second, a throw toward this team's attacking
                    // side (x > 0 for team 0, x <= 0 otherwise) counts as a shot when aimed upward
                    // or from at or above goal 0's height.
                    if (m_hasBall && m_timeSinceBallGained > 1.0f)
                    {
                        if (magnetFacing.x > 0.0f == (m_team == 0))
                        {
                            if (magnetFacing.y > 0.0f || m_ball.position.y >= SystemGame.GetGoals()[0].transform.position.y)
                            {
                                Systems.Commentator.AddCommentToQueue(Comment.eCommentType.Shooting, Comment.eCommentTeamFocus.Both);
                            }
                        }
                    }
                }
            }
        }

        //Ball orbiting/magnet holding
        if (m_hasBall)
        {
            // While held and pulled, the ball takes the arm's spin and an impulse of the mech's
            // velocity at the ball's point every step, so it travels with the mech.
            if (GetNetControlOn(eControl.MagnetOn))
            {
                //Apply magnet arm angular velocity to ball
                m_ball.angularVelocity = m_body.angularVelocity + m_magnetCurrRotateSpeed;

                //Apply mech velocity to ball
                m_ball.AddForce(m_body.GetPointVelocity(m_ball.transform.position), ForceMode2D.Impulse);
            }

            //Translate the collider
            m_ballCollisionSimulator.transform.position = m_ball.transform.position;
        }
        // The collision simulator exists only while the ball is held.
        m_ballCollisionSimulator.SetActive(m_hasBall);

        //Magnet on SFX and effects
        bool wasOn = m_magnetOn;
        // The magnet's on state comes from the network mask; the suck effect shows only while it
        // is on without the ball.
        m_magnetOn = GetNetControlOn(eControl.MagnetOn);
        if (m_magnetOn == true && m_hasBall == false)
        {
            m_magnetSuckEffect.SetActive(true);
        }
        else
        {
            m_magnetSuckEffect.SetActive(false);
        }

        // On each on/off change the limb animation switches and the offset timer restarts, so the
        // on or off curve plays from its start.
        if (wasOn != m_magnetOn)
        {
            m_magnetAnimState.SetState(m_magnetOn ? eLimbActiveState.On : eLimbActiveState.Off);
            m_magnetTimer = 0.0f;
        }

        // A menu-driven rotation counts as turning for sound, just like a held turn control.
        bool isMagnetRotating = magnetDirection != 0.0f || m_menuRotatingMagnet;
        if (!m_magnetRotatingCached && isMagnetRotating)
        {
            SystemAudio.Play(m_soundMagnetRotate, transform, ref m_audioSourceMagnetRotate);
            // The timer starts at 0.2 rather than 1, so the first click comes after a fifth of the
            // usual turn.
            m_soundMagnetRatchetTimer = 0.2f;
        }
        else if (m_magnetRotatingCached && !isMagnetRotating)
        {
            foreach (AudioSource source in m_audioSourceMagnetRotate)
            {
                SystemAudio.Stop(source);
            }
            m_audioSourceMagnetRotate.Clear();
        }

        if (isMagnetRotating)
        {
            if (m_audioSourceMagnetRotate.Count > 0)
            {
                if (m_menuRotatingMagnet)
                {
                    // Pitch runs from 0.5 at rest to 0.8 at full speed; half of
                    // m_magnetRotateSpeed gives 0.65.
                    m_audioSourceMagnetRotate[0].pitch = Mathf.Lerp(0.5f, 0.8f, Mathf.Abs(m_menuRotatingMagnetSpeed) / m_magnetRotateSpeed);
                    m_soundMagnetRatchetTimer -= Mathf.Abs(m_menuRotatingMagnetSpeed * Time.deltaTime) * m_soundMagnetRatchetSpeed;
                }
                else
                {
                    m_audioSourceMagnetRotate[0].pitch = Mathf.Lerp(0.5f, 0.8f, Mathf.Abs(m_magnetCurrRotateSpeed) / m_magnetRotateSpeed);
                    m_soundMagnetRatchetTimer -= Mathf.Abs(m_magnetCurrRotateSpeed * Time.deltaTime) * m_soundMagnetRatchetSpeed;                
                }
            }

            // Each time the timer runs out, one ratchet click plays and the timer resets to 1.
            if (m_soundMagnetRatchetTimer <= 0.0f)
            {
                m_soundMagnetRatchetTimer = 1.0f;
                SystemAudio.Play(m_soundMagnetRatchet, transform);
            }
        }

        m_magnetRotatingCached = isMagnetRotating;
    }

    //---------------------------------------------------------------------------------------
    private void UpdateNetworkPositions()
    {
        // Only non-owned copies in an online session absorb received corrections; the owner's
        // physics is left alone.
        if (Systems.Net.IsOnline && !m_net.isMine)
        {
            //Absorb position lerp into body
            Vector2 posTranslate = Vector2.MoveTowards(Vector2.zero, m_netPosOffset, Systems.Net.GetMechLerpSpeed() * Time.fixedDeltaTime);
            // The body moves by at most the mech lerp speed times dt toward the received position
            // each step, and the same amount is removed from the offset.
            m_netPosOffset -= posTranslate;
            m_body.position += posTranslate;
            // The VelocitySound component is told about this jump so the correction isn't heard as
            // movement.
            GetComponent<VelocitySound>().IgnoreOffset(posTranslate);

            //Absorb angle lerp into body
            float angTranslate = Mathf.MoveTowardsAngle(0.0f, m_netAngOffset, Mathf.Min(Systems.Net.GetMechAngleLerpSpeed() * Time.fixedDeltaTime, 1.0f));
            // The angle step is also capped at 1 degree per fixed step, on top of the lerp speed.
            m_netAngOffset -= angTranslate;
            m_body.rotation += angTranslate;

            //Apply rotation offset to everyone inside
            foreach (PlayerData playerData in SystemPlayers.GetPlayers())
            {
                // Players inside get the same translation plus the shift from turning their offset
                // about the mech's position by the same angle, so they move with the hull.
                Player player = playerData.GetPlayer();
                if (player != null && player.GetInMech() == this)
                {
                    Vector3 playerOffset = player.transform.position - this.transform.position;
                    Vector3 playerRotationOffset = Quaternion.Euler(0.0f, 0.0f, angTranslate) * playerOffset - playerOffset;
                    player.AddMechNetOffset(posTranslate + (Vector2)playerRotationOffset);
                }
            }

            //Absorb height lerp into ratio
            float heightTranslate = Mathf.MoveTowards(0.0f, m_netHeightOffset, 0.5f * Time.fixedDeltaTime);
            // Height converges at most 0.5 ratio per second: an offset of 0.1 is absorbed in 0.2
            // s; UpdateBodyHeight clamps the result on the next step.
            m_netHeightOffset -= heightTranslate;
            m_bodyHeightRatio += heightTranslate;

            //Absorb magnet angle lerp into angle
            angTranslate = Mathf.MoveTowardsAngle(0.0f, m_netMagnetAngleOffset, Systems.Net.GetMechAngleLerpSpeed() * Time.fixedDeltaTime);
            // Magnet and jet angles converge at the mech angle lerp speed without the 1-degree cap
            // used for the body.
            m_netMagnetAngleOffset -= angTranslate;
            m_magnetArm.localEulerAngles = (Vector2.zero).WithZ(m_magnetArm.localEulerAngles.z + angTranslate);

            //Absorb jet angle lerp into angle
            angTranslate = Mathf.MoveTowardsAngle(0.0f, m_netJetAngleOffset, Systems.Net.GetMechAngleLerpSpeed() * Time.fixedDeltaTime);
            m_netJetAngleOffset -= angTranslate;
            m_thruster.localEulerAngles = (Vector2.zero).WithZ(m_thruster.localEulerAngles.z + angTranslate);
        }
    }

    //---------------------------------------------------------------------------------------
    private void UpdateFacade(bool snap = false)
    {
        // Showing: the ratio rises by dt / m_facadeMaskLerpTime per frame, or jumps to 1 with
        // snap; once it reaches 1 this branch does nothing more until HideFacade.
        if (m_facadeOn && (m_facadeRatio < 1.0f || snap))
        {
            if (snap)
            {
                m_facadeRatio = 1.0f;
            }
            else
            {
                m_facadeRatio += Time.deltaTime / m_facadeMaskLerpTime;
            }

            Array.ForEach(m_facadeContainers, item => item.SetActive(true));

            // The mask component runs only mid-transition; when masking turns off,
            // UpdateMasking(true) refreshes it once, and a snap refreshes it as well.
            bool shouldOn = m_facadeRatio < 1.0f;
            if (m_facadeMask.IsMaskingEnabled != shouldOn)
            {
                m_facadeMask.IsMaskingEnabled = shouldOn;
                if (shouldOn == false)
                {
                    m_facadeMask.UpdateMasking(true);
                }
            }

            if (snap && !shouldOn)
            {
                m_facadeMask.UpdateMasking(true);
            }

            m_facadeMask.enabled = shouldOn;
            // Ratio 0 places the mask at m_facadeMaskOnPos, ratio 1 at m_facadeMaskOffPos, eased
            // cubically.
            if (shouldOn)
            {
                //Lerp facade
                m_facadeMask.transform.localPosition = Vector2.Lerp(m_facadeMaskOnPos, m_facadeMaskOffPos, Utils.EaseCubic(m_facadeRatio));
            }
        }
        else if (!m_facadeOn)
        {
            // Hiding: the ratio falls toward 0 the same way, and the containers are switched off
            // once it reaches 0.
            if (m_facadeRatio > 0.0f || snap)
            {
                if (snap)
                {
                    m_facadeRatio = 0.0f;
                }
                else
                {
                    m_facadeRatio -= Time.deltaTime / m_facadeMaskLerpTime;
                }

                bool shouldOn = m_facadeRatio > 0.0f;
                if (m_facadeMask.IsMaskingEnabled != shouldOn)
                {
                    m_facadeMask.IsMaskingEnabled = shouldOn;
                    if (shouldOn == false)
                    {
                        m_facadeMask.UpdateMasking(true);
                    }
                }

                if (snap && !shouldOn)
                {
                    m_facadeMask.UpdateMasking(true);
                }

                m_facadeMask.enabled = shouldOn;

                Array.ForEach(m_facadeContainers, item => item.SetActive(m_facadeRatio > 0.0f));

                if (m_facadeRatio > 0.0f)
                {
                    //Lerp facade
                    m_facadeMask.transform.localPosition = Vector2.Lerp(m_facadeMaskOnPos, m_facadeMaskOffPos, Utils.EaseCubic(m_facadeRatio));
                }
            }
        }

        // Clamps any overshoot from the last step: 0.98 plus 0.04 becomes 1.
        m_facadeRatio = Mathf.Clamp01(m_facadeRatio);
    }

    //---------------------------------------------------------------------------------------
    private void UpdateDebugControls()
    {
        // Active only for the mech whose team matches the debug setting; it keeps the mech counted
        // as inhabited, so neither shutdown nor the facade triggers.
        if (SystemDebug.Data.m_mechDebugControls == this.GetTeam())
        {
            m_noPlayersInsideTimer = 0.0f;
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                // Each key flips a switch through NetSetControl; the change reaches the masks on
                // the next UpdateControls.
                NetSetControl(eControl.WheelsLeft, !GetNetControlOn(eControl.WheelsLeft));
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                NetSetControl(eControl.WheelsRight, !GetNetControlOn(eControl.WheelsRight));
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                NetSetControl(eControl.BodyUp, !GetNetControlOn(eControl.BodyUp));
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                NetSetControl(eControl.BodyDown, !GetNetControlOn(eControl.BodyDown));
            }
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                NetSetControl(eControl.ThrusterLeft, !GetNetControlOn(eControl.ThrusterLeft));
            }
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                NetSetControl(eControl.ThrusterRight, !GetNetControlOn(eControl.ThrusterRight));
            }
            if (Input.GetKeyDown(KeyCode.Home))
            {
                NetSetControl(eControl.ThrusterOn, !GetNetControlOn(eControl.ThrusterOn));
            }
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                NetSetControl(eControl.MagnetLeft, !GetNetControlOn(eControl.MagnetLeft));
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                NetSetControl(eControl.MagnetRight, !GetNetControlOn(eControl.MagnetRight));
            }
            if (Input.GetKeyDown(KeyCode.End))
            {
                NetSetControl(eControl.MagnetOn, !GetNetControlOn(eControl.MagnetOn));
            }
        }
    }

    //---------------------------------------------------------------------------------------
    private void AnimSound(GameObject cue)
    {
        // Plays the AudioCue found on the given object, positioned at this mech.
        SystemAudio.Play(cue.GetComponent<AudioCue>(), transform);
    }

    //---------------------------------------------------------------------------------------
    private void PlayInvadeCommentary()
    {
        // Checked again after the delay, so the comment is queued only if the other team is still
        // inside.
        if (m_teamsInside[Constants.GetOtherTeamId(GetTeam())])
        {
            Systems.Commentator.AddCommentToQueue(Comment.eCommentType.Invade, Comment.eCommentTeamFocus.Both);
        }
    }

    //---------------------------------------------------------------------------------------
    private Vector2 CalcActualCenterOfMass()
    {
        // Mass-weighted average of the body's and both wheels' world centres of mass; a body of 10
        // at x = 0 and wheels of 1 at x = -6 and 6 gives x = 0.
        float totalWeight = 0.0f;
        Vector2 center = Vector2.zero;
        Rigidbody2D rigidComp = null;

        rigidComp = m_body;
        center += rigidComp.worldCenterOfMass * rigidComp.mass;
        totalWeight += rigidComp.mass;

        rigidComp = m_wheelJoints[0].connectedBody;
        center += rigidComp.worldCenterOfMass * rigidComp.mass;
        totalWeight += rigidComp.mass;

        rigidComp = m_wheelJoints[1].connectedBody;
        center += rigidComp.worldCenterOfMass * rigidComp.mass;
        totalWeight += rigidComp.mass;

        center /= totalWeight;

        return center;
    }

    //---------------------------------------------------------------------------------------
    private void OnReplayStarted()
    {
        // Clears leftover attachment motion, snaps the facade on and silences looping sounds.
        m_attachmentBody.velocity = Vector2.zero;
        m_attachmentBody.angularVelocity = 0.0f;
        m_magnetArmAttachmentBody.velocity = Vector2.zero;
        m_magnetArmAttachmentBody.angularVelocity = 0.0f;

        ShowFacade(true);
        StopAudioLoops();
    }

    //---------------------------------------------------------------------------------------
    private Control GetControl(eControl control)
    {
        // First switch whose control matches, or null if none does.
        return Array.Find(m_controls, (item) => { return item.GetControl() == control; });
    }

    //---------------------------------------------------------------------------------------
    private bool GetControlPressed(eControl control)
    {
        // Local mask edges: pressed is set now and clear last step, released the reverse.
        return m_controlFlags.IsSet(control) && !m_controlFlagsPrev.IsSet(control);
    }

    //---------------------------------------------------------------------------------------
    private bool GetControlReleased(eControl control)
    {
        return !m_controlFlags.IsSet(control) && m_controlFlagsPrev.IsSet(control);
    }

    //---------------------------------------------------------------------------------------
    private bool GetNetControlOn(eControl control)
    {
        // Same queries against the network mask that drives physics.
        return m_netControlFlags.IsSet(control);
    }

    //---------------------------------------------------------------------------------------
    private bool GetNetControlPressed(eControl control)
    {
        return m_netControlFlags.IsSet(control) && !m_netControlFlagsPrev.IsSet(control);
    }

    //---------------------------------------------------------------------------------------
    private bool GetNetControlReleased(eControl control)
    {
        return !m_netControlFlags.IsSet(control) && m_netControlFlagsPrev.IsSet(control);
    }

    //---------------------------------------------------------------------------------------
    private void StopAudioLoops()
    {
        // Stops every looping sound this mech tracks and empties each handle list.
        SystemAudio.Stop(ref m_audioSourceJetLoop);
        foreach (AudioSource audio in m_audioSourceEngine)
        {
            SystemAudio.Stop(audio);
        }
        m_audioSourceEngine.Clear();
        foreach (AudioSource audio in m_audioSourceLegs)
        {
            SystemAudio.Stop(audio);
        }
        m_audioSourceLegs.Clear();
        foreach (AudioSource audio in m_audioSourceMagnetRotate)
        {
            SystemAudio.Stop(audio);
        }
        m_audioSourceMagnetRotate.Clear();
        foreach (AudioSource audio in m_audioSourceJetsRotate)
        {
            SystemAudio.Stop(audio);
        }
        m_audioSourceJetsRotate.Clear();
    }
    #endregion

    #region networking
    //---------------------------------------------------------------------------------------
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Fields are read in exactly the order they are written below: position, angle, velocity,
        // angular velocity, magnet angle, height, jet angle, flags.
        if (stream.isReading)
        {
            Vector2 pos = (Vector2)stream.ReceiveNext();
            short ang = (short)stream.ReceiveNext();
            Vector2 vel = (Vector2)stream.ReceiveNext();
            float angVel = (float)stream.ReceiveNext();
            short magnetAngle = (short)stream.ReceiveNext();
            short height = (short)stream.ReceiveNext();
            short jetAngle = (short)stream.ReceiveNext();
            short controlFlags = (short)stream.ReceiveNext();

            NetReceiveState(pos, ang, vel, angVel, magnetAngle, height, jetAngle, controlFlags);
        }
        else if (stream.isWriting)
        {
            // Sends once the mech send interval has passed, or at once when the local flags differ
            // from the last sent ones.
            if (Time.timeSinceLevelLoad - m_netTimeLastSent > Systems.Net.GetMechSendTime() || m_netControlFlags.Value != m_controlFlags.Value)
            {
                m_netTimeLastSent = Time.timeSinceLevelLoad;

                stream.SendNext(m_body.position);
                // Angles and height go out compressed to shorts by SystemNet and come back through
                // the matching conversions in NetReceiveState.
                stream.SendNext(SystemNet.ConvertAngle(m_body.rotation));
                stream.SendNext(m_body.velocity);
                stream.SendNext(m_body.angularVelocity);
                stream.SendNext(SystemNet.ConvertAngle(m_magnetArm.localEulerAngles.z));
                stream.SendNext(SystemNet.ConvertHeight(m_bodyHeightRatio));
                stream.SendNext(SystemNet.ConvertAngle(m_thruster.localEulerAngles.z));

                // The network mask takes the local value as it is sent, so the owner's physics
                // runs on exactly what remotes receive; only the low 16 bits are cast and sent.
                m_netControlFlags.Value = m_controlFlags.Value;
                stream.SendNext(SystemNet.ConvertShort((ushort)m_netControlFlags.Value));
            }
        }
    }

    //---------------------------------------------------------------------------------------
    private void NetReceiveState(Vector2 pos, short angS, Vector2 vel, float angVel, short magnetAngleS, short heightS, short jetAngleS, short controlFlagsS)
    {
        float ang = SystemNet.ConvertAngle(angS);
        float magnetAngle = SystemNet.ConvertAngle(magnetAngleS);
        float height = SystemNet.ConvertHeight(heightS);
        float jetAngle = SystemNet.ConvertAngle(jetAngleS);

        // Remote physics uses these flags from the next fixed step.
        m_netControlFlags.Value = SystemNet.ConvertShort(controlFlagsS);

        // The first packet sets everything at once and flips the local switches to match; the
        // position itself is applied two fixed steps later by CoroutineNetPositionInit.
        if (m_netFirstSync)
        {
            StartCoroutine(CoroutineNetPositionInit(pos, ang));

            m_body.velocity = vel;
            m_body.angularVelocity = angVel;
            m_bodyHeightRatio = height;
            m_magnetArm.localEulerAngles = (Vector2.zero).WithZ(magnetAngle);
            m_thruster.localEulerAngles = (Vector2.zero).WithZ(jetAngle);

            m_controlFlags.Value = m_netControlFlags.Value;
            foreach (Control control in m_controls)
            {
                if (m_controlFlags.IsSet(control.GetControl()) != control.GetOn())
                {
                    control.ToggleSwitch(true);
                }
            }
        }
        else
        {
            // Later packets set velocities directly but store position, angle and height
            // differences as offsets; Mathf.DeltaAngle takes the short way round, so from 350 to
            // 10 degrees it gives +20.
            m_netPosOffset = pos - m_body.position;
            m_netAngOffset = Mathf.DeltaAngle(m_body.rotation, ang);
            m_body.velocity = vel;
            m_body.angularVelocity = angVel;
            m_netMagnetAngleOffset = Mathf.DeltaAngle(m_magnetArm.localEulerAngles.z, magnetAngle);
            m_netHeightOffset = height - m_bodyHeightRatio;
            m_netJetAngleOffset = Mathf.DeltaAngle(m_thruster.localEulerAngles.z, jetAngle);
        }
        // Cleared after any packet, so only the first one takes the snap path.
        m_netFirstSync = false;
    }

    //Wait 2 fixed updates before setting the rigidbody position so the move is processed properly
    //---------------------------------------------------------------------------------------
    IEnumerator CoroutineNetPositionInit(Vector2 pos, float ang)
    {
        for (int itr = 0; itr < 2; ++itr)
        {
            yield return new WaitForFixedUpdate();
        }

        // Both the transform and the body are set so they agree before the next physics step.
        transform.position = pos.WithZ(transform.position.z);
        m_body.position = pos;
        m_body.rotation = ang;
    }

    //---------------------------------------------------------------------------------------
    public void NetSetControl(eControl control, bool on)
    {
        // Switch changes are ignored during a replay.
        if (SystemReplay.GetReplaying())
        {
            return;
        }

        // Flips the switch only when it differs; the masks pick up the change on the next
        // UpdateControls.
        if (GetControl(control).GetOn() != on)
        {
            GetControl(control).ToggleSwitch(false);
        }
    }
    #endregion
}
