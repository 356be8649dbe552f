/*
 * When a replay starts, sets the sorting order of the sprite renderers on this object and its
 * active children to m_replaySortOrder. With no replay system, nothing is subscribed.
 */
using UnityEngine;

public class ReplaySpriteOrderOverride : MonoBehaviour
{
    [SerializeField] int m_replaySortOrder;

    // Use this for initialization
    void Start()
    {
        if (Systems.Replay != null)
        {
            Systems.Replay.CallbackOnReplayStart += OnReplayStart;
        }
    }

    private void OnReplayStart(){
        SpriteRenderer[] images = GetComponentsInChildren<SpriteRenderer>( false);
        foreach (SpriteRenderer img in images)
        {
            img.sortingOrder = m_replaySortOrder;
        }
    }
}
