/*
 * Counts, across saves, match wins by a team with a local player on this device, and unlocks at
 * the configured count. The online-only option ignores wins made while not online.
 */
using System;

[Serializable]
public class AchievementWins : AchievementGenericBase<AchievementDataWins>
{
    protected override bool ShouldUnlock()
    {
        return ( m_wins >= m_data.m_winsRequired );
    }

    public override float GetProgress()
    {
        return ( float )m_wins / ( float )m_data.m_winsRequired;
    }

    public override float GetStat()
    {
        return m_wins;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        save.Sync( prefix, ref m_wins );
    }

    public override void Initialise()
    {
        Systems.Match.CallbackOnWin += OnWin;
    }

    private void OnWin()
    {
        int winner = Systems.Match.GetWinningTeam();

        // A negative winning team index is ignored, so such a result never adds a win.
        if ( winner < 0 )
        {
            return;
        }

        if ( m_data.m_onlineOnly )
        {
            if ( !Systems.Net.IsOnline )
            {
                return;
            }
        }

        // Check this team had a player on it on our device
        if ( SystemPlayers.GetNumLocalPlayersInTeam( winner ) <= 0 )
        {
            return;
        }

        // Win!
        ++m_wins;

        // For example, with 5 wins required, the fifth counted win unlocks.
        Check();
    }

    int m_wins = 0;
}
