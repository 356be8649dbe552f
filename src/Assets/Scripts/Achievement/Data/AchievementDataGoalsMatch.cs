/*
 * Holds the per-match goal target for AchievementGoalsMatch, five by default.
 */
using UnityEngine;

public class AchievementDataGoalsMatch : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_goalsRequired = 5;
}
