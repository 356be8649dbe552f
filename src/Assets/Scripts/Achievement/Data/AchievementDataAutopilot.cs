/// <summary>
/// Configuration for AchievementAutopilot, adding no settings to the base.
/// </summary>
public class AchievementDataAutopilot : AchievementData
{
}
