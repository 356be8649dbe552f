/*
 * Holds the own-goal target for AchievementOwnGoal, one by default.
 */
using UnityEngine;

public class AchievementDataOwnGoal : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_goalsRequired = 1;
}
