using System;
using System.Collections.Generic;
using UnityEngine;

// Keeps the local user's achievements (an AchievementProfile built from m_achievements), updates them,
// and keeps what is unlocked and each achievement's progress in the save.
// Unlocks are announced through CallbackOnUnlock (GuiManager shows them).
public class SystemAchievements : Singleton<SystemAchievements>, ISaveable
{
	[SerializeField] private List<AchievementData> m_achievements = new List<AchievementData>();

	public Action<AchievementData> CallbackOnUnlock;

	AchievementProfile m_profile = null;
	// Latest progress (0..1) and platform stat submitted by each achievement, by name
	Dictionary<string, float> m_progress = new Dictionary<string, float>();
	Dictionary<string, float> m_stats = new Dictionary<string, float>();

	static readonly string SAVE_PREFIX = "ach";

	public void Unlock(AchievementData data, string userId)
	{
		if (m_profile == null || data == null || m_profile.GetAchievementUnlocked(data.m_name))
		{
			return;
		}
		m_profile.Unlock(data.m_name);
		m_progress[data.m_name] = 1.0f;
		Debug.Log("Achievement unlocked: " + data.m_name + " (" + userId + ")");

		if (CallbackOnUnlock != null)
		{
			CallbackOnUnlock(data);
		}
		if (Systems.Save != null)
		{
			Systems.Save.Save();
		}
	}

	public void SetProgress(AchievementData data, string userId, float progress)
	{
		if (data != null)
		{
			m_progress[data.m_name] = progress;
		}
	}

	public void SetStat(AchievementData data, string userId, float stat)
	{
		if (data != null)
		{
			m_stats[data.m_steamStatName] = stat;
		}
	}

	//
	// ISaveable
	//
	public void Sync(SaveHelper save)
	{
		if (m_profile != null)
		{
			m_profile.Sync(save, SAVE_PREFIX);
		}
	}

	public void PostSync(bool saved)
	{
		if (m_profile == null)
		{
			return;
		}
		// The loaded unlocked list marks its achievements unlocked
		foreach (string name in m_profile.GetUnlockedList())
		{
			AchievementBase achievement = m_profile.GetAchievement(name);
			if (achievement != null)
			{
				achievement.SetUnlocked(true);
			}
		}
		foreach (AchievementBase achievement in m_profile.GetAchievements())
		{
			m_progress[achievement.GetData().m_name] = achievement.GetProgressSanitised();
		}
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
		// Achievements hook into the match and players systems, which are all awake by now
		string userId = SystemSteam.Initialized ? SystemSteam.GetSteamId() : "local";
		m_profile = new AchievementProfile();
		m_profile.Initialise(userId, m_achievements.FindAll(item => item != null));
		if (Systems.Save != null)
		{
			Systems.Save.RegisterSaveable(this);
		}
	}

	void Update()
	{
		if (m_profile != null)
		{
			m_profile.Update();
		}
	}

	void OnDestroy()
	{
		if (m_profile != null)
		{
			m_profile.Cleanup();
		}
		if (Systems.Save != null)
		{
			Systems.Save.UnregisterSaveable(this);
		}
	}
}
