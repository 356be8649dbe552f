/// <summary>
/// Configuration for AchievementBuzzerBeater, adding no settings to the base.
/// </summary>
public class AchievementDataBuzzerBeater : AchievementData
{
}
