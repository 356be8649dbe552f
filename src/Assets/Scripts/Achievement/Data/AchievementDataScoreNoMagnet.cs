/// <summary>
/// Configuration for AchievementScoreNoMagnet, adding no settings to the base.
/// </summary>
public class AchievementDataScoreNoMagnet : AchievementData
{
}
