/*
 * Holds the lifetime goal target for AchievementGoals, five by default.
 */
using UnityEngine;

public class AchievementDataGoals : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_goalsRequired = 5;
}
