/*
 * Records registered objects and plays them back. While recording, the clock advances each frame
 * and each live object writes samples into its own memory streams at intervals set by TimingData;
 * times are stored as ushort ticks of 1/60 s. Playback moves the same clock forward or backward at
 * an adjustable speed, which can ease toward a target and can be shaped around the goal. It clamps
 * the clock to the recorded range and hands each object its streams and times to replay. State
 * changes go through SetState, whose OnEnterState resets a recording or hands objects over to
 * playback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SystemReplay : Singleton<SystemReplay>
{
    #region PUBLIC

    /// <summary>
    /// Holds one registered object with its mask and one stream for each set mask bit. Entries
    /// whose object was destroyed stay in m_data until the next recording starts.
    /// </summary>
    public class ReplayableData
    {
        public Replayable   m_object;
        public eReplayDataMask   m_mask;
        public MemoryStream[]    m_streams;
    }

    [Serializable]
    public class TimingData
    {
        /// <summary>
        /// The default of 12 ticks gives roughly five samples a second; UpdateRecord shows how the
        /// next sample time is derived.
        /// </summary>
        [Tooltip("Time between samples / 60")]
        public int m_sampleRate = 12;

        [Tooltip("The difference in position before a sample is taken * 100")]
        public float m_positionDelta = 30f;

        [Tooltip("The difference in angle before a sample is taken (in degrees")]
        public float m_angleDelta = 180f;
    }

    public static TimingData Data
    {
        get { return m_instance.m_timingData; }
    }

    public static void StartRecording() { m_instance.SetState(eState.Record); }
    public static void StopRecording()  { m_instance.SetState(eState.None); }
    public static void StartPlayback()  { m_instance.SetState(eState.Playback); }
    public static void SetPlaybackTime(float time) { m_instance.SetPlaybackTimeImpl(time); }
    /// <summary>
    /// Counts back from the end of the recording: with 10 s recorded, 3 gives 7 s.
    /// </summary>
    public static void SetPlaybackTimeFromEnd(float time) { m_instance.SetPlaybackTimeImpl(m_instance.m_timeEnd - time); }
    public static void SetPlaybackSpeed(float targetSpeed, float accel = 0f) { m_instance.SetPlaybackSpeedImpl(targetSpeed, accel); }

    /// <summary>
    /// Ignored when no instance exists.
    /// </summary>
    public static void RegisterReplayable(Replayable replayable, eReplayDataMask dataMask)
    {
        if(m_instance != null)
        {
            m_instance.RegisterReplayableImpl(replayable, dataMask);
        }
    }

    /// <summary>
    /// Marks the goal at the current clock time. UpdatePlayback uses it both to shape the speed
    /// with the curve and to trigger the camera shake.
    /// </summary>
    public static void OnGoal() { m_instance.m_goalTime = m_instance.m_time; }

    public void SetReplayCurveEnabled(bool enabled) { m_replayCurveEnabled = enabled; }

    public float GetPlaybackTimeRemaining() { return m_timeEnd - m_time; }

    public static bool GetRecording()        { return m_instance == null ? false : m_instance.m_state == eState.Record; }
    public static bool GetReplaying()        { return m_instance == null ? false : m_instance.m_state == eState.Playback; }
    public static bool GetPlaybackFinished() { return m_instance == null ? false : m_instance.m_playbackAtEnd; }
    public static float GetPlaybackSpeed()   { return m_instance == null ? 0 : m_instance.m_playbackSpeed; }

    public System.Action                    CallbackOnReplayStart;
    [SerializeField] private TimingData     m_timingData = new TimingData();

    #endregion PUBLIC

    #region PRIVATE
    enum eState { None, Record, Playback }

    void Awake() { SetSingleton(); }

    /// <summary>
    /// These debug keys work only while backquote is held. Comma lowers the speed by 0.1 and plays.
    /// Period either switches a recording to playback from time 0 at normal speed, or raises the
    /// speed by 0.1. Slash logs the total bytes held in all streams.
    /// </summary>
    void Update()
    {
        if(SystemDebug.GetEnabled())
        {
            if(Input.GetKey( KeyCode.BackQuote ))
            {
                if(Input.GetKeyDown( KeyCode.Comma ))
                {
                    SetPlaybackSpeed( m_playbackSpeed - 0.1f );
                    StartPlayback();
                }
                else if(Input.GetKeyDown( KeyCode.Period ))
                {
                    if(GetRecording())
                    {
                        StartPlayback();
                        SetPlaybackSpeed( 1f );
                        SetPlaybackTime( 0 );
                    }
                    else
                    {
                        SetPlaybackSpeed( m_playbackSpeed + 0.1f );
                    }
                }
                else if(Input.GetKeyDown( KeyCode.Slash ))
                {
                    long streamBytes = 0;
                    foreach(ReplayableData data in m_data)
                    {
                        foreach(MemoryStream m in data.m_streams)
                        {
                            streamBytes += m.Length;
                        }
                    }
                    SystemDebug.Log( 2, "Stream Size: " + streamBytes );
                }
            }
        }

        if(m_state == eState.Record) { UpdateRecord(); }
        else if(m_state == eState.Playback) { UpdatePlayback(); }

        // A queued state is applied after this frame's update. SetState clears the queue, so the
        // loop repeats only if entering the state queues another.
        while(m_queuedState != eState.None) { SetState( m_queuedState ); }
    }

    void UpdateRecord()
    {
        m_time += Time.deltaTime;
        m_timeEnd = m_time;

        // nextSampleTime is in ticks, while m_nextSampleTime is in seconds. With a sample rate of
        // 12 and a sample at tick 60 (1 s), the next is due at (60 + 11) / 60 ≈ 1.183 s, which
        // rounds to tick 71. The m_prevTimeS == 0 test keeps sampling every frame until a nonzero
        // tick has been recorded.
        ushort nextSampleTime = ConvertTime( m_time );
        if(m_prevTimeS == 0 || m_time >= m_nextSampleTime)
        {
            Sample( nextSampleTime );
            m_prevTimeS = nextSampleTime;
            m_nextSampleTime = (nextSampleTime + (m_timingData.m_sampleRate - 1f)) / 60f;
        }
    }

    void UpdatePlayback()
    {
        // Speed eases toward the target at m_playbackSpeedAcceleration per second; a negative
        // speed plays backward.
        m_playbackSpeed = Mathf.MoveTowards( m_playbackSpeed, m_playbackSpeedTarget, m_playbackSpeedAcceleration * Time.deltaTime );
        float speedModified = m_playbackSpeed;
        float speedModulater = 0;
        // With the curve on and a goal recorded, the speed is scaled by the curve at the time
        // measured from the goal, which is negative before the goal and positive after it.
        if(m_replayCurveEnabled && m_goalTime > 0) { speedModified = m_playbackSpeed * m_playbackSpeedCurve.Evaluate( speedModulater + m_time - m_goalTime ); }

        float prevTime = m_time;
        m_time += Time.deltaTime * speedModified;
        m_playbackAtStart = (speedModified < 0 && m_time <= m_timeStart);
        m_playbackAtEnd = (speedModified > 0 && m_time >= m_timeEnd);
        m_time = Mathf.Clamp( m_time, m_timeStart, m_timeEnd );

        // At either end the speed drops to 0 and stays there until SetPlaybackSpeed sets it again.
        if(m_playbackAtStart || m_playbackAtEnd)
        {
            speedModified = 0;
            m_playbackSpeed = 0;
        }

        foreach(ReplayableData data in m_data)
        {
            if(data.m_object != null)
            {
                data.m_object.Playback( data.m_streams, m_time, m_prevTimeS, ConvertTime( m_time ), speedModified );
            }
        }

        // This fires only on the frame where forward playback crosses the goal. The camera is
        // reparented under a new object placed at its position, and the shake is added to that
        // parent, so any movement the shake gives the parent carries the camera with it.
        if(prevTime < m_goalTime && m_time >= m_goalTime)
        {
            // Camera zoom effect when playback passes the goal
            GameObject dummy = new GameObject( "CamHack" );
            dummy.transform.position = CameraGame.Get.transform.position;
            CameraGame.Get.transform.SetParent( dummy.transform );
            ScreenShake2D shake = dummy.AddComponent<ScreenShake2D>();
            shake.SetMaxOffset( 4f );
            shake.SetMaxAngle( 1f );
            shake.Shake( 1f );
        }

        m_prevTimeS = ConvertTime( m_time );
    }

    void QueueState(eState state)
    {
        m_queuedState = state;
    }

    void SetState(eState state)
    {
        m_queuedState = eState.None;
        eState prev = m_state;
        m_state = state;
        OnEnterState( prev, state );
    }

    void OnEnterState(eState oldState, eState newState)
    {
        // Entering the state the system is already in does nothing, so SetPlaybackTime during
        // playback only moves the clock.
        if(oldState != newState)
        {
            // Sample when entering or leaving record
            if(newState == eState.Record)
            {
                // A recording starts its own clock at 0 (m_timeStart; ushort ticks), so drop what the last one kept
                m_time = m_timeEnd = m_nextSampleTime = 0;
                m_prevTimeS = 0;
                m_data.RemoveAll( data => data.m_object == null );
                // Streams are truncated rather than replaced, so objects keep the streams they
                // were registered with.
                m_data.ForEach( data => Array.ForEach( data.m_streams, stream => stream.SetLength( 0 ) ) );
                Sample(ConvertTime(m_time));
                m_goalTime = -1;
            }
            else if(oldState == eState.Record)
            {
                // Leaving Record takes one last sample at the final tick.
                Sample(ConvertTime(m_time));
            }


            // Entering states
            if(newState == eState.Playback)
            {
                foreach(ReplayableData data in m_data)
                {
                    if(data.m_object != null)
                    {
                        data.m_object.RelinquishControl();
                    }
                }

                if(CallbackOnReplayStart != null) { CallbackOnReplayStart(); }
            }
        }
    }

    void SetPlaybackTimeImpl(float time)
    {
        SetState( eState.Playback );
        m_time = Mathf.Clamp( time, m_timeStart, m_timeEnd );
    }

    /// <summary>
    /// With accel 0 the speed jumps to the target at once. Otherwise only the target and the rate
    /// change, and UpdatePlayback eases toward the target; going from 1 to 0.2 at accel 2 takes 0.4
    /// s.
    /// </summary>
    void SetPlaybackSpeedImpl(float speed, float accel = 0f)
    {
        m_instance.m_playbackSpeedTarget = speed;
        if(accel == 0f) { m_instance.m_playbackSpeed = speed; }
        else { m_playbackSpeedAcceleration = accel; }
    }

    void RegisterReplayableImpl(Replayable replayable, eReplayDataMask dataMask)
    {
        ReplayableData data = new ReplayableData();
        data.m_object = replayable;
        data.m_mask = dataMask;

        // Creates one stream for each set bit among the low 10 bits of the mask; with bits 0 and 2
        // set, that gives 2 streams.
        int maskCount = 0;
        for(int i = 0; i < 10; ++i)
        {
            if(BitMask.IsSet((int)dataMask, i))
                ++maskCount;
        }
        data.m_streams = new MemoryStream[maskCount];
        for(uint i = 0; i < maskCount; ++i)
        {
            data.m_streams[i] = new MemoryStream( 8 );
        }
        m_data.Add( data );

        // If the spawn happens after recording this should activate the object
        if(GetRecording())
        {
            if(m_prevTimeS > 0)
            {
                replayable.SampleOnSpawn( data.m_streams, m_prevTimeS );
            }

            replayable.Sample( data.m_streams, ConvertTime( m_time ) );
        }
    }

    void Sample(ushort time)
    {
        foreach(ReplayableData data in m_data)
        {
            if(data.m_object != null)
            {
                data.m_object.Sample( data.m_streams, time );
            }
        }
    }

    /// <summary>
    /// The fixed-point steps are 1/60 s for time, 0.01 units for position, 1/180 degree for angle
    /// and 0.001 for scale.
    /// </summary>
    private static readonly float TIME_ACCURACY = 1f / 60f;
    private static readonly float TIME_ACCURACY_INV = 60f;
    private static readonly float POS_ACCURACY = 1f / 100f;
    private static readonly float POS_ACCURACY_INV = 100f;
    private static readonly float ANGLE_ACCURACY = 1f / 180f;
    private static readonly float ANGLE_ACCURACY_INV = 180f;
    private static readonly float SCALE_ACCURACY = 1f / 1000f;
    private static readonly float SCALE_ACCURACY_INV = 1000f;
    /// <summary>
    /// A ushort holds 0 to 65535 ticks, which is about 1092 s of recording.
    /// </summary>
    public static ushort    ConvertTime(float value)        { return (ushort)Mathf.RoundToInt( value * TIME_ACCURACY_INV ); }
    public static float     ConvertTime(ushort value)       { return value * TIME_ACCURACY; }
    /// <summary>
    /// A short holds -32768 to 32767, so positions span about ±327.67 units and scales about
    /// ±32.767.
    /// </summary>
    public static short     ConvertPos(float value)         { return (short)Mathf.RoundToInt( value * POS_ACCURACY_INV ); }
    public static float     ConvertPos(short value)         { return value * POS_ACCURACY; }
    /// <summary>
    /// The angle is wrapped into [0, 360) before scaling, so the largest value, just under 360 ×
    /// 180 = 64800, fits in a ushort.
    /// </summary>
    public static ushort    ConvertAngle(float value)       { return (ushort)Mathf.RoundToInt( Mathf.Repeat( value, 360f ) * ANGLE_ACCURACY_INV ); }
    public static float     ConvertAngle(ushort value)      { return value * ANGLE_ACCURACY; }
    public static short     ConvertScale(float value)       { return (short)Mathf.RoundToInt( value * SCALE_ACCURACY_INV ); }
    public static float     ConvertScale(short value)       { return value * SCALE_ACCURACY; }

    [Tooltip("Maps time from end of replay to playback speed. so dunk has nice flow to it")]
    [SerializeField] private AnimationCurve m_playbackSpeedCurve;

    eState      m_state = eState.None;
    eState      m_queuedState = eState.None;
    List<ReplayableData>    m_data = new List<ReplayableData>();

    float       m_time = 0;
    float       m_timeStart = 0;
    float       m_timeEnd = 0;
    float       m_playbackSpeed = 1;
    float       m_playbackSpeedAcceleration = 1;
    float       m_playbackSpeedTarget = 1;

    /// <summary>
    /// Tick of the last recorded sample or played frame; it stays 0 until a sample after tick 0 has
    /// been taken.
    /// </summary>
    ushort      m_prevTimeS = 0;
    bool        m_playbackAtStart = false;
    bool        m_playbackAtEnd = false;

    bool        m_replayCurveEnabled = true;
    /// <summary>
    /// -1 means no goal is set; OnGoal sets it and starting a recording clears it.
    /// </summary>
    float       m_goalTime = -1;
    float       m_nextSampleTime = -1;

    #endregion // PRIVATE
}
