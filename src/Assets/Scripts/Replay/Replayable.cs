using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Replayable contains all the data and functionality needed to sample, record, compress and decompress the current status
/// of a GameObject for replay purpose during a grind over time.
/// </summary>
public class Replayable : MonoBehaviour
{
    #region Consts
    static readonly int LEN_BOOL = 1;
    static readonly int LEN_BYTE = 1;
    static readonly int LEN_SHORT = 2;
    static readonly int LEN_INT = 4;
    /// <summary>
    /// Every record is a 2-byte time followed by its value.
    /// </summary>
    static readonly int LEN_TIME = LEN_SHORT;
    static readonly int LEN_POS = LEN_SHORT;
    static readonly int LEN_ANGLE = LEN_SHORT;
    /// <summary>
    /// Two shorts, x then y.
    /// </summary>
    static readonly int LEN_SCALE = LEN_SHORT * 2;
    static readonly int LEN_FLOAT = 4;
    #endregion

    #region Serialized
    [Serializable]
    public class ReplayFloat
    {
        /// <summary>
        /// Calculates number of bytes based on the accuracy and range of floats
        /// </summary>
        public void Init()
        {
            // Stays at 1 when accuracy is zero or negative; in that case WriteCustomFloat always
            // stores 0.
            m_bytesRequired = 1;
            
            if (m_accuracy <= 0)
                return;

            // Number of quantised steps across the range. Example: min 0, max 1, accuracy 0.005
            // gives 200 steps, which is below 256, so 1 byte is enough; accuracy 0.001 gives 1000
            // steps and needs 2 bytes.
            int steps = Mathf.FloorToInt(((m_max - m_min) / m_accuracy));
            // Grow one byte at a time until the step count fits in an unsigned value of that many
            // bytes.
            while (steps >= (Mathf.Pow(2, ( m_bytesRequired * 8)) ))
                m_bytesRequired += 1;
            // Currently we have no 3 byte ReadWrite a custom float should take 2 bytes or 4 bytes
            if(m_bytesRequired > 2)
                m_bytesRequired = 4;
        }

        public float m_min;
        public float m_max = 1.0f;
        [Tooltip("The difference in value before a sample is taken")]
        public float m_delta;
        [HideInInspector]
        public int m_bytesRequired;
        [Tooltip("Bigger is less accurate but might fit in less bytes")]
        public float m_accuracy = 0.005f;
    }
    [SerializeField]
    SpriteRenderer m_sprite;
    [SerializeField]
    ParticleSystem m_particle;
    [SerializeField, BitMask(typeof(eReplayDataMask))]
    eReplayDataMask m_recordMask = (eReplayDataMask)(-1);   // 1111-1111-1111
    [SerializeField]
    List<MonoBehaviour> m_movementComponents = new List<MonoBehaviour>();
    [SerializeField]
    ReplayFloat m_customFloatSettings;

    #endregion

    #region Public
    /// <summary>
    /// This called any registered event call back or CallbackReplayEvent
    /// </summary>
    public Action<int> CallbackReplayEvent;
    /// <summary>
    /// Stops local motion when replay is taking place
    /// </summary>
    public void RelinquishControl()
    {
        if (gameObject == null)
        {
            return;
        }
        foreach (var move in m_movementComponents)
        {
            if (move == null)
            {
                Debug.LogWarning("null movementComponent in " + gameObject.name);
                continue;
            }
            // Movement scripts are turned off so they don't fight the replayed transform. The
            // message is optional for receivers.
            move.enabled = false;
            move.SendMessage("OnReplayStarted", SendMessageOptions.DontRequireReceiver);
        }
        if (m_body != null)
            m_body.isKinematic = true;
        Joint2D[] joints = GetComponents<Joint2D>();
        foreach (var j in joints)
        {
            j.enabled = false;
        }
        if(m_sprite != null)
        {
            var anim = m_sprite.GetComponent<PowerTools.SpriteAnim>();
            if (anim != null)
                anim.Stop();
        }
    }
    
    /// <summary>
    /// This SampleOnSpawn is called only when an item is reused from the pool
    /// </summary>
    public void SampleOnSpawn(MemoryStream[] streams, ushort prevSampleTime)
    {
        // When being spawned from Pool, the last active state should be written
        // CONTRACT: first thing to sample should always be active
        if(BitMask.IsSet((int)m_recordMask, (byte)eReplayData.Active))
        {
            // Streams are indexed by position among the set mask bits, not by enum value. The
            // Active stream's index is the count of set bits below Active.
            int indxBase = 0;
            for (int i = 0, len = (int)eReplayData.Count; i < len; i++)
            {
                if (BitMask.IsSet((int)m_recordMask, i))
                {
                    if (i == (int)eReplayData.Active)
                    {
                        // Writes "inactive" at the previous sample time. It only takes effect if
                        // the last recorded state was active, so the reused object's earlier life
                        // ends before it reappears.
                        SampleBool(streams[indxBase], prevSampleTime, false);
                        break;
                    }
                    indxBase++;
                }
            }
        }
    }

    /// <summary>
    /// Samples the current values of recordable transform and rigidbody.
    /// Sampling at or above Application.targetFrameRate is recommended. Lower-speed sampling will reduce grind time,
    /// but will lead to poor playback in comparison to sampling at a higher speed.
    /// </summary>
    public void Sample(MemoryStream[] streams, ushort time)
    {
        // Also samples on the first frame after going inactive, or after a recycle, so the change
        // to inactive gets written.
        if (gameObject.activeInHierarchy || m_recycled || m_wasActive)
        {
            int indxBase = 0;
            // The stream index advances only for recorded types, matching the mask the streams
            // were registered with.
            for (int i = 0, len = (int)eReplayData.Count; i < len; i++)
            {
                if (BitMask.IsSet((int)m_recordMask, i))
                {
                    Sample((eReplayData)i, streams[indxBase], time);
                    indxBase++;
                }
            }
        }
        // Must come after sampling, so the inactive frame above is still recorded once.
        m_wasActive = gameObject.activeInHierarchy;
        m_recycled = false;
    }
    /// <summary>
    /// Applies the recorded data at the given time to this Replayable
    /// </summary>
    public void Playback(MemoryStream[] streams, float time, ushort prevTimeS, ushort timeS, float playbackSpeed)
    {
        if (m_particle != null)
        {
            ParticleSystem.MainModule main = m_particle.main;
            main.simulationSpeed = playbackSpeed;
        }

        // Same mask-to-stream mapping as in Sample; the mask must match the streams passed in.
        int indxBase = 0;
        for (int i = 0, len = (int)eReplayData.Count; i < len; i++)
        {
            if (BitMask.IsSet((int)m_recordMask, i))
            {
                Playback((eReplayData)i, streams[indxBase], time, prevTimeS, timeS);
                indxBase++;
            }
        }
    }
    /// <summary>
    /// Set a float that can be recorded during replay
    /// </summary>
    /// <param name="value"></param>
    public void SetCustomFloat(float value)
    {
        // Clamping keeps the encoded step count inside the range Init sized the byte count for.
        m_customFloat = Mathf.Clamp(value, m_customFloatSettings.m_min, m_customFloatSettings.m_max);
    }

    /// <summary>
    /// This value is interpolate between samples during playback
    /// </summary>
    public float GetCustomFloat()
    {
        return m_customFloat;
    }

    /// <summary>
    /// Passes individual events to the caller, by passing in a callback to be called during playback
    /// </summary>
    /// <param name="eventId">Max 256 events</param>
    /// <param name="eventCallback"> The callback for when replay reaches that event</param>
    public void AddEventCallback(byte eventId, Action eventCallback)
    {
        // Pads with null slots so the event id can be used directly as the index. Adding to a null
        // slot yields just the new callback.
        while (m_replayEventCallbacks.Count <= eventId)
            m_replayEventCallbacks.Add(null);
        m_replayEventCallbacks[eventId] += eventCallback;
    }
    #endregion

    #region Private
    Rigidbody2D m_body;
    Vector2 m_posVelCached = Vector2.zero;
    short m_posCachedX;
    short m_posCachedY;
    ushort m_posTimeCachedX;
    ushort m_posTimeCachedY;
    float m_angVelocity;
    float m_angCached;
    ushort m_angTimeCached;
    Dictionary<int, Sprite> m_spriteCache;

    bool m_recycled;
    bool m_wasActive = true;

    int m_event;
    float m_customFloat;
    float m_customFloatVelCached;
    float m_customFloatCached;
    float m_customFloatTimeCached;

    List<Action> m_replayEventCallbacks = new List<Action>();
    #endregion

    /// <summary>
    /// Cache
    /// </summary>
    void Awake()
    {
        m_body = GetComponent<Rigidbody2D>();
    }

    private void Recycle()
    {
        // Forces the next Sample to write even though the object may be inactive.
        m_recycled = true;
        if (m_particle != null)
        {
            m_particle.Clear();
        }
    }

    void Start()
    {
        // Custom Float settings
        m_customFloatSettings.Init();
        m_customFloat = m_customFloatSettings.m_min;
        // if sprites recorded, cache them
        if (BitMask.IsSet((int)m_recordMask, (byte)eReplayData.Sprite))
        {
            // The cache exists only when sprites are recorded, and Sprite playback depends on it.
            m_spriteCache = new Dictionary<int, Sprite>();
            if (m_sprite == null)
                m_sprite = GetComponent<SpriteRenderer>();
        }

        // Registration uses the mask as it is now; later mask changes alter which stream index
        // each type uses.
        SystemReplay.RegisterReplayable(this, m_recordMask);
    }

    public void RecordEvent(byte eventId)
    {
        // Pending events are bits of an int until the next Event sample writes and clears them.
        m_event = BitMask.SetAt(m_event, eventId);
    }

    /// <summary>
    /// SAMPLING - Records the current value of a single element
    /// </summary>
    void Sample(eReplayData type, MemoryStream stream, ushort time)
    {
        switch (type)
        {
            case eReplayData.Active:
                SampleBool(stream, time, gameObject.activeSelf);
                break;
            case eReplayData.PositionX:
                SamplePosition(stream, time, transform.localPosition.x, ref m_posVelCached.x, ref m_posCachedX, ref m_posTimeCachedX);
                break;
            case eReplayData.PositionY:
                SamplePosition(stream, time, transform.localPosition.y, ref m_posVelCached.y, ref m_posCachedY, ref m_posTimeCachedY);
                break;
            case eReplayData.Angle:
                float angle = 0;
                // Particle systems particles don't get a proper angle so we'll calculate it manually here
                if (m_particle != null)
                {
                    Vector2 forward = (Vector2)(transform.localRotation * Vector3.forward);
                    angle = Utils.GetDirectionAngle(forward);
                }
                else
                {
                    angle = transform.localEulerAngles.z;
                }
                // not first sample
                if (stream.Length > 0 && time > 0)
                {
                    // CHECK VELOCITY
                    float dT = (time - m_angTimeCached);
                    float expectedDiff = m_angCached + dT * m_angVelocity;
                    float prevSampleDiff = Mathf.Abs(Mathf.DeltaAngle(angle, m_angCached));
                    float curSampleDiff = Mathf.Abs(Mathf.DeltaAngle(angle, expectedDiff));
                    // Same overwrite-or-append scheme as SamplePosition: the reads below move past
                    // the last record, so the write appends. Otherwise it overwrites.
                    stream.Seek(-(LEN_TIME + LEN_ANGLE), SeekOrigin.End);
                    // if is more than 170 we just wrote it so fake news to us
                    if (prevSampleDiff > 170 || curSampleDiff > SystemReplay.Data.m_angleDelta)
                    {
                        // cache if not first sample
                        if (dT > 0)
                        {
                            float prevT = ReadTimeS(stream);
                            float prevAngle = ReadAngle(stream);
                            dT = (time - prevT);
                            float angleDiff = Mathf.DeltaAngle(prevAngle, angle);
                            float curAngleVelocity = angleDiff / dT;
                            m_angVelocity = curAngleVelocity;
                            m_angCached = angle;
                            m_angTimeCached = time;
                        }
                    }
                }
                WriteTime(stream, time);
                WriteAngle(stream, angle);
                break;
            case eReplayData.Scale:
                {
                    // no cache because scales are either 1 or -1
                    bool doWrite = true;
                    short curScale = SystemReplay.ConvertScale(transform.localScale.x);
                    short curScaleY = SystemReplay.ConvertScale(transform.localScale.y);
                    short scale = 0;
                    short scaleY = 0;
                    if (stream.Length > 0)
                    {
                        // Each scale record ends with the x and y shorts, so the last 4 bytes are
                        // the last scale written.
                        stream.Seek(-LEN_SCALE, SeekOrigin.End);
                        scale = ReadShort(stream);
                        scaleY = ReadShort(stream);
                        doWrite = scale != curScale;
                        doWrite |= scaleY != curScaleY;
                    }
                    if (doWrite)
                    {
                        // they are equal to 0,0 or 1,1 so if -1 was written it is safe to write adither 1
                        if (stream.Length > 0 && (Mathf.Abs(scale - curScale) > 10 || Mathf.Abs(scaleY - curScaleY) > 10))
                        {
                            WriteTime(stream, time);
                            stream.Write(BitConverter.GetBytes(scale), 0, LEN_SHORT);
                            stream.Write(BitConverter.GetBytes(scaleY), 0, LEN_SHORT);
                        }
                        WriteTime(stream, time);
                        stream.Write(BitConverter.GetBytes(curScale), 0, LEN_SHORT);
                        stream.Write(BitConverter.GetBytes(curScaleY), 0, LEN_SHORT);
                    }
                }
                break;
            case eReplayData.FlipX:
                // The flip state is the sign of the scale.
                SampleBool(stream, time, transform.localScale.x > 0);
                break;
            case eReplayData.FlipY:
                SampleBool(stream, time, transform.localScale.y > 0);
                break;
            case eReplayData.Sprite:
                bool doWriteSprite = true;
                // -1 marks "no sprite". Playback maps it back to null.
                int id = m_sprite.sprite == null ? -1 : m_sprite.sprite.GetInstanceID();
                if (stream.Length > 0)
                {
                    // Each sprite record ends with the 4-byte id, so the last 4 bytes are the last
                    // id written.
                    stream.Seek(-LEN_INT, SeekOrigin.End);
                    int currSpriteId = ReadInt(stream);
                    doWriteSprite = currSpriteId != id;
                }
                if (doWriteSprite)
                {
                    // The cache keeps every sprite seen while recording, so playback can turn ids
                    // back into sprites.
                    if (id >= 0)
                        m_spriteCache[id] = m_sprite.sprite;

                    WriteTime(stream, time);
                    WriteInt(stream, id);
                }
                break;
            case eReplayData.Event:
                if (m_event != 0)
                {
                    int evId = 0;
                    // One record is written per pending event bit, all stamped with the same time.
                    // Each bit is cleared as it is written, so the loop ends once all are written.
                    while (m_event != 0)
                    {
                        if (BitMask.IsSet(m_event, evId))
                        {
                            WriteTime(stream, time);
                            WriteEvent(stream, (byte)evId);
                            m_event = BitMask.UnsetAt(m_event, evId);
                        }
                        ++evId;
                    }
                }
                break;
            case eReplayData.CustomFloat:
                SampleCustomFloat(stream, time, m_customFloat, ref m_customFloatVelCached, ref m_customFloatCached, ref m_customFloatTimeCached);
                break;
        }
    }

    private void SampleBool(MemoryStream stream, ushort time, bool value)
    {
        bool doWrite = true;
        if (stream.Length > 0)
        {
            // Only changes are recorded: the last byte of the stream is the last value written.
            stream.Seek(-LEN_BOOL, SeekOrigin.End);
            doWrite = ReadBool(stream) != value;
        }
        if (doWrite)
        {
            WriteTime(stream, time);
            WriteBool(stream, value);
        }
    }

    private void SamplePosition(MemoryStream stream, ushort time, float transformPosition, ref float velocityCached, ref short posCached, ref ushort timeCached, bool debug = false)
    {
        short value = SystemReplay.ConvertPos(transformPosition);

        // not first sample
        if (stream.Length > 0 && time > 0)
        {
            // CHECK VELOCITY
            float dT = (time - timeCached);
            // Prediction is linear from the value and time at the last appended record, using the
            // velocity measured then.
            float expectedValue = posCached + dT * velocityCached;
            float diff = Mathf.Abs(value - expectedValue);
            if (debug)
            {
                SystemDebug.Log(1, "Pos Diff" + SystemReplay.ConvertPos((short)diff) + ", Time" + SystemReplay.ConvertTime(time));
            }

            // Position the stream on the last record. If the reads below run, the stream ends up
            // at its end and the new record is appended. If they don't, the write overwrites the
            // last record, so a run of samples on the predicted line collapses into its endpoints.
            stream.Seek(-(LEN_TIME + LEN_POS), SeekOrigin.End);
            if (diff > SystemReplay.Data.m_positionDelta)
            {
                // The last record stays as a keyframe, and velocity is re-measured from it to the
                // current sample.
                ushort prevTime = ReadTimeS(stream);
                short prevPos = ReadPosS(stream);
                dT = (time - prevTime);
                float posDiff = value - prevPos;
                float posVelocity = posDiff / dT;
                velocityCached = posVelocity;
                posCached = value;
                timeCached = time;
            }
        }
        WriteTime(stream, time);
        WritePos(stream, value);
        if (debug)
            SystemDebug.Log(2, "Length" + stream.Length);
    }

    private void SamplePositionMoreStreamReads(MemoryStream stream, ushort time, float transformPosition, ref float velocityCached, bool debug)
    {
        float dT = float.MaxValue;
        // CONTRACT: Up to 2 frames worth of data
        if (stream.Length >= (LEN_TIME + LEN_POS) * 2 && time > 0)
        {
            // Needs two records: the first is the prediction anchor, and the second is replaced
            // unless the prediction misses.
            stream.Seek(-(LEN_TIME + LEN_POS) * 2, SeekOrigin.End);
            ushort prevTime = ReadTimeS(stream);
            short prevPos = ReadPosS(stream);

            dT = (time - prevTime);
            float expectedValue = prevPos + dT * velocityCached;
            float value = SystemReplay.ConvertPos(transformPosition);
            float diff = Mathf.Abs(value - expectedValue);
            if (debug)
            {
                SystemDebug.Log(1, "Pos Diff" + SystemReplay.ConvertPos((short)diff) + ", Time" + SystemReplay.ConvertTime(time));
            }

            if (diff > SystemReplay.Data.m_positionDelta)
            {
                prevTime = ReadTimeS(stream);
                prevPos = ReadPosS(stream);
                dT = (time - prevTime);
                float posDiff = value - prevPos;
                float posVelocity = posDiff / dT;
                velocityCached = posVelocity;
            }
        }
        else
        {
            // Too little history, so always append.
            stream.Seek(0, SeekOrigin.End);
        }
        WriteTime(stream, time);
        WritePos(stream, transformPosition);
        if (debug)
            SystemDebug.Log(2, "Length" + stream.Length);
    }

    private void SampleCustomFloat(MemoryStream stream, ushort uTime, float transformPosition, ref float velocityCached, ref float posCached, ref float timeCached)
    {
        float value = transformPosition;

        // not first sample
        if (stream.Length > 0 && uTime > 0)
        {
            float time = SystemReplay.ConvertTime(uTime);
            // CHECK VELOCITY
            float dT = (time - timeCached);
            float expectedValue = posCached + dT * velocityCached;
            float diff = Mathf.Abs(value - expectedValue);

            // Same overwrite-or-append scheme, but times here are converted floats and the record
            // size depends on m_bytesRequired.
            stream.Seek(-(LEN_TIME + m_customFloatSettings.m_bytesRequired), SeekOrigin.End);
            if (diff > m_customFloatSettings.m_delta)
            {
                float prevTime = ReadTime(stream);
                float prevCustomFloat = ReadCustomFloat(stream, m_customFloatSettings);
                dT = (time - prevTime);
                float valueDiff = value - prevCustomFloat;
                float curVelocity = valueDiff / dT;
                velocityCached = curVelocity;
                posCached = value;
                timeCached = time;
            }
        }
        WriteTime(stream, uTime);
        WriteCustomFloat(stream, m_customFloatSettings, value);
    }

    /// <summary>
    /// PLAYBACK - Applies the recorded data to a single element
    /// </summary>
    void Playback(eReplayData type, MemoryStream stream, float time, ushort prevTimeS, ushort timeS)
    {
        // CONTRACT - Disabled objects only playback their active state so they can be recycled if no longer recreated during grinds
        if (gameObject.activeInHierarchy == false && type != eReplayData.Active)
            return;
        switch (type)
        {
            case eReplayData.Active:
                if (GetPassedSample(stream, LEN_BOOL, prevTimeS, timeS, ref buffer))
                {
                    bool isActive = buffer[0] != 0;
                    gameObject.SetActive(isActive);
                    if (m_particle != null && isActive)
                    {
                        m_particle.Play();
                    }
                }
                break;
            case eReplayData.FlipX:
                {
                    if(GetPassedSample(stream, LEN_BOOL, prevTimeS, timeS, ref buffer))
                    {
                        // Only the sign is compared; flipping negates the current scale and keeps
                        // its magnitude.
                        if ((buffer[0] > 0) != (transform.localScale.x > 0))
                        {
                            transform.localScale = transform.localScale.WithX(-transform.localScale.x);
                        }
                    }
                }
                break;
            case eReplayData.FlipY:
                {
                    if (GetPassedSample(stream, LEN_BOOL, prevTimeS, timeS, ref buffer))
                    {
                        if ((buffer[0] > 0) != (transform.localScale.y > 0))
                        {
                            transform.localScale = transform.localScale.WithY(-transform.localScale.y);
                        }
                    }
                }
                break;
            case eReplayData.Sprite:
                if (GetPassedSample(stream, LEN_INT, prevTimeS, timeS, ref buffer))
                {
                    int id = BitConverter.ToInt32(buffer, 0);
                    m_sprite.sprite = id >= 0 ? m_spriteCache[id] : null;
                }
                break;
            case eReplayData.Angle:
                float frameTime = 0;
                GetCurrentSamples(stream, LEN_ANGLE, time, ref buffer, ref buffer2, ref frameTime);
                // LerpAngle takes the shorter way round, so 350 to 10 passes through 0 instead of
                // 180.
                float angle = Mathf.LerpAngle(SystemReplay.ConvertAngle(BitConverter.ToUInt16(buffer, 0)),
                    SystemReplay.ConvertAngle(BitConverter.ToUInt16(buffer2, 0)), frameTime);
                if (m_particle != null)
                {
                    // Particle systems store the angle as a look direction, which is why sampling
                    // rebuilds it from the forward vector.
                    transform.localRotation = Quaternion.LookRotation(Quaternion.Euler(0, 0, angle) * Vector3.right, Vector3.up);
                }
                else
                {
                    transform.localEulerAngles = new Vector3(0, 0, angle);
                }
                break;
            case eReplayData.PositionX:
                float frameX = 0;
                GetCurrentSamples(stream, LEN_POS, time, ref buffer, ref buffer2, ref frameX);

                transform.localPosition =
                    transform.localPosition.WithX(Mathf.Lerp(SystemReplay.ConvertPos(BitConverter.ToInt16(buffer, 0)),
                        SystemReplay.ConvertPos(BitConverter.ToInt16(buffer2, 0)), frameX));
                break;
            case eReplayData.PositionY:
                float frameY = 0;
                GetCurrentSamples(stream, LEN_POS, time, ref buffer, ref buffer2, ref frameY);

                transform.localPosition =
                    transform.localPosition.WithY(Mathf.Lerp(SystemReplay.ConvertPos(BitConverter.ToInt16(buffer, 0)),
                        SystemReplay.ConvertPos(BitConverter.ToInt16(buffer2, 0)), frameY));
                break;
            case eReplayData.Scale:
                float frameScale = 0;
                GetCurrentSamples(stream, LEN_SCALE, time, ref buffer, ref buffer2, ref frameScale);
                transform.localScale = Vector2.Lerp(new Vector2(SystemReplay.ConvertScale(BitConverter.ToInt16(buffer, 0)), SystemReplay.ConvertScale(BitConverter.ToInt16(buffer, LEN_SHORT))), new Vector2(SystemReplay.ConvertScale(BitConverter.ToInt16(buffer2, 0)), SystemReplay.ConvertScale(BitConverter.ToInt16(buffer2, LEN_SHORT))), frameScale).WithZ(1.0f);
                break;
            case eReplayData.Event:
                // time can wrap around
                if (GetPassedSample(stream, LEN_BYTE, prevTimeS, timeS, ref buffer))
                {
                    byte evnt = buffer[0];
                    // Ids with no registered slot are skipped; every event also goes to
                    // CallbackReplayEvent.
                    if (evnt < m_replayEventCallbacks.Count && m_replayEventCallbacks[evnt] != null)
                        m_replayEventCallbacks[evnt]();

                    if(CallbackReplayEvent != null)
                        CallbackReplayEvent(evnt);

                }
                break;
            case eReplayData.CustomFloat:
                float frameTimeF = 0;
                GetCurrentSamples(stream, m_customFloatSettings.m_bytesRequired, time, ref buffer, ref buffer2, ref frameTimeF);
                float value = ReadCustomFloat(buffer, m_customFloatSettings);
                float value2 = ReadCustomFloat(buffer2, m_customFloatSettings);
                m_customFloat = Mathf.Lerp(value, value2, frameTimeF);
                break;
        }
    }

    void GetCurrentSamples(MemoryStream stream, int dataByteLength, float currFrameTimeF, ref byte[] previousSample, ref byte[] nextSample, ref float sampleRatio)
    {
        float prevFrameTimeF = 0;
        float thisFrameTimeF = 0;
        int LEN_ELEMENT = LEN_TIME + dataByteLength;
        long streamLength = stream.Length;
        // CHECK if we are going for a round, these conditions will be met
        if (stream.Position >= streamLength || currFrameTimeF < SystemReplay.ConvertTime(BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position)))
            stream.Seek(0, SeekOrigin.Begin);
        // UNTIL STREAM END
        while(stream.Position < streamLength)
        {
            thisFrameTimeF = SystemReplay.ConvertTime(BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position));
            stream.Position += LEN_TIME;
            if(thisFrameTimeF >= currFrameTimeF)
            {
                stream.Read(nextSample, 0, dataByteLength);

                // NOT FIRST SAMPLE
                if (prevFrameTimeF != thisFrameTimeF && stream.Position > LEN_ELEMENT)
                {
                    // Example: previous record at 1.0, next at 1.5, current 1.2 gives 0.4.
                    sampleRatio = (currFrameTimeF - prevFrameTimeF) / (thisFrameTimeF - prevFrameTimeF);

                    // Back from the end of the next record's data to the start of the previous
                    // record's data.
                    stream.Position -= LEN_ELEMENT + dataByteLength;
                    stream.Read(previousSample, 0, dataByteLength);
                    // Leave the cursor on the previous record so the next frame's search starts
                    // there.
                    if(stream.Position >= LEN_ELEMENT)
                        stream.Position -= LEN_ELEMENT;
                }
                else
                {
                    // On the first record, or two records with the same time, both samples are the
                    // same and no interpolation happens.
                    sampleRatio = 1;
                    nextSample.CopyTo(previousSample, 0);
                }
                return;
            }
            stream.Position += dataByteLength;
            prevFrameTimeF = thisFrameTimeF;
        }
        // If stream is empty sample at unnassigned type should produce 0, this allows for adding of new replayable characteristics that take effect from that point on
        if(stream.Length == 0)
        {
            sampleRatio = 0;
            for (int i = 0; i < dataByteLength; i++)
            {
                previousSample[i] = 0;
                nextSample[i] = 0;
            }
        }
        else
        {
            // Past the last record, the final value is held.
            sampleRatio = 1;
            stream.Seek(-dataByteLength, SeekOrigin.End);
            stream.Read(nextSample, 0, dataByteLength);
            nextSample.CopyTo(previousSample, 0);
        }

    }
    /// <summary>
    /// CONTRACT - INVARIANT - Returning true means a sample within this frame exists for this type, false means nothing for this type has been recorded for this frame
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="dataByteLength"></param>
    /// <param name="prevFrameTime"></param>
    /// <param name="thisFrameTime"></param>
    /// <param name="newSample"></param>
    /// <returns>true if sample is within this frame, returns false nothing for this frame was recorded</returns>
    bool GetPassedSample(MemoryStream stream, int dataByteLength, ushort prevFrameTime, ushort thisFrameTime, ref byte[] newSample)
    {
        // CONTRACT - no change, no new values
        if (prevFrameTime == thisFrameTime)
            return false;
        // NOTE: in grinds, time will always go forward, but in game play, user can scrub backwards
        bool doReverse = thisFrameTime < prevFrameTime;
        // Searching is done over the ascending range [prev, this].
        if (doReverse)
            Utils.Swap(ref thisFrameTime, ref prevFrameTime);

        ushort time = 0;
        int LEN_ELEMENT = LEN_TIME + dataByteLength;
        long streamLength = stream.Length;
        // CHECK 1: IF START OR
        // CHECK 2: FRAME BEFORE IS BIGGER - if we are coming from the end of the buffer, we will have this as the conditional, therefore it also works for round trip re-trace
        if (stream.Position >= streamLength || BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position) > prevFrameTime)
            stream.Seek(0, SeekOrigin.Begin);
        // UNTIL END OF STREAM
        while (stream.Position < streamLength)
        {
            time = BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position);
            // CHECK 1: FUTURE FRAME
            if(time > thisFrameTime)
            {
                if (stream.Position >= LEN_ELEMENT)
                    stream.Position -= LEN_ELEMENT;
                return false;
            }
            // CHECK 1: FIRST FRAME in REPLAY or CHECK 2: CURRENT FRAME or PASSED
            else if (prevFrameTime == 0 || time >= prevFrameTime)
            {
                // CONTRACT- only one element can pass per frame, the high res time record ensures this.
                if (doReverse && stream.Position > 0)
                {
                    stream.Position -= dataByteLength;
                }
                else
                {
                    stream.Position += LEN_TIME;
                }

                stream.Read(newSample, 0, dataByteLength);

                // NOTE this could cause bugs
                if (stream.Position >= LEN_ELEMENT)
                    stream.Position -= LEN_ELEMENT;
                return true;
            }
            // ELEMENT PASSED - SKIP!
            else
                stream.Position += LEN_ELEMENT;
        }
        return false;
    }

    #region Data Types

    // Gets
    static bool ReadBool(MemoryStream stream)
    {
        return stream.GetBuffer()[stream.Position++] != 0;
    }

    static int ReadInt(MemoryStream stream)
    {
        int ret = BitConverter.ToInt32(stream.GetBuffer(), (int)stream.Position);
        stream.Position += LEN_INT;
        return ret;
    }

    // NOTE: Converting to short as we don't need the Replay resolution beyond that of the FrameRate.
    static float ReadTime(MemoryStream stream)
    {
        float ret = SystemReplay.ConvertTime(BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position));
        stream.Position += LEN_TIME;
        return ret;
    }

    static ushort ReadTimeS(MemoryStream stream)
    {
        ushort ret = BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position);
        stream.Position += LEN_TIME;
        return ret;
    }
    // NOTE: Converting to short as we don't need the Replay resolution beyond that of about 8cm
    // Range of Unity Unit is -10923f, +10923f
    static float ReadPos(MemoryStream stream)
    {
        float ret = SystemReplay.ConvertPos((float)BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position));
        stream.Position += LEN_POS;
        return ret;
    }

    static short ReadPosS(MemoryStream stream)
    {
        short ret = BitConverter.ToInt16(stream.GetBuffer(), (int)stream.Position);
        stream.Position += LEN_POS;
        return ret;
    }
    // NOTE: Converting to byte as we don't need the resolution of byte and complex angles can be slow to process
    static float ReadAngle(MemoryStream stream)
    {
        float ret = SystemReplay.ConvertAngle(BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position));
        stream.Position += LEN_ANGLE;
        return ret;
    }
    /// <summary>
    /// UNCONVERTED
    /// </summary>
    static ushort ReadAngleS(MemoryStream stream)
    {
        ushort ret = BitConverter.ToUInt16(stream.GetBuffer(), (int)stream.Position);
        stream.Position += LEN_ANGLE;
        return ret;
    }

    static short ReadShort(MemoryStream stream)
    {
        short ret = BitConverter.ToInt16(stream.GetBuffer(), (int)stream.Position);
        stream.Position += LEN_SHORT;
        return ret;
    }

    static byte ReadEvent(MemoryStream stream)
    {
        return (stream.GetBuffer()[stream.Position++]);
    }

    static float ReadCustomFloat(MemoryStream stream, ReplayFloat floatSettings)
    {
        float retVal = 0;
        int bytesRequired = floatSettings.m_bytesRequired;
        if(bytesRequired == 1)
        {
            retVal = stream.GetBuffer()[stream.Position++];
        }
        else if(bytesRequired == 2)
        {
            retVal = (ushort)ReadShort(stream);
        }
        else
        {
            retVal = BitConverter.ToSingle(stream.GetBuffer(), (int)stream.Position);
            stream.Position += bytesRequired;
        }
        // Calculate true number
        retVal = retVal * floatSettings.m_accuracy + floatSettings.m_min;
        return retVal;
    }

    static float ReadCustomFloat(byte[] buffer, ReplayFloat floatSettings)
    {
        float retVal = 0;
        int bytesRequired = floatSettings.m_bytesRequired;
        if (bytesRequired == 1)
        {
            retVal = buffer[0];
        }
        else if (bytesRequired == 2)
        {
            retVal = BitConverter.ToUInt16(buffer, 0);
        }
        else
        {
            retVal = BitConverter.ToSingle(buffer, 0);
        }
        // Calculate true number
        retVal = retVal * floatSettings.m_accuracy + floatSettings.m_min;
        return retVal;
    }

    // Writes
    static void WriteTime(MemoryStream stream, float value)
    {
        stream.Write(BitConverter.GetBytes(SystemReplay.ConvertTime(value)), 0, LEN_TIME);
    }

    static void WriteTime(MemoryStream stream, ushort value)
    {
        stream.Write(BitConverter.GetBytes(value), 0, LEN_TIME);
    }

    static void WriteBool(MemoryStream stream, bool value)
    {
        stream.Write(BitConverter.GetBytes(value), 0, LEN_BOOL);
    }

    static void WriteInt(MemoryStream stream, int value)
    {
        stream.Write(BitConverter.GetBytes(value), 0, LEN_INT);
    }

    // NOTE: Converting to short as we don't need the Replay resolution beyond that of about 8cm
    // Range of Unity Unit is -10923f, +10923f which pretty much covers the 65k of short/ushort
    static void WritePos(MemoryStream stream, float value)
    {
        stream.Write(BitConverter.GetBytes(SystemReplay.ConvertPos(value)), 0, LEN_POS);
    }
    static void WritePos(MemoryStream stream, short value)
    {
        stream.Write(BitConverter.GetBytes(value), 0, LEN_POS);
    }

    static void WriteAngle(MemoryStream stream, ushort value)
    {
        stream.Write(BitConverter.GetBytes(value), 0, LEN_ANGLE);
    }

    static void WriteAngle(MemoryStream stream, float value)
    {
        stream.Write(BitConverter.GetBytes(SystemReplay.ConvertAngle(value)), 0, LEN_ANGLE);
    }

    static void WriteEvent(MemoryStream stream, byte value)
    {
        // Same as the 1-byte custom float: only the first byte of the short is written.
        stream.Write(BitConverter.GetBytes((short)value), 0, LEN_BYTE);
    }

    static void WriteCustomFloat(MemoryStream stream, ReplayFloat floatSettings, float value)
    {
        int bytesRequired = floatSettings.m_bytesRequired;
        // Stored as a step count from m_min, not as the raw value. This also holds for the 4-byte
        // case, which writes the step count as a float.
        value = floatSettings.m_accuracy > 0 ? (value - floatSettings.m_min) / floatSettings.m_accuracy : 0;
        if (bytesRequired == 1)
        {
            // GetBytes of a short yields two bytes, and only the first is written. On
            // little-endian platforms that byte is the low byte holding the value.
            stream.Write(BitConverter.GetBytes((short)(byte)Mathf.RoundToInt(value)), 0, bytesRequired);
        }
        else if (bytesRequired == 2)
        {
            stream.Write(BitConverter.GetBytes((ushort)Mathf.RoundToInt(value)), 0, bytesRequired);
        }
        else
        {
            stream.Write(BitConverter.GetBytes(value), 0, LEN_FLOAT);
        }
    }
    #endregion

    /// <summary>
    /// Shared by every instance; 4 bytes is the largest element (int, scale pair, 4-byte float).
    /// Contents are only valid until the next Playback call.
    /// </summary>
    private static byte[] buffer = new byte[4];
    private static byte[] buffer2 = new byte[4];

    // degrade to batch using existing data structures
    public void BatchProcess()
    {
        // Pools are never records, and if batched may corrupt batching
        m_recordMask = (eReplayDataMask)Utils.MaskUnsetAt((int)m_recordMask, (int)eReplayData.Pool);
        m_recordMask = (eReplayDataMask)Utils.MaskUnsetAt((int)m_recordMask, (int)eReplayData.Wave);
    }
}
