/// <summary>
/// Configuration for AchievementWinNoWheels, adding no settings to the base.
/// </summary>
public class AchievementDataWinNoWheels : AchievementData
{
}
