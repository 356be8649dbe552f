/*
 * Keeps at least m_minWidth world units visible across, because width equals 2 × size × aspect,
 * and never drops below the starting orthographic size.
 */
using UnityEngine;

public class CameraLobby : MonoBehaviour
{
    [SerializeField] private float m_minWidth;

    private Camera m_camera;
    private float m_idealOrtho = 1f;

    private void Awake()
    {
        m_camera = GetComponent<Camera>();
        m_idealOrtho = m_camera.orthographicSize;
    }

    private void Update()
    {
        m_camera.orthographicSize = Mathf.Max(m_idealOrtho, m_minWidth / (m_camera.aspect * 2f));
    }
}
