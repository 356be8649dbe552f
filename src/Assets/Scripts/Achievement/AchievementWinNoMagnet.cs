/*
 * Unlocks when the winning team has a local player and its mech has not shown the magnet on since
 * the match started. Update sets a per-team failure flag on the first frame the magnet control is
 * visually on, and the flag stays set until the start callback clears both flags.
 */
using System;

[Serializable]
public class AchievementWinNoMagnet : AchievementGenericBase<AchievementDataWinNoMagnet>
{
    public override void Initialise()
    {
        Systems.Match.CallbackOnStart += OnStart;
        Systems.Match.CallbackOnWin += OnWin;
    }

    void OnStart()
    {
        m_failed = new bool[2] { false, false };
    }

    void OnWin()
    {
        int winner = Systems.Match.GetWinningTeam();

        // A negative winner index is skipped before it is used to index the flags.
        if ( winner < 0 )
        {
            return;
        }

        if ( m_failed[winner] )
        {
            return;
        }

        if ( GetTeamAchievementsDisabled( winner ) )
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
