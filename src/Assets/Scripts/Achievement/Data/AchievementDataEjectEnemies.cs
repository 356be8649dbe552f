/*
 * Holds the required ejection count for AchievementEjectEnemies, five by default.
 */
using UnityEngine;

public class AchievementDataEjectEnemies : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_requiredEnemies = 5;
}
