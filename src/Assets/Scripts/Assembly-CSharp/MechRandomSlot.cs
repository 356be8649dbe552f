/*
 * Picks one weighted group of objects for this slot at Start and shows only that group. The
 * weighted index is fetched by the object's name. Its weights are set from m_items only when it
 * isn't already initialised for them.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WeightedGameObject
{
    public GameObject[] m_gameObjects;
    [HideInInspector]
    public float m_weight = 10.0f;
}

public class MechRandomSlot : MonoBehaviour
{
    [WeightedArray()]
    [SerializeField] List<WeightedGameObject> m_items;

    public List<WeightedGameObject> EditorGetObjects()
    {
        return m_items;
    }

	// Use this for initialization
	void Start () {
        WeightedShuffledIndex index = Systems.Main.GetShuffledIndex(name);
        if (!index.GetInitialised<WeightedGameObject>(m_items))
        {
            index.SetWeights<WeightedGameObject>(m_items, (item) => { return item.m_weight; } );
        }
        // Every listed object is hidden first, so all objects outside the chosen group end up
        // inactive; null entries are skipped.
        foreach (WeightedGameObject item in m_items)
        {
            if (item.m_gameObjects != null)
            {
                for (int iObj = 0; iObj < item.m_gameObjects.Length; iObj++)
                {
                    if (item.m_gameObjects[iObj] != null)
                    {
                        item.m_gameObjects[iObj].SetActive(false);
                    }
                }
            }
        }
        // The index converts to an int position in m_items.
        WeightedGameObject chosen = m_items[(int)index];
        if (chosen.m_gameObjects != null)
        {
            for (int i = 0; i < chosen.m_gameObjects.Length; i++)
            {
                if (chosen.m_gameObjects[i] != null)
                {
                    chosen.m_gameObjects[i].SetActive(true);
                }
            }
        }
	}

}
