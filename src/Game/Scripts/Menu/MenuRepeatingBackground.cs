/*
 * Once the menu camera passes this tile's midpoint, the tile jumps right by one width, e.g. 0
 * becomes 100 when camera x exceeds 50.
 */
using UnityEngine;

public class MenuRepeatingBackground : MonoBehaviour
{
    [SerializeField]
    float m_width = 100;

    void Start()
    {

    }

    void Update()
    {
        if (CameraGameMenu.Get.transform.position.x > transform.position.x + m_width * 0.5f)
        {
            transform.position = transform.position.WithX(transform.position.x + m_width);
        }
    }
}
