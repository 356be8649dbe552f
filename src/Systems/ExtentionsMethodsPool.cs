using UnityEngine;

// Spawning and despawning prefabs through SystemPool
public static class ExtentionsMethodsPool
{
	// At the prefab's own position and rotation
	public static GameObject Spawn(this GameObject prefab)
	{
		return prefab == null ? null : SystemPool.Spawn(prefab, null, prefab.transform.position, prefab.transform.rotation, true);
	}

	// Under a parent, at the prefab's own local position and rotation
	public static GameObject Spawn(this GameObject prefab, Transform parent)
	{
		return prefab == null ? null : SystemPool.Spawn(prefab, parent, prefab.transform.localPosition, prefab.transform.localRotation, false);
	}

	public static GameObject Spawn(this GameObject prefab, Vector3 position)
	{
		return prefab == null ? null : SystemPool.Spawn(prefab, null, position, prefab.transform.rotation, true);
	}

	public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return SystemPool.Spawn(prefab, null, position, rotation, true);
	}

	public static GameObject Spawn(this GameObject prefab, Vector3 position, float angle)
	{
		return SystemPool.Spawn(prefab, null, position, Quaternion.Euler(0, 0, angle), true);
	}

	// Under a parent, at a world position with a z angle
	public static GameObject Spawn(this GameObject prefab, Transform parent, Vector2 position, float angle)
	{
		return SystemPool.Spawn(prefab, parent, position, Quaternion.Euler(0, 0, angle), true);
	}

	public static void Despawn(this GameObject instance)
	{
		SystemPool.Despawn(instance);
	}
}
