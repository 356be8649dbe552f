/*
 * Plays particle bursts and looping sounds when this object's 2D collider hits or rubs against
 * others, choosing one configured effect per contact by speed and layer. Collision callbacks pick
 * the effect, turn the relative speed into a 0–1 ratio within that effect's speed range, aim its
 * emitter at a contact point and emit particles. The ratio is also cached per effect, so the next
 * FixedUpdate can fade that effect's sound loop in or out before clearing it to zero. Per-effect
 * and global timers are advanced in FixedUpdate and reset on each play, and they throttle repeats.
 * While a replay is active, live collisions are ignored and recorded ratios and events drive
 * spawning instead.
 */
using System;
using UnityEngine;

public class CollisionEffect : MonoBehaviour
{
    /// <summary>
    /// Seconds for a loop to rise from silence to the effect's maximum volume; each step adds
    /// maxVolume * fixedDeltaTime / this, so a 0.02 s step adds about 13% of max.
    /// </summary>
    static readonly float SOUND_FADE_IN_TIME = 0.15f;
    /// <summary>
    /// Seconds for a full-volume loop to fade out once contacts stop; a 0.02 s step removes about
    /// 6.7% of max.
    /// </summary>
    static readonly float SOUND_FADE_OUT_TIME = 0.3f;

    /// <summary>
    /// Order matters: code tests spawnMode &gt;= UseCollisionVelocity, so both velocity modes must
    /// stay last, and any value added after them would be treated as a velocity mode.
    /// </summary>
    private enum eSpawnMode
    {
        None,
        FaceCollisionNormal,
        FaceCollisionDirection,
        UseCollisionVelocity,
        UseCollisionVelocityReflect,
    }

    /// <summary>
    /// One selectable effect: which contacts can trigger it (layer mask, minimum speed, stay
    /// contacts), how its particles are emitted, and its optional sound loop; the hidden fields
    /// hold runtime state.
    /// </summary>
    [System.Serializable]
    private class EffectData
    {
        /// <summary>
        /// Must be assigned, because Start and Spawn use it directly.
        /// </summary>
        public ParticleSystem m_emitter = null;
        /// <summary>
        /// When set, Start skips the Replayable lookup for this effect; each live play moves and
        /// shows this emitter, and FixedUpdate hides it again once the effect's repeat delay has
        /// passed.
        /// </summary>
        [HideInInspector]
        [Tooltip("When alternate emitter is used during replay")]
        public ParticleSystem m_replayEmitter = null;
        /// <summary>
        /// -1 sets every bit, so by default contacts with any layer qualify.
        /// </summary>
        public LayerMask m_layerMask = -1;
        /// <summary>
        /// If false, only enter contacts can choose this effect; during replay, only effects with
        /// this set are re-spawned from the recorded ratio in FixedUpdate.
        /// </summary>
        public bool m_onStay = false;
        [Tooltip("How the particle's rotation/speed is effected by the collision velocity")]
        public eSpawnMode m_spawnMode = eSpawnMode.None;
        [Tooltip("How much to rotate towards the normal of collision")]
        public float m_particleRotateTowardNormal = 0f;
        /// <summary>
        /// Speed must be strictly above Min to select the effect; the ratio is (speed − Min)/(Max −
        /// Min), clamped to 0–1, so 25.75 with the default 1–100 gives 0.25.
        /// </summary>
        [Tooltip("Speed of collision before effect triggers, other values lerp between these min/max speed")]
        public MinMaxRange m_speedRange = new MinMaxRange(1, 100);
        /// <summary>
        /// GetRepeatDelay returns 0 when the lerped frequency is 0 or less, so the default only
        /// requires the per-effect timer to be above zero.
        /// </summary>
        [Tooltip("How often to repeat effects per second. 0 = disabled")]
        public MinMaxRange m_frequency = new MinMaxRange(0f);
        [Tooltip("How much variation in the frequency")]
        [Range(0, 1)]
        public float m_frequencyVar = 0.2f;
        /// <summary>
        /// Starts at 0, so repeat delays are 0 until the first Spawn rerolls this into the range [1
        /// − m_frequencyVar, 1].
        /// </summary>
        private float m_repeatDelayMultiplier = 0f;

        /// <summary>
        /// Spawn rounds the lerped count and never emits fewer than 1; in non-velocity modes, a Min
        /// of 0 makes Spawn call Play instead of Emit.
        /// </summary>
        [Tooltip("How many particle to spawn (lerped with velocity)")]
        public MinMaxRange m_numParticles = new MinMaxRange(1f);
        /// <summary>
        /// Each particle's speed is scaled by a random factor in [1 − this, 1].
        /// </summary>
        [Tooltip("How much random variation in particle speed")]
        [Range(0, 1)]
        public float m_particleSpeedVar = 0f;

        [Header("UseCollisionVelocity mode only")]
        [Tooltip("Particle speed mapped to Speed Range")]
        public MinMaxRange m_particleSpeed = new MinMaxRange(1, 100);
        /// <summary>
        /// Applied only when Min is above 0; otherwise the emitter's own start lifetime is kept.
        /// </summary>
        [Tooltip("Lifetime mapped to Speed Range")]
        public MinMaxRange m_particleLifetime = new MinMaxRange(0f);

        [Header("Audio")]
        public AudioCue m_soundLoop = null;
        /// <summary>
        /// The lerped volume is multiplied by the cue's volume and clamped to 0–1; pitch is lerped
        /// straight from the ratio.
        /// </summary>
        [Tooltip("Volume mapped to Speed Range")]
        public MinMaxRange m_soundVolume = new MinMaxRange(0f, 1f);
        [Tooltip("Pitch mapped to Speed Range")]
        public MinMaxRange m_soundPitch = new MinMaxRange(1f, 1f);
        /// <summary>
        /// When set, the loop only plays if FindTeam returned 0 for this object.
        /// </summary>
        public bool m_soundOnlyTeamA = false;

        /// <summary>
        /// Found on the emitter in Start, and not looked up when a replay emitter is set; it
        /// carries the ratio and effect index into replays.
        /// </summary>
        [HideInInspector]
        public Replayable m_replayable = null;
        [HideInInspector]
        public AudioSource m_audioSource = null;
        /// <summary>
        /// Set by OnColliding and cleared at the end of every FixedUpdate, so a loop keeps sounding
        /// only while contacts keep arriving every physics step.
        /// </summary>
        [HideInInspector]
        public float m_ratioCached = 0f;
        /// <summary>
        /// Playback position of the loop at the moment it fades out and is stopped.
        /// </summary>
        [HideInInspector]
        public float m_soundTime = 0f;
        /// <summary>
        /// Seconds between repeats at this ratio: a frequency lerped to 4 per second with a
        /// multiplier of 0.9 gives 0.25 × 0.9 = 0.225 s.
        /// </summary>
        public float GetRepeatDelay(float ratio)
        {
            float frequency = m_frequency.Lerp(ratio);
            if (frequency <= 0f)
            {
                return 0f;
            }
            return (1f / frequency) * m_repeatDelayMultiplier;
        }

        /// <summary>
        /// Called after every Spawn, so each wait before the next repeat varies.
        /// </summary>
        public void RefreshDelayVariation()
        {
            m_repeatDelayMultiplier = 1f - (UnityEngine.Random.value * m_frequencyVar);
        }
    }

    /// <summary>
    /// When several entries match a contact, the one with the highest speedRange.Min wins, and ties
    /// keep the earlier entry, so the thresholds act as tiers.
    /// </summary>
    [SerializeField] EffectData[] m_effectData = null;
    /// <summary>
    /// Minimum gap between plays of any effect, measured by m_timeSincePlayed.
    /// </summary>
    [SerializeField] float m_minRepeatTime = 0f;
    [SerializeField] bool m_debugPrintVelocity = false;
    [SerializeField] bool m_useGroundColor = false;

    /// <summary>
    /// Stays -1 when no TeamId exists on this object or its parents.
    /// </summary>
    private int m_team= -1;

    /// <summary>
    /// Seconds since each effect last played, indexed in step with m_effectData; allocated in Start
    /// before any collision can index it.
    /// </summary>
    private float[] m_timesSincePlayed = null;
    private float m_timeSincePlayed = 0f;
    /// <summary>
    /// Tells FixedUpdate whether the replay setup has already run, so it runs only on the first
    /// step of each replay.
    /// </summary>
    private bool m_replaying = false;
 

    void Start()
    {
        // Velocity logging is forced off outside debug builds, whatever the inspector says.
        if (!Debug.isDebugBuild)
        {
            m_debugPrintVelocity = false;
        }

        m_timesSincePlayed = new float[m_effectData.Length];

        foreach (EffectData effect in m_effectData)
        {
            // The arena's ground colour overrides the start colour of both emitters.
            if(m_useGroundColor)
            {
                ParticleSystem.MainModule particleMain = effect.m_emitter.main;
                particleMain.startColor = Systems.Match.GetArena().m_groundColor;
            }

            // Effects with a replay emitter turn its emission on and skip the Replayable lookup,
            // so their m_replayable stays null and they receive no replay events.
            if (effect.m_replayEmitter != null)
            {
                if (m_useGroundColor)
                {
                    ParticleSystem.MainModule particleMain = effect.m_replayEmitter.main;
                    particleMain.startColor = Systems.Match.GetArena().m_groundColor;
                }
                ParticleSystem.EmissionModule emission = effect.m_replayEmitter.emission;
                emission.enabled = true;
                continue;
            }

            effect.m_replayable = effect.m_emitter.GetComponent<Replayable>();
            if (effect.m_replayable)
            {
                // Recorded events then call OnReplayEvent with the effect index passed to
                // RecordEvent.
                effect.m_replayable.CallbackReplayEvent += OnReplayEvent;
            }
        }

        m_team = TeamId.FindTeam(gameObject);
    }

    void OnDisable()
    {
        // Stops loops so they do not keep playing while the component is inactive.
        StopSounds();
    }

    void OnDestroy()
    {
        StopSounds();
    }

    void StopSounds()
    {
        foreach (EffectData effect in m_effectData)
        {
            if (effect.m_audioSource != null)
            {
                SystemAudio.Stop(ref effect.m_audioSource);
            }
        }
    }

    void FixedUpdate()
    {
        // While a replay is active this branch returns early, so the timers, the sound fades and
        // the clearing of m_ratioCached all pause.
        if (SystemGame.GetReplayActive())
        {
            // On the first replay step only: stop all loops, then turn on replay emitters'
            // emission with play-on-awake off.
            if (!m_replaying)
            {
                m_replaying = true;
                StopSounds();

                foreach (EffectData effect in m_effectData)
                {
                    if (effect.m_replayEmitter != null)
                    {
                        ParticleSystem.EmissionModule emission = effect.m_replayEmitter.emission;
                        emission.enabled = true;
                        ParticleSystem.MainModule particleMain = effect.m_replayEmitter.main;
                        particleMain.playOnAwake = false;
                    }
                }
            }

            foreach (EffectData effect in m_effectData)
            {
                // Stay effects keep spawning from the recorded ratio; the repeat delay is divided
                // by playback speed, so a 0.2 s delay at double speed becomes 0.1 s.
                if (effect.m_replayable != null && effect.m_onStay)
                {
                    float ratio = effect.m_replayable.GetCustomFloat();
                    if (ratio > 0f && SystemReplay.GetPlaybackSpeed() > 0f)
                    {
                        float repeatDelay = effect.GetRepeatDelay(ratio) / SystemReplay.GetPlaybackSpeed();
                        if (repeatDelay > 0f && Systems.Time.TimePassedFixed(repeatDelay))
                        {
                            Spawn(effect, ratio);
                        }
                    }
                    else if (ratio <= 0f && SystemReplay.GetPlaybackSpeed() <= 0f)
                    {
                        // Runs only when both values are zero or less; a positive ratio with
                        // non-positive speed leaves the existing particles in place.
                        effect.m_emitter.Stop();
                        effect.m_emitter.Clear();
                    }
                }
            }
            return;
        }
        // Reset so the next replay repeats the one-time setup.
        m_replaying = false;

        for (int i = 0; i < m_effectData.Length; ++i)
        {
            EffectData effect = m_effectData[i];
            // Once the effect's zero-ratio repeat delay and the global minimum have both elapsed,
            // the replay emitter is hidden and the recorded ratio is reset to 0.
            if (effect.m_replayEmitter != null || effect.m_replayable != null)
            {
                if (m_timesSincePlayed[i] > effect.GetRepeatDelay(0f) && 
                    m_timeSincePlayed > m_minRepeatTime)
                {
                    if (effect.m_replayEmitter != null)
                    {
                        effect.m_replayEmitter.gameObject.SetActive(false);
                    }
                    if (effect.m_replayable != null)
                    {
                        effect.m_replayable.SetCustomFloat(0f);
                    }
                }
            }

            m_timesSincePlayed[i] += Time.fixedDeltaTime;
        }
        m_timeSincePlayed += Time.fixedDeltaTime;

        for (int i = 0; i < m_effectData.Length; ++i)
        {
            EffectData effect = m_effectData[i];
            // Team-A-only loops are skipped entirely on other teams, and so are never started or
            // faded.
            if (effect.m_soundLoop != null && 
                (!effect.m_soundOnlyTeamA || m_team == 0))
            {
                float cueVolume = SystemAudio.GetCueVolume(effect.m_soundLoop);
                float targetVolume = Mathf.Clamp01(effect.m_soundVolume.Lerp(effect.m_ratioCached) * cueVolume);
                // Fade steps are sized from the maximum volume, not the target: with max 1 and
                // target 0.5, the target is reached in about half of SOUND_FADE_IN_TIME.
                float maxVolume = effect.m_soundVolume.Max * cueVolume;

                // Fade sound in
                if (targetVolume > 0.001f && effect.m_ratioCached > 0f)
                {
                    if (effect.m_audioSource == null)
                    {
                        // The loop starts at a random point within its clip's length.
                        effect.m_audioSource = SystemAudio.PlayFromTime(
                            effect.m_soundLoop,
                            transform,
                            effect.m_soundLoop.GetClip().m_sound.length * UnityEngine.Random.value);
                    }

                    float volume = SystemAudio.GetVolume(effect.m_audioSource) + ((maxVolume * (Time.fixedDeltaTime / SOUND_FADE_IN_TIME)));
                    // Capping at the target also drops the volume at once if the target fell below
                    // the current level.
                    volume = Mathf.Min(targetVolume, volume);
                    SystemAudio.SetVolume(effect.m_audioSource, volume);

                    if (effect.m_audioSource != null)
                    {
                        effect.m_audioSource.pitch = effect.m_soundPitch.Lerp(effect.m_ratioCached);
                    }
                }
                // Stop sound
                else if (effect.m_audioSource != null)
                {
                    float volume = Mathf.Max(0f, SystemAudio.GetVolume(effect.m_audioSource) - (maxVolume * (Time.fixedDeltaTime / SOUND_FADE_OUT_TIME)));
                    SystemAudio.SetVolume(effect.m_audioSource, volume);

                    // Below this threshold the source is stopped, so the next contact starts a new
                    // loop.
                    if (SystemAudio.GetVolume(effect.m_audioSource) <= 0.001f)
                    {
                        effect.m_soundTime = effect.m_audioSource.time;
                        SystemAudio.Stop(ref effect.m_audioSource);
                    }
                }
            }

            // Cleared every step, so a collision callback must set it again for the sound to
            // continue.
            effect.m_ratioCached = 0f;
        }
    }

    /// <summary>
    /// Picks the matching effect with the highest minimum speed and caches its ratio for the sound.
    /// It plays the effect's particles only if both the global and the per-effect repeat delays
    /// have elapsed, and records replay data.
    /// </summary>
    private void OnColliding(Collision2D coll, bool onStay)
    {
        if (SystemGame.GetReplayActive())
        {
            return;
        }
        
        // While this gate holds, no ratio is cached, so sound loops fade as if there were no
        // contact.
        if (m_timeSincePlayed < m_minRepeatTime)
        {
            return;
        }

        float velocity = coll.relativeVelocity.magnitude;

        // Find effect to play based on velocity
        EffectData toPlay = null;
        int toPlayIndex = -1;
        for (int i = 0; i < m_effectData.Length; ++i)
        {
            // An enter contact can pick any effect, but a stay contact only picks effects with
            // m_onStay set.
            if (velocity > m_effectData[i].m_speedRange.Min &&
                (m_effectData[i].m_onStay || !onStay) &&
                BitMask.IsSet(m_effectData[i].m_layerMask.value, coll.gameObject.layer))
            {
                if (toPlay == null || m_effectData[i].m_speedRange.Min > toPlay.m_speedRange.Min)
                {
                    toPlayIndex = i;
                    toPlay = m_effectData[i];
                }
            }
        }

        float ratio = 0f;
        if (toPlay != null)
        {
            // For example, speed 50 with a range of 10–90 gives 0.5.
            ratio = Mathf.Clamp01((velocity - toPlay.m_speedRange.Min) / (toPlay.m_speedRange.Max - toPlay.m_speedRange.Min));
            // Cached even when the repeat delay blocks the particles, so the sound follows every
            // contact.
            toPlay.m_ratioCached = ratio;
        }

        // If it's time to play it, play it!
        if (toPlay != null && m_timesSincePlayed[toPlayIndex] > toPlay.GetRepeatDelay(ratio))
        {
            if (m_debugPrintVelocity) Debug.Log("Velocity Change: " + velocity);
            // One contact is chosen at random when the collision has several.
            ContactPoint2D contact = coll.contacts[UnityEngine.Random.Range(0, coll.contacts.Length)];

            toPlay.m_emitter.transform.position = contact.point;
            float angle = 0f;
            float angleZ = 0f;
            if (toPlay.m_spawnMode >= eSpawnMode.UseCollisionVelocity) // Use collision
            {
                // Particles head opposite the relative velocity; the reflect mode mirrors that
                // direction about the contact normal using v − 2(v·n)n.
                Vector2 normal = -coll.relativeVelocity.normalized;
                if (toPlay.m_spawnMode == eSpawnMode.UseCollisionVelocityReflect)
                {
                    float dot = Vector2.Dot(contact.normal, normal);
                    normal -= contact.normal * dot * 2f;

                }
                angleZ = Utils.GetDirectionAngle(normal);
                angleZ += angle;
                // Turns the angle at most m_particleRotateTowardNormal degrees toward the normal's
                // angle: a direction of 90°, a normal of 0° and a value of 30 give 60°.
                angleZ = Mathf.MoveTowardsAngle(angleZ, contact.normal.GetDirectionAngle(), toPlay.m_particleRotateTowardNormal);
                // This fixed Euler mapping aims the emitter's forward axis along angleZ, and Spawn
                // uses that rotation for particle velocities.
                toPlay.m_emitter.transform.eulerAngles = new Vector3(180f + angleZ, -90f, -90);

                Spawn(toPlay, ratio);
            }
            else 
            {
                // Same aiming as the velocity modes, but Spawn then emits without speed-driven
                // velocities.
                if (toPlay.m_spawnMode == eSpawnMode.FaceCollisionDirection)
                {
                    angleZ = Utils.GetDirectionAngle(-coll.relativeVelocity.normalized);
                    angleZ += angle;
                    angleZ = Mathf.MoveTowardsAngle(angleZ, contact.normal.GetDirectionAngle(), toPlay.m_particleRotateTowardNormal);
                    toPlay.m_emitter.transform.eulerAngles = new Vector3(180f + angleZ, -90f, -90);
                }
                else if (toPlay.m_spawnMode == eSpawnMode.FaceCollisionNormal)
                {
                    angleZ = Utils.GetDirectionAngle(contact.normal);
                    angleZ += angle;
                }
                // Applied in every non-velocity mode; in None mode angleZ stays 0.
                toPlay.m_emitter.transform.eulerAngles = new Vector3(180f + angleZ, -90f, -90);
                Spawn(toPlay, ratio);
            }

            // Stores the ratio and the effect index, which OnReplayEvent reads back; the byte cast
            // limits the index to 0–255.
            if (toPlay.m_replayable != null)
            {
                toPlay.m_replayable.SetCustomFloat(ratio);
                toPlay.m_replayable.RecordEvent((byte)toPlayIndex);
            }
            if (toPlay.m_replayEmitter != null)
            {
                toPlay.m_replayEmitter.transform.position = toPlay.m_emitter.transform.position;
                // The replay emitter is only rotated about Z, unlike the main emitter's mapping.
                toPlay.m_replayEmitter.transform.eulerAngles = new Vector3(0f, 0f, 180f + angleZ);
                toPlay.m_replayEmitter.gameObject.SetActive(true);
            }

            // Both the global timer and this effect's timer restart from zero.
            m_timeSincePlayed = 0;
            m_timesSincePlayed[toPlayIndex] = 0;
        }
    }

    /// <summary>
    /// Emits one play's particles, with the count lerped from the ratio and never below 1, then
    /// rerolls the repeat-delay variation; numParticles of 2–10 at ratio 0.25 emits 4.
    /// </summary>
    private void Spawn(EffectData toPlay, float ratio)
    {
        int numParticlesToPlay = Mathf.Max(1, Mathf.RoundToInt(Mathf.Lerp(toPlay.m_numParticles.Min, toPlay.m_numParticles.Max, ratio)));
        if (toPlay.m_spawnMode >= eSpawnMode.UseCollisionVelocity)
        {
            // Velocity modes emit each particle separately, along the emitter's forward axis, at
            // the lerped speed times its own random variation.
            float particleSpeed = toPlay.m_particleSpeed.Lerp(ratio);

            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
            // A lifetime Min of 0 or less leaves the emitter's own start lifetime in place.
            if (toPlay.m_particleLifetime.Min > 0f)
            {
                emitParams.startLifetime = toPlay.m_particleLifetime.Lerp(ratio);
            }

            for (int i = 0; i < numParticlesToPlay; ++i)
            {
                float speed = particleSpeed * (1f - (UnityEngine.Random.value * toPlay.m_particleSpeedVar));
                emitParams.velocity = toPlay.m_emitter.transform.rotation * (Vector3.forward * speed);
                toPlay.m_emitter.Emit(emitParams, 1);
            }
        }
        else if (toPlay.m_numParticles.Min > 0)
        {
            toPlay.m_emitter.Emit(numParticlesToPlay);
        }
        else
        {
            toPlay.m_emitter.Play();
        }
        toPlay.RefreshDelayVariation();
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        OnColliding(coll, false);
    }

    void OnCollisionStay2D(Collision2D coll)
    {
        OnColliding(coll, true);
    }

    /// <summary>
    /// Replays a recorded live play: the event id is the effect index stored by OnColliding, ids
    /// past the end are ignored, and the ratio comes from the effect's Replayable.
    /// </summary>
    void OnReplayEvent(int eventId)
    {
        if (eventId < m_effectData.Length)
        {
            EffectData effect = m_effectData[eventId];

            float ratio = effect.m_replayable.GetCustomFloat();
            Spawn(effect, ratio);
        }
    }
}
