/*
 * Keeps no counter of its own: on every goal it reads the live match tally and unlocks when either
 * team that has a local player reaches the required goal count.
 */
using System;

[Serializable]
public class AchievementGoalsMatch : AchievementGenericBase<AchievementDataGoalsMatch>
{
    protected override bool ShouldUnlock()
    {
        if ( Systems.Match.GetGoals()[0] >= m_data.m_goalsRequired &&
            !GetTeamAchievementsDisabled( 0 ) )
        {
            return true;
        }

        if ( Systems.Match.GetGoals()[1] >= m_data.m_goalsRequired &&
            !GetTeamAchievementsDisabled( 1 ) )
        {
            return true;
        }

        return false;
    }

    public override void Initialise()
    {
        Systems.Match.CallbackOnGoal += OnGoal;
    }

    private void OnGoal( int team )
    {
        Check();
    }
}
