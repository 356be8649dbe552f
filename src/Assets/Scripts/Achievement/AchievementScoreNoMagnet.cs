/*
 * Unlocks when a team with a local player scores a goal that is not an own goal, provided the mech
 * that last had the ball has not shown its magnet on since the round began. Update marks a mech as
 * failed on the first frame its magnet control is visually on, and the round-start callback clears
 * both flags.
 */
using System;

[Serializable]
public class AchievementScoreNoMagnet : AchievementGenericBase<AchievementDataScoreNoMagnet>
{
    public override void Initialise()
    {
        Systems.Match.CallbackOnRoundStart += OnRoundStart;
        Systems.Match.CallbackOnGoal += OnGoal;
    }

    void OnRoundStart()
    {
        m_failed = new bool[2] { false, false };
    }

    void OnGoal( int team )
    {
        if ( GetTeamAchievementsDisabled( team ) )
        {
            return;
        }

        if ( Systems.Game == null || Systems.Game.GetLastMechWithBall() < 0 )
        {
            return;
        }

        // The flag is looked up by the mech that last held the ball, not by the scoring team.
        if ( m_failed[Systems.Game.GetLastMechWithBall()] )
        {
            return;
        }

        if ( Systems.Game != null && Systems.Game.GetWasOwnGoal() )
        {
            return;
        }

        Unlock();
    }

    public override void Update()
    {
        if ( Systems.Game != null )
        {
            for ( int i = 0; i < 2; ++i )
            {
                if ( m_failed[i] )
                {
                    continue;
                }

                Mech mech = SystemGame.GetMech( i );
                if ( mech && mech.GetControlVisuallyOn( eControl.MagnetOn ) )
                {
                    m_failed[i] = true;
                }
            }
        }
    }

    private bool[] m_failed = new bool[2] { false, false };
}
