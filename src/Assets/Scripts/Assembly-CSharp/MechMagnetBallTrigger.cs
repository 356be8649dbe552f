/*
 * Passes the ball entering or leaving this trigger on to both the ball and the parent mech.
 * Contacts are ignored while no game system exists, and so is any collider that isn't the ball.
 */
using UnityEngine;

public class MechMagnetBallTrigger : MonoBehaviour
{
    private Mech m_mech;

    void Start()
    {
        m_mech = GetComponentInParent<Mech>();
    }

    private void OnTriggerEnter2D( Collider2D other)
    {
        if (Systems.Game == null)
        {
            return;
        }
        if (other.gameObject == SystemGame.GetBall().gameObject)
        {
            SystemGame.GetBall().OnGained();
            m_mech.OnBallGained();
        }
    }

    private void OnTriggerExit2D( Collider2D other)
    {
        if (Systems.Game == null)
        {
            return;
        }
        if (other.gameObject == SystemGame.GetBall().gameObject)
        {
            SystemGame.GetBall().OnDropped();
            m_mech.OnBallLost();
        }
    }
}
