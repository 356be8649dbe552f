/*
 * Pools instances per prefab through static methods that share the single SystemPool instance's
 * two maps. Spawn takes the most recently freed instance of the prefab or creates one and records
 * its prefab. Despawn pushes a recorded instance back onto its prefab's free list.
 * OnGameLevelDeload empties both maps.
 */
using System.Collections.Generic;
using UnityEngine;

// Reuses instances of prefabs: Despawn hides an instance and keeps it, Spawn wakes a kept one (sending it
// OnSpawn) or instantiates a new one. Reached through the ExtentionsMethodsPool extensions.
public class SystemPool : Singleton<SystemPool>
{
	/// <summary>
	/// Hidden instances per prefab, used as a stack: the last one despawned is the first one
	/// reused.
	/// </summary>
	Dictionary<GameObject, List<GameObject>> m_free = new Dictionary<GameObject, List<GameObject>>();
	/// <summary>
	/// Every instance the pool created, mapped to its prefab; Despawn destroys any object missing
	/// from this map.
	/// </summary>
	Dictionary<GameObject, GameObject> m_prefabOfInstance = new Dictionary<GameObject, GameObject>();

	public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, bool worldSpace)
	{
		if (prefab == null)
		{
			return null;
		}
		// Without a pool object, instances are created but never recorded, so despawning them
		// destroys them.
		if (m_instance == null)
		{
			return CreateNew(prefab, parent, position, rotation, worldSpace);
		}

		List<GameObject> free;
		if (m_instance.m_free.TryGetValue(prefab, out free))
		{
			// Instances kept from a scene that was unloaded are gone
			free.RemoveAll(item => item == null);
			if (free.Count > 0)
			{
				GameObject reused = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
				reused.transform.SetParent(parent, false);
				Place(reused.transform, position, rotation, worldSpace);
				reused.SetActive(true);
				reused.SendMessage("OnSpawn", null, SendMessageOptions.DontRequireReceiver);
				return reused;
			}
		}

		GameObject created = CreateNew(prefab, parent, position, rotation, worldSpace);
		// Only new instances are recorded here; reused ones already have an entry.
		m_instance.m_prefabOfInstance[created] = prefab;
		return created;
	}

	public static void Despawn(GameObject instance)
	{
		if (instance == null)
		{
			return;
		}
		GameObject prefab;
		if (m_instance == null || !m_instance.m_prefabOfInstance.TryGetValue(instance, out prefab))
		{
			Destroy(instance);
			return;
		}
		// An already hidden instance returns here, so despawning it twice cannot put it on the
		// free list twice.
		if (!instance.activeSelf)
		{
			return;
		}
		instance.SetActive(false);
		List<GameObject> free;
		if (!m_instance.m_free.TryGetValue(prefab, out free))
		{
			free = new List<GameObject>();
			m_instance.m_free[prefab] = free;
		}
		free.Add(instance);
	}

	// The level's objects go with it: forget every instance, destroying the hidden ones
	public static void OnGameLevelDeload()
	{
		if (m_instance == null)
		{
			return;
		}
		foreach (List<GameObject> free in m_instance.m_free.Values)
		{
			free.ForEach(item => { if (item != null) Destroy(item); });
		}
		m_instance.m_free.Clear();
		// Instances still active are forgotten rather than destroyed, so a later Despawn of one
		// destroys it.
		m_instance.m_prefabOfInstance.Clear();
	}

	static GameObject CreateNew(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, bool worldSpace)
	{
		GameObject created = Instantiate(prefab);
		created.transform.SetParent(parent, false);
		Place(created.transform, position, rotation, worldSpace);
		return created;
	}

	static void Place(Transform transform, Vector3 position, Quaternion rotation, bool worldSpace)
	{
		if (worldSpace)
		{
			transform.position = position;
			transform.rotation = rotation;
		}
		else
		{
			transform.localPosition = position;
			transform.localRotation = rotation;
		}
	}

	void Awake()
	{
		SetSingleton();
	}
}
