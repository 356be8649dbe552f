/*
 * Stores the head's local position at Start and, while a replay is playing, puts it back there
 * after each frame's updates.
 */
using UnityEngine;

public class MechHeadReplayFix : MonoBehaviour
{
    #region Private fields
    private Vector2 m_localPos = Vector2.zero;
    #endregion
    #region Monobehaviour

    void Start()
    {
        m_localPos = transform.localPosition;
    }

    void LateUpdate()
    {
        if (SystemReplay.GetReplaying())
        {
            transform.localPosition = m_localPos;
        }
    }
    #endregion
}
