/// <summary>
/// Configuration for AchievementCapture, adding no settings to the base.
/// </summary>
public class AchievementDataCapture : AchievementData
{
}
