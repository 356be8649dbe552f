/*
 * Detects the ball in a goal using two sensors and reports a goal for every physics step in which
 * the ball touches both. A blocker collider stays active only while no goal is flagged and the top
 * sensor is clear.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoalTrigger : MonoBehaviour 
{
    [SerializeField] int m_team;
    [SerializeField] Collider2D m_sensorTop;
    [SerializeField] Collider2D m_sensorBottom;
    [SerializeField] GameObject m_collisionBlocker;

    private bool m_goal = false;

    void Start () 
    {
        SystemGame.RegisterGoal(gameObject, m_team);
	}

    /// <summary>
    /// Without a bottom sensor the goal does nothing; the goal flag stays set until the ball
    /// touches the bottom sensor alone.
    /// </summary>
    void FixedUpdate()
    {
        if (m_sensorBottom == null)
        {
            return;
        }

        bool topBlocked = m_sensorTop.IsTouchingLayers(Constants.GetLayerMask(eLayers.Ball));
        bool bottomBlocked = m_sensorBottom.IsTouchingLayers(Constants.GetLayerMask(eLayers.Ball));

        m_collisionBlocker.SetActive(!m_goal && !topBlocked);

        if (topBlocked && bottomBlocked)
        {
            m_goal = true;
            SystemGame.OnGoal(m_team);
        }
        if (bottomBlocked && !topBlocked)
        {
            m_goal = false;
        }
    }
}
