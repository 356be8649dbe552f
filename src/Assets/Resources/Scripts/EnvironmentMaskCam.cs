/*
 * Makes this object's camera copy the main camera's orthographic size and position every frame.
 */
using UnityEngine;

public class EnvironmentMaskCam : MonoBehaviour {

    private Camera m_cam;

    void Start()
    {
        // Requires a Camera on this object, because Update uses it without checking.
        m_cam = GetComponent<Camera>();
    }
	
	void Update () 
    {
        m_cam.orthographicSize = Camera.main.orthographicSize;
        m_cam.transform.position = Camera.main.transform.position;
	}
}
