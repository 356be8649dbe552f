/*
 * Moves this object by the game camera's offset since Start, scaled by depth and by a
 * camera-supplied parallax scale, while keeping any movement made elsewhere.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {
    [Tooltip("<0 = closer, 0 = none, 0->1 = further")]
    [SerializeField] private float m_depth;

    Vector2 m_offsetPos = Vector2.zero;
    Vector2 m_cachedPos = Vector2.zero;
    Vector2 m_originalCameraPos = Vector2.zero;

    void Start()
    {
        m_originalCameraPos = CameraGame.Interface.transform.position;
        m_offsetPos = transform.position;
        m_cachedPos = transform.position;

        Update();
    }

	void Update () 
    {
        // Any move since the last Update that did not come from here is folded into the offset, so
        // it is not overwritten.
        m_offsetPos += m_cachedPos - (Vector2)transform.position;

        Vector2 newPos = 
            (((Vector2)CameraGame.Interface.transform.position) - m_originalCameraPos) * m_depth;
        newPos.Scale(  CameraGame.Interface.GetParallaxScale()  );

        m_cachedPos = m_offsetPos + newPos;
        transform.position = m_cachedPos.WithZ(transform.position.z);
	}
}
