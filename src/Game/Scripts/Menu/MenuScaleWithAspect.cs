/*
 * Stretches a RectTransform's width by the GUI camera's aspect relative to m_baseRes, checking
 * every 0.25–0.5 real seconds. For example, a 21:9 camera gives 2.333 / 1.778 ≈ 1.31, which turns
 * an 800 width into about 1050.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuScaleWithAspect : MonoBehaviour
{
    [SerializeField]
    Vector2 m_baseRes = new Vector2( 16, 9 );

    RectTransform m_rect;
    Vector2 m_originalSize = Vector2.zero;

    void Awake()
    {
        m_rect = GetComponent<RectTransform>();
        m_originalSize = m_rect.rect.size;
    }

    bool restart = false;
    /// <summary>
    /// Disabling stops the coroutine, so OnEnable restarts it; on the first enable Unity calls
    /// Start itself.
    /// </summary>
    void OnDisable()
    {
        restart = true;
    }

    void OnEnable()
    {
        if( restart )
            StartCoroutine( Start() );
    }

    IEnumerator Start()
    {
        restart = false;
        while(true)
        {
            Camera cam = Systems.Gui.GetCanvas().worldCamera;
            if( cam != null)
            {
                float aspect = (cam.aspect) / (m_baseRes.x / m_baseRes.y);

                m_rect.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, m_originalSize.x * aspect );
            }

            // wait a bit so we don't do this EVERY frame.
            yield return new WaitForSecondsRealtime( Random.Range( 0.25f, 0.5f ) );
        }
    }
}
