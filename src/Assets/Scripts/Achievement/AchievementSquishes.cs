/*
 * Counts squishes reported for local players and unlocks at the configured count. With the
 * single-match option, the counter is reset at each match start and never saved, so the target
 * must be reached within one match; otherwise the count accumulates across saves.
 */
using System;

[Serializable]
public class AchievementSquishes : AchievementGenericBase<AchievementDataSquishes>
{
    protected override bool ShouldUnlock()
    {
        return ( m_squishes >= m_data.m_squishesRequired );
    }

    public override float GetProgress()
    {
        return ( float )m_squishes / ( float )m_data.m_squishesRequired;
    }

    public override float GetStat()
    {
        return m_squishes;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        if ( !m_data.m_inSingleMatch )
        {
            save.Sync( prefix, ref m_squishes );
        }
    }

    public override void Initialise()
    {
        if ( m_data.m_inSingleMatch )
        {
            Systems.Match.CallbackOnStart += OnMatchStart;
        }

        Systems.Players.CallbackPlayerAdded += OnPlayerCallback;
    }

    private void OnMatchStart()
    {
        if ( m_data.m_inSingleMatch )
        {
            m_squishes = 0;
        }
    }

    private void OnPlayerCallback( PlayerData playerData )
    {
        playerData.CallbackOnSquished += OnSquish;
    }

    private void OnSquish( PlayerData playerData )
    {
        // Null or remote player data is ignored, so only squishes on this device count.
        if ( playerData == null || !playerData.GetLocal() )
        {
            return;
        }

        ++m_squishes;

        Check();
    }

    int m_squishes = 0;
}
