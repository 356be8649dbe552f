/*
 * Shifts the sprite's sorting order by its team id times m_idMultiplier; team 2 with multiplier 10
 * adds 20.
 */
using UnityEngine;

public class MechSpriteOrderHandler : MonoBehaviour
{
    [SerializeField] int m_idMultiplier = 1;

    void Awake(){
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            renderer.sortingOrder += TeamId.FindTeam( gameObject) * m_idMultiplier;
        }
    }	
}
