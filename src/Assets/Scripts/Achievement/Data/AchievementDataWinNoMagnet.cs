/// <summary>
/// Configuration for AchievementWinNoMagnet, adding no settings to the base.
/// </summary>
public class AchievementDataWinNoMagnet : AchievementData
{
}
