/*
 * Spawns the given prefab at this object's position and rotation.
 */
using UnityEngine;

public class Jet : MonoBehaviour
{
	private void AnimJetSpawn(GameObject prefab)
	{
		prefab.Spawn(transform.position, transform.rotation);
	}
}
