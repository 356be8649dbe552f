using UnityEngine;

// Sits on an object that splashes stick to (environment, mechs). AddSprite attaches a splash to this object,
// so it moves with it, and draws it just above this object's sprite, where this object's mask clips it.
public class SpriteMaskHelper : MonoBehaviour
{
    [SerializeField] private SpriteRenderer m_maskedRenderer;   // the sprite the splashes are drawn over (none: the first in this object)
    [SerializeField] private int m_sortingOffset = 1;

    public void AddSprite( GameObject sprite )
    {
        if ( sprite == null )
            return;

        sprite.transform.SetParent( transform, true );

        if ( m_maskedRenderer == null )
            m_maskedRenderer = GetComponentInChildren<SpriteRenderer>();
        if ( m_maskedRenderer != null )
        {
            foreach ( SpriteRenderer renderer in sprite.GetComponentsInChildren<SpriteRenderer>() )
            {
                renderer.sortingOrder = m_maskedRenderer.sortingOrder + m_sortingOffset;
            }
        }
    }
}
