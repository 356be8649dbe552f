/*
 * Holds the squish target for AchievementSquishes and the single-match reset option.
 */
using UnityEngine;

public class AchievementDataSquishes : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_squishesRequired = 5;
    public bool m_inSingleMatch = false;
}
