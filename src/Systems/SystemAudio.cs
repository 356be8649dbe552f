/*
 * Each play builds a child GameObject with its own AudioSource and tracks it as a SoundInstance in
 * m_playing. The instance stays there until Update sees it has stopped, or until a stop or a
 * finished fade releases it, which destroys the object. Each instance keeps its own volume, and
 * ApplyVolume multiplies that by its type's volume, so every tracked source follows a type-volume
 * change or a loaded save. Only the instance held in m_music counts as the current music, and
 * starting new music stops or fades the old one first.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays sound cues, music and dialog, each through its own AudioSource object under this system.
// Cues played by name are looked up in m_cues by their GameObject name.
// Volume per type (sound, music, dialog) scales every playing source of that type, and is kept in the save.
public class SystemAudio : SingletonAuto<SystemAudio>, ISaveable
{
	/// <summary>
	/// m_volume is the source's own level before the type volume; m_fadeTarget and m_fadeSpeed
	/// drive Update's fade, and a speed of 0 means no fade is running.
	/// </summary>
	class SoundInstance
	{
		public AudioSource m_source;
		public AudioCue m_cue;
		public AudioCue.eAudioType m_type;
		public Transform m_emitter;
		public float m_volume;
		public float m_fadeTarget;
		public float m_fadeSpeed;
		public bool m_stopOnFaded;
	}

	[SerializeField] private List<AudioCue> m_cues = new List<AudioCue>();
	/// <summary>
	/// Indexed by (int)eAudioType (Sound, Music, Dialog), in the same order as SAVE_KEYS.
	/// </summary>
	[SerializeField] private float[] m_volumes = new float[] { 1.0f, 1.0f, 1.0f };

	List<SoundInstance> m_playing = new List<SoundInstance>();
	SoundInstance m_music = null;
	/// <summary>
	/// Names already warned about, so each missing cue is logged once, not on every play.
	/// </summary>
	HashSet<string> m_missingCues = new HashSet<string>();

	static readonly string[] SAVE_KEYS = { "aud.snd", "aud.mus", "aud.dlg" };

	//
	// Playing cues
	//
	public static AudioSource Play(string cueName)
	{
		return Play(cueName, null);
	}

	public static AudioSource Play(string cueName, Transform emitter)
	{
		return m_instance == null ? null : Play(m_instance.FindCue(cueName), emitter);
	}

	public static AudioSource Play(AudioCue cue)
	{
		return Play(cue, null);
	}

	public static AudioSource Play(AudioCue cue, Transform emitter)
	{
		// A pitch of -1 means the cue's random pitch range is used, and time 0 starts the clip
		// from the beginning.
		return PlayCue(cue, emitter, 1.0f, -1.0f, 0.0f);
	}

	public static void Play(AudioCue cue, Transform emitter, ref List<AudioSource> sources)
	{
		AudioSource source = Play(cue, emitter);
		if (source != null)
		{
			// Only a source that actually started is added to the caller's list.
			sources.Add(source);
		}
	}

	public static AudioSource PlayFromTime(AudioCue cue, Transform emitter, float time)
	{
		return PlayCue(cue, emitter, 1.0f, -1.0f, time);
	}

	public static AudioSource PlayWithVolumePitch(AudioCue cue, Transform emitter, float volume, float pitch)
	{
		return PlayCue(cue, emitter, volume, pitch, 0.0f);
	}

	// A clip on its own is commentary: it plays as dialog
	public static AudioSource Play(AudioClip clip)
	{
		if (m_instance == null || clip == null)
		{
			return null;
		}
		// The clip plays once at full volume and pitch with no cue, so GetIsActiveMusic never
		// matches it.
		SoundInstance sound = m_instance.Create(clip, null, AudioCue.eAudioType.Dialog, null, 1.0f, 1.0f, 0.0f, false);
		return sound.m_source;
	}

	public static float GetCueVolume(AudioCue cue)
	{
		return cue != null ? cue.GetVolume() : 0.0f;
	}

	//
	// Music: one active track at a time
	//
	// Replaces the current music; volume < 0 plays at the cue's own volume
	public static AudioSource PlayMusic(AudioCue cue, float volume = -1.0f)
	{
		if (m_instance == null)
		{
			return null;
		}
		m_instance.StopMusic(0.0f);
		// The old music is cut at once. A null cue, or a cue with no clip, leaves m_music null, so
		// nothing plays.
		m_instance.m_music = m_instance.CreateFromCue(cue, null, volume >= 0.0f ? volume : GetCueVolume(cue), -1.0f, 0.0f, true, AudioCue.eAudioType.Music);
		return m_instance.m_music != null ? m_instance.m_music.m_source : null;
	}

	// Crossfades to another track, starting it where the current one is, so mixes of one song stay in time
	public static AudioSource PlayMusicSynced(AudioCue cue, float fadeTime, float volume)
	{
		if (m_instance == null)
		{
			return null;
		}
		AudioSource current = m_instance.GetActiveMusicSource();
		if (current == null)
		{
			return PlayMusic(cue, volume);
		}
		// Read before StopMusic clears m_music. For example, 42.5 s into the old track starts the
		// new one at 42.5 s, wrapped by its own length.
		float time = current.time;
		m_instance.StopMusic(fadeTime);
		// With a fade, the new track starts silent and Fade raises it to volume over fadeTime.
		// Meanwhile the old track fades to 0 and is released.
		SoundInstance music = m_instance.CreateFromCue(cue, null, fadeTime > 0.0f ? 0.0f : volume, -1.0f, time, true, AudioCue.eAudioType.Music);
		if (music != null && fadeTime > 0.0f)
		{
			m_instance.Fade(music, volume, fadeTime, false);
		}
		m_instance.m_music = music;
		return music != null ? music.m_source : null;
	}

	public AudioSource GetActiveMusicSource()
	{
		return m_music != null && m_music.m_source != null ? m_music.m_source : null;
	}

	public bool GetIsActiveMusic(AudioCue cue)
	{
		// Compares cue references, not names.
		return cue != null && GetActiveMusicSource() != null && m_music.m_cue == cue;
	}

	//
	// Stopping
	//
	public static void Stop(AudioSource source, float fadeTime = 0.0f)
	{
		if (m_instance == null || source == null)
		{
			return;
		}
		// A source this system did not create is only stopped. A tracked source fades out and is
		// then released, or is released at once when there is no fade.
		SoundInstance sound = m_instance.m_playing.Find(item => item.m_source == source);
		if (sound == null)
		{
			source.Stop();
		}
		else if (fadeTime > 0.0f)
		{
			m_instance.Fade(sound, 0.0f, fadeTime, true);
		}
		else
		{
			m_instance.Release(sound);
		}
	}

	public static void Stop(ref AudioSource source, float fadeTime = 0.0f)
	{
		Stop(source, fadeTime);
		// Clears the caller's reference, because a tracked source's object is destroyed on
		// release.
		source = null;
	}

	//
	// Volumes
	//
	public static float GetVolume(AudioCue.eAudioType type)
	{
		return m_instance != null ? m_instance.m_volumes[(int)type] : 1.0f;
	}

	public static void SetVolume(AudioCue.eAudioType type, float volume)
	{
		if (m_instance == null)
		{
			return;
		}
		// The new value is clamped to 0..1 and then applied to each tracked source immediately.
		m_instance.m_volumes[(int)type] = Mathf.Clamp01(volume);
		m_instance.m_playing.ForEach(item => m_instance.ApplyVolume(item));
	}

	// A source's own volume, before its type's volume is applied
	public static float GetVolume(AudioSource source)
	{
		if (source == null)
		{
			return 0.0f;
		}
		SoundInstance sound = m_instance != null ? m_instance.m_playing.Find(item => item.m_source == source) : null;
		return sound != null ? sound.m_volume : source.volume;
	}

	public static void SetVolume(AudioSource source, float volume)
	{
		if (source == null)
		{
			return;
		}
		SoundInstance sound = m_instance != null ? m_instance.m_playing.Find(item => item.m_source == source) : null;
		if (sound == null)
		{
			source.volume = volume;
			return;
		}
		sound.m_volume = volume;
		// Setting a volume cancels any running fade, so a fade that would have stopped the sound
		// no longer releases it.
		sound.m_fadeSpeed = 0.0f;
		m_instance.ApplyVolume(sound);
	}

	//
	// ISaveable
	//
	public void Sync(SaveHelper save)
	{
		for (int i = 0; i < SAVE_KEYS.Length; ++i)
		{
			// One ref call per type under its key; PostSync then pushes the loaded values onto the
			// sources already playing.
			save.Sync(SAVE_KEYS[i], ref m_volumes[i]);
		}
	}

	public void PostSync(bool saved)
	{
		m_playing.ForEach(item => ApplyVolume(item));
	}

	//
	// MonoBehaviour
	//
	void Awake()
	{
		SetSingleton();
	}

	void Start()
	{
		if (Systems.Save != null)
		{
			Systems.Save.RegisterSaveable(this);
		}
	}

	void OnDestroy()
	{
		if (Systems.Save != null)
		{
			Systems.Save.UnregisterSaveable(this);
		}
	}

	void Update()
	{
		// Unscaled: music and fades carry on while the game is paused
		float deltaTime = Time.unscaledDeltaTime;
		// Walks backwards because Release removes entries from m_playing inside the loop.
		for (int i = m_playing.Count - 1; i >= 0; --i)
		{
			SoundInstance sound = m_playing[i];
			// Finished one-shots and sources destroyed elsewhere are released here. A source
			// paused elsewhere also reports isPlaying false and is released too.
			if (sound.m_source == null || !sound.m_source.isPlaying)
			{
				Release(sound);
				continue;
			}
			if (sound.m_emitter != null)
			{
				// Follows the emitter each frame; once the emitter is destroyed, the sound stays
				// where it last was.
				sound.m_source.transform.position = sound.m_emitter.position;
			}
			if (sound.m_fadeSpeed > 0.0f)
			{
				// For example, a fade from 1 to 0 over 2 s has a speed of 0.5, so at 60 fps the
				// volume drops by about 0.0083 per frame.
				sound.m_volume = Mathf.MoveTowards(sound.m_volume, sound.m_fadeTarget, sound.m_fadeSpeed * deltaTime);
				ApplyVolume(sound);
				// Exact equality holds because MoveTowards returns the target itself once it is
				// within one step.
				if (sound.m_volume == sound.m_fadeTarget)
				{
					sound.m_fadeSpeed = 0.0f;
					if (sound.m_stopOnFaded)
					{
						Release(sound);
					}
				}
			}
		}
	}

	//
	// Private
	//
	static AudioSource PlayCue(AudioCue cue, Transform emitter, float volume, float pitch, float time)
	{
		if (m_instance == null || cue == null)
		{
			return null;
		}
		// The caller's volume multiplies the cue's: 0.5 with a cue volume of 0.8 gives 0.4, before
		// the type volume is applied.
		SoundInstance sound = m_instance.CreateFromCue(cue, emitter, volume * cue.GetVolume(), pitch, time, cue.GetLoop(), cue.GetAudioType());
		return sound != null ? sound.m_source : null;
	}

	AudioCue FindCue(string cueName)
	{
		// Matches the cue's GameObject name exactly.
		AudioCue cue = m_cues.Find(item => item != null && item.name == cueName);
		if (cue == null && m_missingCues.Add(cueName))
		{
			Debug.LogWarning("SystemAudio: no cue named " + cueName);
		}
		return cue;
	}

	SoundInstance CreateFromCue(AudioCue cue, Transform emitter, float volume, float pitch, float time, bool loop, AudioCue.eAudioType type)
	{
		AudioCue.ClipData clipData = cue != null ? cue.GetClip() : null;
		if (clipData == null || clipData.m_sound == null)
		{
			return null;
		}
		// A negative pitch means a random one is taken from the cue's range.
		return Create(clipData.m_sound, cue, type, emitter, volume, pitch >= 0.0f ? pitch : cue.GetPitch(), time, loop);
	}

	SoundInstance Create(AudioClip clip, AudioCue cue, AudioCue.eAudioType type, Transform emitter, float volume, float pitch, float time, bool loop)
	{
		// Named after its clip: the commentator reads the reply number at the end of the playing clip's name
		GameObject go = new GameObject(clip.name);
		// With no emitter, the object sits at this system's position, because its local position
		// stays at zero.
		go.transform.SetParent(transform, false);
		if (emitter != null)
		{
			go.transform.position = emitter.position;
		}

		SoundInstance sound = new SoundInstance();
		sound.m_source = go.AddComponent<AudioSource>();
		sound.m_cue = cue;
		sound.m_type = type;
		sound.m_emitter = emitter;
		sound.m_volume = volume;
		sound.m_source.clip = clip;
		sound.m_source.loop = loop;
		sound.m_source.pitch = pitch;
		ApplyVolume(sound);
		sound.m_source.Play();
		// The seek happens after Play and wraps by the clip length: 130 s into a 60 s clip starts
		// at 10 s.
		if (time > 0.0f && clip.length > 0.0f)
		{
			sound.m_source.time = time % clip.length;
		}
		m_playing.Add(sound);
		return sound;
	}

	void ApplyVolume(SoundInstance sound)
	{
		if (sound.m_source != null)
		{
			sound.m_source.volume = sound.m_volume * m_volumes[(int)sound.m_type];
		}
	}

	void Fade(SoundInstance sound, float target, float time, bool stopOnFaded)
	{
		sound.m_fadeTarget = target;
		// Speed is volume per second, and callers pass a time above 0. The floor keeps a fade
		// already at its target moving, so it still finishes and, if asked, releases the sound.
		sound.m_fadeSpeed = Mathf.Max(Mathf.Abs(sound.m_volume - target) / time, 0.0001f);
		sound.m_stopOnFaded = stopOnFaded;
	}

	void StopMusic(float fadeTime)
	{
		if (m_music == null)
		{
			return;
		}
		if (fadeTime > 0.0f && m_music.m_source != null)
		{
			Fade(m_music, 0.0f, fadeTime, true);
		}
		else
		{
			Release(m_music);
		}
		// Cleared even while the old track fades out, so it is no longer the active music; Update
		// releases it when its fade ends.
		m_music = null;
	}

	void Release(SoundInstance sound)
	{
		m_playing.Remove(sound);
		if (m_music == sound)
		{
			// Keeps m_music from pointing at a destroyed source when music ends by itself or is
			// stopped through Stop.
			m_music = null;
		}
		if (sound.m_source != null)
		{
			sound.m_source.Stop();
			Destroy(sound.m_source.gameObject);
		}
	}
}
