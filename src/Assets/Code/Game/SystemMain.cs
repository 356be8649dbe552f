/*
 * Persistent root object that spawns the other game systems at startup, keeps the saved options,
 * and drives title and in-match music. Awake keeps one instance alive across scenes and
 * instantiates each configured system prefab under it. Start registers it with the save system and
 * then loads, which pushes stored values into OptionsData through Sync. PlayMusicGame picks a
 * track from a shuffled index, and the two crossfade methods later reuse that index to move
 * between the track's quiet and full mixes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

public class SystemMain : Singleton<SystemMain>, ISaveable
{
	#region Data
	/// <summary>
	/// Options saved through Sync; the match code reads the mode and limits from here when this
	/// client owns the room.
	/// </summary>
	[Serializable]
	public class OptionsData
	{
		[SerializeField]
		private eMatchMode m_matchMode;
		[SerializeField]
		private bool m_exhibitionMode;
		[SerializeField]
		private eReplayGifType m_gifRecordingType = eReplayGifType.Small;
		[SerializeField]
		private int m_matchTimeLimit = -1;
		[SerializeField]
		private int m_matchGoalLimit = -1;
		[SerializeField]
		private CloudRegionCode m_preferredRegion = CloudRegionCode.none;

		public eReplayGifType GifRecordingType { get { return m_gifRecordingType; } set { m_gifRecordingType = value; } }
		public eMatchMode MatchMode { get { return m_matchMode; } set { m_matchMode = value; } }
		public int MatchModeTimeLimit { get { return m_matchTimeLimit; } set { m_matchTimeLimit = value; } }
		public int MatchModeGoalLimit { get { return m_matchGoalLimit; } set { m_matchGoalLimit = value; } }
		/// <summary>
		/// The number that goes with the current mode: the time limit for Timed, otherwise the goal
		/// limit, e.g. Timed with limits 5 and 3 gives 5.
		/// </summary>
		public int MatchModeValue { get { return m_matchMode == eMatchMode.Timed ? m_matchTimeLimit : m_matchGoalLimit; } }
		public CloudRegionCode PreferredRegion { get { return m_preferredRegion; } set { m_preferredRegion = value; } }
		/// <summary>
		/// False whenever the network system is online, whatever the stored flag says;
		/// GetExhibitionModeFlag returns the stored flag itself.
		/// </summary>
		public bool ExhibitionMode { get { return Systems.Net.IsOnline ? false : m_exhibitionMode; } }


		public bool GetExhibitionModeFlag()
		{
			return m_exhibitionMode;
		}

		public void SetExhibitionModeFlag(bool enabled)
		{
			m_exhibitionMode = enabled;
		}

		/// <summary>
		/// Each value is passed by reference under its own key and assigned back afterwards, so a
		/// load can replace it. Enums and the property go through the int temp because a property
		/// can't be passed by ref.
		/// </summary>
		public void Sync(SaveHelper save)
		{
			int val =(int)GifRecordingType;

			save.Sync("opt.gif", ref val);

			GifRecordingType = (eReplayGifType)val;

			val = (int)m_matchMode;
			save.Sync("opt.mm", ref val);
			m_matchMode = (eMatchMode)val;

			val = (int)m_preferredRegion;
			save.Sync("opt.pr", ref val);
			m_preferredRegion = (CloudRegionCode)val;

			save.Sync("opt.tl", ref m_matchTimeLimit);
			save.Sync("opt.gl", ref m_matchGoalLimit);
			save.Sync("opt.ex", ref m_exhibitionMode);
		}
	}
	#endregion

	/// <summary>
	/// Prefabs cloned once in OnStartGame as children of this object.
	/// </summary>
	[SerializeField]
	[ReorderableArray]
	List<Component> m_systems;
	/// <summary>
	/// Scene names that GetIsGameScene accepts in addition to every arena scene.
	/// </summary>
	[SerializeField]
	List<string> m_gameScenes;

	bool m_testingGameScene = false;
	bool m_shownFolderOnDefocus = false;
	string m_showFolderOnDefocus;
	bool m_seenSplash = false;
	/// <summary>
	/// Cue last started by PlayTitleMusic or PlayMusicGame; the crossfades check it to confirm game
	/// music is current.
	/// </summary>
	AudioCue m_currMusic = null;
	ShuffledIndex m_gameMusicIndex;

	[SerializeField]
	OptionsData m_optionsData = new OptionsData();
	/// <summary>
	/// One index per key, created on first request and shared by every caller that passes the same
	/// key.
	/// </summary>
	Dictionary<string, WeightedShuffledIndex> m_sharedShuffledIndexes = new Dictionary<string, WeightedShuffledIndex>();


	public static bool GetTestingGameScene()
	{
		return m_instance.m_testingGameScene;
	}
	
	/// <summary>
	/// True when the active scene's name is in m_gameScenes or matches any arena's scene name;
	/// false before an instance exists.
	/// </summary>
	public static bool GetIsGameScene()
	{
		if (m_instance == null)
			return false;

		string sceneName = SceneManager.GetActiveScene().name;
		return m_instance.m_gameScenes.Exists(item => item == sceneName) || Constants.Get.m_arenas.Exists(item => item.m_sceneName == sceneName);
	}

	public WeightedShuffledIndex GetShuffledIndex(string source)
	{
		if (!m_sharedShuffledIndexes.ContainsKey(source))
		{
			m_sharedShuffledIndexes.Add(source, new WeightedShuffledIndex());
		}
		return m_sharedShuffledIndexes[source];
	}

	public OptionsData GetOptionsData()
	{
		return m_optionsData;
	}

	public void ShowFolderOnDefocus(string folder)
	{
		m_showFolderOnDefocus = folder;
	}

	public bool GetSeenSplash()
	{
		return m_seenSplash;
	}

	public void OnSeenSplash()
	{
		m_seenSplash = true;
	}

	/// <summary>
	/// With nothing recorded, the title plays at its default volume; if other music is current, a
	/// scratch sound plays and the title starts at 0.2; if the title is already current, nothing
	/// restarts.
	/// </summary>
	public void PlayTitleMusic()
	{
		if (m_currMusic != null)
		{
			if (m_currMusic != Constants.Get.m_musicTitle)
			{
				SystemAudio.Play(Constants.Get.m_soundMusicScratch);
				SystemAudio.PlayMusic(Constants.Get.m_musicTitle, volume: 0.2f);
			}
		}
		else
		{
			SystemAudio.PlayMusic(Constants.Get.m_musicTitle);
		}

		m_currMusic = Constants.Get.m_musicTitle;
	}

	/// <summary>
	/// Advances the shuffled index and prefers the quiet mix, falling back to the full mix. The 0.2
	/// passed to PlayMusic is then replaced on the active source by the cue volume times the quiet
	/// multiplier.
	/// </summary>
	public void PlayMusicGame()
	{
		int gameMusicIndex = m_gameMusicIndex.Next();
		var cue = Constants.Get.m_musicGame[gameMusicIndex].m_quietMix;
		if (cue == null)
		{
			cue = Constants.Get.m_musicGame[gameMusicIndex].m_fullMix;
		}

		SystemAudio.Play(Constants.Get.m_soundMusicScratch);
		SystemAudio.PlayMusic(cue, volume: 0.2f);
		SystemAudio.SetVolume(Systems.Audio.GetActiveMusicSource(), SystemAudio.GetCueVolume(cue) * Constants.Get.m_gameMusicVolQuiet);

		m_currMusic = cue;
	}

	/// <summary>
	/// Converts the shuffled index to int instead of calling Next, so it works on the track
	/// PlayMusicGame chose. With a quiet mix it switches in sync to the full mix at the loud level;
	/// without one it fades the full mix up. m_currMusic is left as it was, which is why the check
	/// accepts either mix.
	/// </summary>
	public void MusicCrossfadeUp(float overTime = 1.0f)
	{
		int gameMusicIndex = m_gameMusicIndex;
		var music = Constants.Get.m_musicGame[gameMusicIndex];
		if (m_currMusic != music.m_fullMix && m_currMusic != music.m_quietMix)
		{
			Debug.LogWarning("Attempted crossfade down, but game music isn't playing");
			return;
		}

		bool hasQuietTrack = music.m_quietMix != null;

		if (hasQuietTrack)
		{
			if (!Systems.Audio.GetIsActiveMusic(music.m_quietMix))
			{
				Debug.LogWarning("Attempted crossfade, but quiet track isn't playing");
				return;
			}

			SystemAudio.PlayMusicSynced(music.m_fullMix, overTime, SystemAudio.GetCueVolume(music.m_fullMix) * Constants.Get.m_gameMusicVolLoud);
		}
		else
		{
			if (!Systems.Audio.GetIsActiveMusic(music.m_fullMix))
			{
				Debug.LogWarning("Attempted crossfade volume up, but full track isn't playing");
				return;
			}

			StartCoroutine(CoroutineFadeMusicVolume(music.m_fullMix, SystemAudio.GetCueVolume(music.m_fullMix) * Constants.Get.m_gameMusicVolLoud, overTime));
		}
	}

	/// <summary>
	/// Mirror of MusicCrossfadeUp: switches back to the quiet mix, or fades the full mix down to
	/// the quiet level.
	/// </summary>
	public void MusicCrossfadeDown(float overTime)
	{
		int gameMusicIndex = m_gameMusicIndex;
		var music = Constants.Get.m_musicGame[gameMusicIndex];
		if (m_currMusic != music.m_fullMix && m_currMusic != music.m_quietMix)
		{
			Debug.LogWarning("Attempted crossfade down, but game music isn't playing");
			return;
		}

		bool hasQuietTrack = music.m_quietMix != null;

		if (hasQuietTrack)
		{
			if (!Systems.Audio.GetIsActiveMusic(music.m_fullMix))
			{
				Debug.LogWarning("Attempted crossfade, but full track isn't playing");
				return;
			}

			SystemAudio.PlayMusicSynced(music.m_quietMix, overTime, SystemAudio.GetCueVolume(music.m_quietMix) * Constants.Get.m_gameMusicVolQuiet);
		}
		else
		{
			if (!Systems.Audio.GetIsActiveMusic(music.m_fullMix))
			{
				Debug.LogWarning("Attempted crossfade volume down, but full track isn't playing");
				return;
			}

			StartCoroutine(CoroutineFadeMusicVolume(music.m_fullMix, SystemAudio.GetCueVolume(music.m_fullMix) * Constants.Get.m_gameMusicVolQuiet, overTime));
		}
	}

	/// <summary>
	/// The rate is fixed from the starting volume, e.g. 0.2 to 0.6 over 2 seconds gives 0.2 per
	/// second. It is applied each frame, clamped to 0..1, until time runs out or the cue is no
	/// longer active. Unscaled time keeps the fade running at a time scale of zero.
	/// </summary>
	private IEnumerator CoroutineFadeMusicVolume(AudioCue cue, float targetVol, float overTime)
	{
		float timer = overTime;

		if (Systems.Audio.GetIsActiveMusic(cue))
		{
			var source = Systems.Audio.GetActiveMusicSource();
			if (source == null)
			{
				yield break;
			}

			float totalDelta = targetVol - SystemAudio.GetVolume(source);
			float volDelta = totalDelta / overTime;

			while (timer > 0 && Systems.Audio.GetIsActiveMusic(cue))
			{
				SystemAudio.SetVolume(source, Mathf.Clamp01(SystemAudio.GetVolume(source) + volDelta * Time.unscaledDeltaTime));

				timer -= Time.unscaledDeltaTime;
				yield return null;
			}
		}
	}

	/// <summary>
	/// A second copy destroys itself, so only the first instance and the systems it spawned persist
	/// across scene loads.
	/// </summary>
	void Awake()
	{
		SetSingleton();

		if (m_instance != null && m_instance != this)
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(this);

		OnStartGame();
	}

	/// <summary>
	/// Registering before the load lets the load reach Sync and fill OptionsData; the load waits
	/// for the end of the first frame.
	/// </summary>
	IEnumerator Start()
	{
		if (SystemGame.GetValid())
		{
			m_testingGameScene = true;
		}

		Systems.Save.RegisterSaveable(this);

		yield return new WaitForEndOfFrame();

		yield return Systems.Save.Load();
	}

	void Update()
	{
	}

	/// <summary>
	/// Each clone is renamed to its prefab's name and parented here, so it lives as long as this
	/// object. The music index is sized to the game track count.
	/// </summary>
	void OnStartGame()
	{
		if (!Application.isEditor)
		{
			Cursor.visible = false;
		}

		foreach (var system in m_systems)
		{
			Transform t = UnityEngine.Object.Instantiate(system.gameObject).transform;
			t.name = system.name;
			t.parent = transform;
		}
		
		m_gameMusicIndex = new ShuffledIndex(Constants.Get.m_musicGame.Count);
	}

	/// <summary>
	/// The shared flag is never cleared, so the folder opens at most once per run, whether on focus
	/// loss or on quit.
	/// </summary>
	void OnApplicationQuit()
	{
		if (!string.IsNullOrEmpty(m_showFolderOnDefocus) && !m_shownFolderOnDefocus)
		{
			Application.OpenURL("file://" + m_showFolderOnDefocus);
			m_shownFolderOnDefocus = true;
		}
	}

	void OnApplicationFocus(bool focus)
	{
		if (!focus && !string.IsNullOrEmpty(m_showFolderOnDefocus) && !m_shownFolderOnDefocus)
		{
			Application.OpenURL("file://" + m_showFolderOnDefocus);
			m_shownFolderOnDefocus = true;
		}
	}

	public virtual void Sync(SaveHelper save)
	{
		m_optionsData.Sync(save);
	}

	public virtual void PostSync(bool loading)
	{
	}
}
