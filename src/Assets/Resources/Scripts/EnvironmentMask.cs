/*
 * Keeps this object centred on the main camera, nudged 0.02 up in Y, and scaled to cover the
 * camera's orthographic view.
 */
using UnityEngine;

public class EnvironmentMask : MonoBehaviour
{
    private float m_textureAspect = 0.5625f;


	void Update () 
    {
        transform.position = Camera.main.transform.position.WithZ(transform.position.z) + Vector3.zero.WithY(0.02f);

        // Height is twice the orthographic size and width divides that by 0.5625, so a size of 5
        // gives 10 by about 17.8.
        transform.localScale = new Vector3(Camera.main.orthographicSize * 2f / m_textureAspect, Camera.main.orthographicSize * 2f, 1.0f);
	}
}
