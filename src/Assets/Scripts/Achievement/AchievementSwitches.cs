/*
 * Counts switch flips by local players and unlocks at the configured count, saving the count
 * between sessions. With the enemy-mech-only option, a flip counts only when it is on the other
 * team's mech and that mech is not captured.
 */
using System;

[Serializable]
public class AchievementSwitches : AchievementGenericBase<AchievementDataSwitches>
{
    protected override bool ShouldUnlock()
    {
        return ( m_switches >= m_data.m_switchesRequired );
    }

    public override float GetProgress()
    {
        return ( float )m_switches / ( float )m_data.m_switchesRequired;
    }

    public override float GetStat()
    {
        return m_switches;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        save.Sync( prefix, ref m_switches );
    }

    public override void Initialise()
    {
        Systems.Players.CallbackPlayerAdded += OnPlayerCallback;
    }

    private void OnPlayerCallback( PlayerData playerData )
    {
        playerData.CallbackOnSwitchFlipped += OnSwitchFlipped;
    }

    private void OnSwitchFlipped( PlayerData playerData, int teamId )
    {
        if ( playerData == null )
        {
            return;
        }

        if ( !playerData.GetLocal() )
        {
            return;
        }

        if ( m_data.m_enemyMechOnly )
        {
            // Determine if we should ignore this
            if ( teamId < 0 || teamId == playerData.GetTeamId() )
            {
                return;
            }

            // The mech must exist and must not be captured for the flip to count.
            Mech mech = SystemGame.GetMech( teamId );
            if ( mech == null || mech.GetCaptured() )
            {
                return;
            }
        }

        ++m_switches;

        Check();
    }

    int m_switches = 0;
}
