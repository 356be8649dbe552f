/*
 * Unlocks once a team with a local player scores while the mech that last held the ball reports at
 * least four seconds since it was inhabited.
 */
using System;

[Serializable]
public class AchievementAutopilot : AchievementGenericBase<AchievementDataAutopilot>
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

        if ( Systems.Game == null )
        {
            return;
        }

        // Get the mech who took the last ball and check if it's empty
        Mech mech = SystemGame.GetMech( Systems.Game.GetLastMechWithBall() );

        if ( mech == null )
        {
            return;
        }

        // Values below 4.0 skip the unlock, and exactly 4.0 still counts.
        if ( mech.GetTimeSinceInhabited() < 4.0f )
        {
            return;
        }

        Unlock();
    }
}
