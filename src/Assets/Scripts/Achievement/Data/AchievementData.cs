/*
 * Inspector-configured component shared by every achievement, holding its identity, display text,
 * progress display, icons and per-platform settings; subclasses add their own thresholds.
 */
using UnityEngine;

public class AchievementData : MonoBehaviour
{
    [Header( "General Data" )]
    [Tooltip( "Unique name used to identify achievement" )]
    public string m_name = string.Empty;
    public string m_displayName = string.Empty;
    public string m_description = string.Empty;

    public bool m_displayProgress = false;
    [Tooltip( "eg. if progress is 0.5, and this is 42 it'll display '21/42', if this is set to 0 it'll show '50%'" )]
    public int m_displayProgressMax = 0;

    public Sprite m_iconLocked = null;
    public Sprite m_iconUnlocked = null;

    public bool m_hidden = false;

    [Header( "Platform Data" )]
    [BitMask( typeof(ePlatform) )]
    public int m_platforms = -1;
    /// <summary>
    /// An empty stat name stops the base class sending stats and stops the profile updating this
    /// achievement once it is unlocked.
    /// </summary>
    public string m_steamStatName = string.Empty;
    public int m_PS4TrophyId = -1;
}
