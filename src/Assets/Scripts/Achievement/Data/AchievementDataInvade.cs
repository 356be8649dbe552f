/// <summary>
/// Configuration for AchievementInvade, adding no settings to the base.
/// </summary>
public class AchievementDataInvade : AchievementData
{
}
