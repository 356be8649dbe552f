/*
 * Counts, across saves, every goal scored by a team that has a local player, and unlocks when the
 * count reaches the configured total.
 */
using System;

[Serializable]
public class AchievementGoals : AchievementGenericBase<AchievementDataGoals>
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
        Systems.Match.CallbackOnGoal += OnGoal;
    }

    private void OnGoal( int team )
    {
        if ( GetTeamAchievementsDisabled( team ) )
        {
            return;
        }

        // Check sends progress and stat after each increment, so with 5 goals required the fifth
        // goal unlocks.
        m_goals++;
        Check();
    }

    int m_goals = 0;
}
