/*
 * For each team index, tracks how long that team's mech stays captured after any of that team's
 * own players have been inside it during the current match, and unlocks once either timer passes
 * ten seconds. The timers and flags are two-slot arrays indexed by team. The match-start callback
 * resets them, and Update advances them every frame.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementCapture : AchievementGenericBase<AchievementDataCapture>
{
    /// <summary>
    /// Holds the seconds of continuous capture for each mech, and any frame where the mech is not
    /// captured resets it to zero.
    /// </summary>
    private float[] m_capturedTimer = { 0, 0 };
    private bool[] m_hadTeammatesInside = { false, false };

    public override void Initialise()
    {
        Systems.Match.CallbackOnStart += OnStart;
    }

    private void OnStart()
    {
        m_capturedTimer = new float[2] { 0, 0 };
        m_hadTeammatesInside = new bool[2] { false, false };
    }

    public override void Update()
    {
        if ( GetUnlocked() || GetMatchAchivementsDisabled() )
        {
            return;
        }

        // The gate tests the other team's local players, not team i's.
        for ( int i = 0; i < 2; ++i )
        {
            // Don't update for disabled players
            if ( GetTeamAchievementsDisabled( Constants.GetOtherTeamId( i ) ) )
            {
                continue;
            }

            Mech mech = SystemGame.GetMech( i );
            if ( mech == null )
            {
                continue;
            }

            // Remember that teammates were inside
            if ( mech.GetPlayersInside( i ) )
            {
                m_hadTeammatesInside[i] = true;
            }

            if ( m_hadTeammatesInside[i] && mech.GetCaptured() )
            {
                m_capturedTimer[i] += Time.deltaTime;
            }
            else
            {
                m_capturedTimer[i] = 0.0f;
            }
        }

        for ( int i = 0; i < 2; ++i )
        {
            if ( m_capturedTimer[i] > 10.0f )
            {
                Unlock();
                break;
            }
        }
    }
}
