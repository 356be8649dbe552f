/*
 * At Start, sets the Rigidbody2D's local center of mass to m_centerOfMass when a body exists.
 */
using UnityEngine;

public class RigidBodyCenter : MonoBehaviour
{
    [SerializeField] Vector2 m_centerOfMass = Vector2.zero;

    void Start()
    {
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.centerOfMass = m_centerOfMass;
        }	
    }
	
}
