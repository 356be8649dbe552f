/*
 * Skeleton that pairs a data class with an achievement class: a configurable threshold, a saved
 * counter, progress as counter over threshold, and an unlock once the threshold is reached.
 */
using System;
using UnityEngine;

#region Data
public class AchievementDataTEMPLATE : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_someRequiredStat = 5;
}

#endregion

#region Achievement
[Serializable]
public class AchievementTEMPLATE : AchievementGenericBase<AchievementDataTEMPLATE>
{
    protected override bool ShouldUnlock()
    {
        return ( m_someStat >= m_data.m_someRequiredStat );
    }

    public override float GetProgress()
    {
        return ( float )m_someStat / ( float )m_data.m_someRequiredStat;
    }

    public override float GetStat()
    {
        return m_someStat;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        // The save key here adds a suffix after the prefix.
        save.Sync( prefix + "someStat", ref m_someStat );
    }

    int m_someStat = 0;
}

#endregion
