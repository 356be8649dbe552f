using UnityEngine;

public class Jet : MonoBehaviour
{
	private void AnimJetSpawn(GameObject obj)
	{
		obj.Spawn(transform.position, transform.rotation);
	}
}
