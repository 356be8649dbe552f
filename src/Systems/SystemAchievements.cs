using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

// Keeps the local user's achievements (an AchievementProfile built from m_achievements), updates them,
// and keeps what is unlocked and each achievement's progress in the save.
// Unlocks are announced through CallbackOnUnlock (GuiManager shows them); with Steam, unlocks, progress and stats go to Steam's user stats.
public class SystemAchievements : Singleton<SystemAchievements>, ISaveable
{
	[SerializeField] private List<AchievementData> m_achievements = new List<AchievementData>();

	public Action<AchievementData> CallbackOnUnlock;

	AchievementProfile m_profile = null;
	Dictionary<string, int> m_progressShown = new Dictionary<string, int>();

	static readonly string SAVE_PREFIX = "ach";

	public void Unlock(AchievementData data, string userId)
	{
		if (m_profile == null || data == null || m_profile.GetAchievementUnlocked(data.m_name))
		{
			return;
		}
		m_profile.Unlock(data.m_name);
		Debug.Log("Achievement unlocked: " + data.m_name + " (" + userId + ")");
		if (SystemSteam.Initialized)
		{
			SteamUserStats.SetAchievement(data.m_name);
			SteamUserStats.StoreStats();
		}

		if (CallbackOnUnlock != null)
		{
			CallbackOnUnlock(data);
		}
		if (Systems.Save != null)
		{
			Systems.Save.Save();
		}
	}

	// With Steam, its overlay shows the progress as AchievementData's tooltip says (21/42; a percentage when m_displayProgressMax is 0),
	// each time the shown value changes, until the achievement is unlocked (the unlock shows itself)
	public void SetProgress(AchievementData data, string userId, float progress)
	{
		if (!SystemSteam.Initialized || m_profile == null || m_profile.GetAchievementUnlocked(data.m_name))
		{
			return;
		}
		int max = data.m_displayProgressMax > 0 ? data.m_displayProgressMax : 100;
		int current = Mathf.RoundToInt(progress * max);
		int shown;
		m_progressShown.TryGetValue(data.m_name, out shown);
		if (current != shown)
		{
			m_progressShown[data.m_name] = current;
			SteamUserStats.IndicateAchievementProgress(data.m_name, (uint)current, (uint)max);
		}
	}

	public void SetStat(AchievementData data, string userId, float stat)
	{
		if (SystemSteam.Initialized)
		{
			SteamUserStats.SetStat(data.m_steamStatName, stat);
			SteamUserStats.StoreStats();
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
