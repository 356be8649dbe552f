/*
 * Moves this object along its x axis at a constant -0.5 units per second.
 */
using UnityEngine;

public class MenuClouds : MonoBehaviour
{
    private float m_speed = -0.5f;

    void Update()
    {
        transform.Translate(m_speed * Time.deltaTime, 0, 0);
    }
}
