using UnityEngine;

// A singleton that creates its own object the first time it is asked for and none exists
public class SingletonAuto<T> : Singleton<T> where T : MonoBehaviour
{
	public static new T Get
	{
		get
		{
			if (m_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				T instance = go.AddComponent<T>();
				if (m_instance == null)
				{
					m_instance = instance;
				}
				DontDestroyOnLoad(go);
			}
			return m_instance;
		}
	}
}
