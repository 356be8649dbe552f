/*
 * Sends a ball or player entering this trigger to a target position with a set velocity; the ball
 * is checked first, so a collider under both only moves the ball.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PipeTrigger : MonoBehaviour 
{
    [SerializeField] Transform m_teleportTo = null;
    [SerializeField] Vector2 m_teleportVelocity = Vector2.zero;

    void Start () 
    {
	}

	void Update () 
    {
	}

    void OnTriggerEnter2D(Collider2D collider)
    {
        Ball ball = collider.GetComponentInParent<Ball>();
        if (ball)
        {
            ball.TeleportThroughPipe(m_teleportTo.position, m_teleportVelocity);
            return;
        }
        Player player = collider.GetComponentInParent<Player>();
        if (player)
        {
            player.TeleportThroughPipe(m_teleportTo.position, m_teleportVelocity);
            return;
        }
    }
}
