/*
 * Unlocks when a team with a local player scores after the match clock has run down to zero or
 * below.
 */
using System;

[Serializable]
public class AchievementBuzzerBeater : AchievementGenericBase<AchievementDataBuzzerBeater>
{
    public override void Initialise()
    {
        if ( GetUnlocked() )
        {
            return;
        }

        Systems.Match.CallbackOnGoal += OnGoal;
    }

    void OnGoal( int team )
    {
        if ( GetTeamAchievementsDisabled( team ) )
        {
            return;
        }

        // A goal with exactly zero time remaining still counts.
        if ( Systems.Match.GetTimeRemaining() <= 0.0f )
        {
            Unlock();
        }
    }
}
