/*
 * Holds the seconds-flipped target and debug logging flag for AchievementUpsideDownTime.
 */
using UnityEngine;

public class AchievementDataUpsideDownTime : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public float m_timeRequired = 5.0f;
    public bool m_debugLog = false;
}
