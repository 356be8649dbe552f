/*
 * Keeps its object active with probability m_enabledChance, rolled once when it wakes.
 */
using UnityEngine;

public class MechRandomPart : MonoBehaviour
{
    [SerializeField] float m_enabledChance = 0.5f;

	// Use this for initialization
	void Awake () {
        gameObject.SetActive( Random.value < m_enabledChance);
	}

}
