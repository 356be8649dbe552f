/*
 * Holds the switch target for AchievementSwitches and the enemy-mech-only filter.
 */
using UnityEngine;

public class AchievementDataSwitches : AchievementData
{
    [Header( "Achievement Specific Data" )]
    public int m_switchesRequired = 5;
    public bool m_enemyMechOnly = false;
}
