/*
 * Holds the distance target, feet-per-unit conversion and debug logging flag for
 * AchievementUpsideDownDist.
 */
using UnityEngine;

public class AchievementDataUpsideDownDist : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public float m_requiredFeet = 5280.0f;
    public float m_feetPerUnit = 12.0f;
    public bool m_debugLog = false;
}
