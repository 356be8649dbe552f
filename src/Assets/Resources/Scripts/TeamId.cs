/*
 * Stores a team index on an object; FindTeam searches the object and its parents for one and
 * returns -1 when none is found.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TeamId : MonoBehaviour
{
    public enum eTeams { TeamA, TeamB, None }

    [SerializeField] int m_team = -1;

    public static int FindTeam(GameObject self)
    {
        TeamId id = self.GetComponentInParent<TeamId>();
        if (id != null)
        {
            return id.GetTeam();
        }
        return -1;
    }

    public int GetTeam()
    {
        return m_team;
    }
    public void SetTeam( int teamId )
    {
        m_team = teamId;
    }
    public void MsgSetTeam(int teamId)
    {
        m_team = teamId;
    }
}
