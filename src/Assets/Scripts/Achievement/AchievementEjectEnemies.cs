/*
 * Counts, across saves, each ejection made by a local player during a match, and unlocks once the
 * count reaches the configured number. Each player's eject callback is hooked as that player is
 * added, and progress and the reported stat both read the same counter.
 */
using System;

[Serializable]
public class AchievementEjectEnemies : AchievementGenericBase<AchievementDataEjectEnemies>
{
    protected override bool ShouldUnlock()
    {
        return ( m_numEjected >= m_data.m_requiredEnemies );
    }

    public override float GetProgress()
    {
        // For example, 3 ejections with 5 required gives 0.6, and GetProgressSanitised clamps
        // values above 1.
        return ( float )m_numEjected / ( float )m_data.m_requiredEnemies;
    }

    public override float GetStat()
    {
        return m_numEjected;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        save.Sync( prefix, ref m_numEjected );
    }

    public override void Initialise()
    {
        Systems.Players.CallbackPlayerAdded += OnPlayerCallback;
    }

    private void OnPlayerCallback( PlayerData playerData )
    {
        playerData.CallbackOnEjectPlayer += OnEjectPlayer;
    }

    private void OnEjectPlayer( PlayerData playerData, PlayerData otherPlayerData )
    {
        if ( GetMatchAchivementsDisabled() || GetPlayerAchievementsDisabled( playerData ) )
        {
            return;
        }

        m_numEjected++;
        Check();
    }

    int m_numEjected = 0;
}
