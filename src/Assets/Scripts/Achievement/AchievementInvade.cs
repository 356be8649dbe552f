/*
 * Unlocks when a local player enters the opposing mech while that mech still has its own team's
 * players inside. The enter-hostile-mech callback is hooked on each player as that player is
 * added.
 */
using System;

[Serializable]
public class AchievementInvade : AchievementGenericBase<AchievementDataInvade>
{
    public override void Initialise()
    {
        if ( GetUnlocked() )
        {
            return;
        }

        Systems.Players.CallbackPlayerAdded += OnPlayerCallback;
    }

    private void OnPlayerCallback( PlayerData playerData )
    {
        playerData.CallbackOnEnterHostileMech += OnEnterHostileMech;
    }

    private void OnEnterHostileMech( PlayerData playerData )
    {
        if ( GetMatchAchivementsDisabled() || GetPlayerAchievementsDisabled( playerData ) )
        {
            return;
        }

        // A player on team 0 yields the other team's id, and that team's mech and crew are then
        // checked.
        int teamId = Constants.GetOtherTeamId( playerData.GetTeamId() );

        if ( SystemGame.GetMech( teamId ).GetPlayersInside( teamId ) )
        {
            if ( playerData.GetLocal() )
            {
                Unlock();
            }
        }
    }
}
