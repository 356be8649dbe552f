/*
 * Serializable per-arena settings: display name, scene name, description, ground colour, and goal
 * effect colours and speed-line animation.
 */
using UnityEngine;
using System;

[Serializable]
public class ArenaData
{
    public string m_name = string.Empty;

    public string m_sceneName = string.Empty;

    public string m_description = string.Empty;

    public Color m_groundColor = Color.white;

    [Header("Goal Gui")]
    public Color m_goalQuadColor = Color.white;
    public Color m_goalParticleColor = Color.white;
    public AnimationClip m_goalSpeedLinesAnim;
}
