using UnityEngine;

// Base of the game's systems: one live instance of T, reached through Get (and through Systems).
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T m_instance;

	public static T Get { get { return m_instance; } }

	public static bool GetValid()
	{
		return m_instance != null;
	}

	// Registers this as the instance unless a live one exists already (a second copy must not replace the first)
	protected void SetSingleton()
	{
		if (m_instance == null)
		{
			m_instance = this as T;
		}
	}

	// Registers the given instance (used from constructors and Awake; the latest one wins)
	protected void SetSingleton(T instance)
	{
		m_instance = instance;
	}
}
