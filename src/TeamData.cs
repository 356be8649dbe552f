/*
 * Holds per-team settings Unity can serialize: a name, a texture and two player colours.
 */
using UnityEngine;

[System.Serializable]
public class TeamData
{
	public string	m_name;
	public Texture2D	m_gifWatermark;
	public Color	m_playerColorDark = Color.grey;
	public Color	m_playerColorLight = Color.white;
	
}
