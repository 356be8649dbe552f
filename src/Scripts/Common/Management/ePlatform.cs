// Platforms the game is built for (Constants.Platform; AchievementData.m_platforms is a mask of these)
public enum ePlatform
{
    PC
}
