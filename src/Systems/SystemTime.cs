using UnityEngine;

using System.Collections.Generic;

// Game time: pausing and fixed-step interval checks.
// Pausing freezes the physics bodies, not the clock: GuiGoal pauses and then waits on scaled time and Time.deltaTime.
public class SystemTime : Singleton<SystemTime>
{
	bool m_paused = false;
	List<Rigidbody2D> m_frozenBodies = new List<Rigidbody2D>();

	public bool Paused
	{
		get { return m_paused; }
	}

	public void PauseGame()
	{
		if (m_paused)
		{
			return;
		}
		m_paused = true;
		foreach (Rigidbody2D body in FindObjectsOfType<Rigidbody2D>())
		{
			if (body.simulated)
			{
				body.simulated = false;
				m_frozenBodies.Add(body);
			}
		}
	}

	public void UnPauseGame()
	{
		if (!m_paused)
		{
			return;
		}
		m_paused = false;
		foreach (Rigidbody2D body in m_frozenBodies)
		{
			if (body != null)
			{
				body.simulated = true;
			}
		}
		m_frozenBodies.Clear();
	}

	// True on the fixed step in which the fixed clock passed a multiple of interval
	public bool TimePassedFixed(float interval)
	{
		if (interval <= 0.0f)
		{
			return true;
		}
		return Mathf.FloorToInt(Time.fixedTime / interval) != Mathf.FloorToInt((Time.fixedTime - Time.fixedDeltaTime) / interval);
	}

	void Awake()
	{
		SetSingleton();
	}

	void OnDestroy()
	{
		if (m_paused)
		{
			UnPauseGame();
		}
	}
}
