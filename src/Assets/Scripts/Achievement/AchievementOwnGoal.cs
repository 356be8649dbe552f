/*
 * Counts, across saves, own goals reported for a team that has a local player on this device, and
 * unlocks at the configured number, which is one in the default data.
 */
using System;

[Serializable]
public class AchievementOwnGoal : AchievementGenericBase<AchievementDataOwnGoal>
{
    protected override bool ShouldUnlock()
    {
        return ( m_goals >= m_data.m_goalsRequired );
    }

    public override float GetProgress()
    {
        return ( float )m_goals / ( float )m_data.m_goalsRequired;
    }

    public override float GetStat()
    {
        return m_goals;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        save.Sync( prefix, ref m_goals );
    }

    public override void Initialise()
    {
        Systems.Match.CallbackOnOwnGoal += OnGoal;
    }

    private void OnGoal( int team )
    {
        if ( GetMatchAchivementsDisabled() )
        {
            return;
        }

        // Only local presence in the team is tested here, because the match-disabled check already
        // ran above.
        if ( SystemPlayers.GetNumLocalPlayersInTeam( team ) <= 0 )
        {
            return;
        }

        m_goals++;
        Check();
    }

    int m_goals = 0;
}
