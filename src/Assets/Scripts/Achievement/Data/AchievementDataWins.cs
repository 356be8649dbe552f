/*
 * Holds the win target for AchievementWins and the online-only restriction.
 */
using UnityEngine;

public class AchievementDataWins : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_winsRequired = 5;
    public bool m_onlineOnly = false;
}
