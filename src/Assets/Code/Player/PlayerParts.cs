/*
 * Builds a layered sprite body for a player from its PlayerData and keeps it in step with the main
 * sprite's animation. Inititalise creates one child SpriteRenderer per part and per linked part
 * under the main sprite, colours it by team or skin and sets its z by depth. Each LateUpdate,
 * every part's sprite is swapped to match the main sprite's current frame name, and parts with a
 * node move to it. Sprites come from Constants.Get.m_playerSprites under the key part name + "/" +
 * frame name, falling back to part name + "/Default".
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// m_depth sets local z as 5 - depth.
/// </summary>
[Serializable]
public class PlayerPartDataBase
{
	/// <summary>
	/// Also names the created child object and prefixes the sprite lookup key.
	/// </summary>
	[SerializeField] public string m_name;
	[SerializeField] public PlayerPartData.eColor m_color;
	[SerializeField] public int m_depth;
	[HideInInspector][SerializeField] public float m_weight = 100.0f;
	// attach node - index into attachment list of along mech sprite
	[SerializeField] public int m_node = -1;
}

/// <summary>
/// A top-level part as listed in PlayerData. Each linked part gets its own child object with its
/// own colour, depth and node.
/// </summary>
[Serializable]
public class PlayerPartData : PlayerPartDataBase
{
	public enum eColor
    {
		None,
		TeamLight,
		TeamDark,
		Skin,
	}
	// if not null / empty
	[SerializeField] public PlayerPartDataBase[] m_linkedParts;
}

public class PlayerParts : MonoBehaviour
{
	/// <summary>
	/// Pairs a definition with its created renderer. Reset destroys these renderers.
	/// </summary>
	private class PlayerPartWorkingData
	{
		public PlayerPartDataBase m_partData;
		public SpriteRenderer m_sprite;
	}

	private SpriteRenderer m_mainSprite;
	private PowerTools.SpriteAnimNodes m_nodes;
	private List< PlayerPartWorkingData > m_data = new List< PlayerPartWorkingData >();
	private float m_scale = 1.0f;
	private static readonly string DEFAULT_SPRITE_POSTFIX = "/Default";

	public void Inititalise( PlayerData plrData )
	{
		if ( plrData == null )
		{
			Reset();
			return;
		}

		// Re-initialising destroys the previous part objects so they are not duplicated.
		if ( m_data.Count > 0 )
		{
			Reset();
		}

		int teamId = plrData.GetTeamId();

		// The first child SpriteRenderer becomes the parent and frame source that AddPart relies
		// on.
		m_mainSprite = GetComponentInChildren<SpriteRenderer>();
		m_nodes = GetComponentInChildren<PowerTools.SpriteAnimNodes>();

		// for each data, create a new gameobject with a sprite renderer and record the part to the nodes location that we are parented to
		foreach ( PlayerPartData data in plrData.GetPlayerParts() )
		{
			AddPart( plrData, teamId, data );
			for ( int linkedIter = 0; linkedIter < data.m_linkedParts.Length; linkedIter++ )
			{
				AddPart( plrData, teamId, data.m_linkedParts[ linkedIter ] );
			}
		}

		// Applied to the main sprite in UpdateParts, so it also scales the child parts.
		m_scale = plrData.GetPlayerScale();

		UpdateParts();
	}

	public void Reset()
	{
		for ( int part = 0; part < m_data.Count; part++ )
		{
			Destroy( m_data[ part ].m_sprite.gameObject );
		}
		m_data.Clear();
	}

	public void Tint( PlayerData plrData, Color col, float amount )
	{
		if ( m_mainSprite == null || m_data == null )
		{
			return;
		}

		for ( int part = 0; part < m_data.Count; part++ )
		{
			PlayerPartWorkingData data = m_data[ part ];
			// An amount of 0 gives the part's base colour, 1 gives col, and 0.5 blends halfway.
			data.m_sprite.color = Color.Lerp( GetColor( plrData, data.m_partData.m_color ), col, amount );
		}
	}

	private Color GetColor( PlayerData plrData, PlayerPartData.eColor partColor )
	{
		switch ( partColor )
		{
			case PlayerPartData.eColor.TeamLight:
				return plrData.GetTeamId() < 0 ? Constants.Get.m_colorNoTeamLight : Constants.GetTeam( plrData.GetTeamId() ).m_playerColorLight;

			case PlayerPartData.eColor.TeamDark:
				return plrData.GetTeamId() < 0 ? Constants.Get.m_colorNoTeamDark : Constants.GetTeam( plrData.GetTeamId() ).m_playerColorDark;

			case PlayerPartData.eColor.None:
				return Color.white;
		}

		// Skin parts get the player's skin colour.
		return plrData.GetSkinColor();
	}

	private void AddPart( PlayerData plrData, int teamId, PlayerPartDataBase part )
	{
		// create object
		GameObject newObj = new GameObject( part.m_name, typeof( SpriteRenderer ) );
		newObj.transform.SetParent( m_mainSprite.transform, false );

		// fill structure
		PlayerPartWorkingData data = new PlayerPartWorkingData();
		data.m_partData = part;
		data.m_sprite = newObj.GetComponent<SpriteRenderer>();

		// None parts keep the new renderer's default colour.
		switch ( part.m_color )
		{
			case PlayerPartData.eColor.TeamLight:
				data.m_sprite.color = teamId < 0 ? Constants.Get.m_colorNoTeamLight : Constants.GetTeam( teamId ).m_playerColorLight;
				break;

			case PlayerPartData.eColor.TeamDark:
				data.m_sprite.color = teamId < 0 ? Constants.Get.m_colorNoTeamDark : Constants.GetTeam( teamId ).m_playerColorDark;
				break;

			case PlayerPartData.eColor.Skin:
				data.m_sprite.color = plrData.GetSkinColor();
				break;
		}

		data.m_sprite.sortingLayerID = m_mainSprite.sortingLayerID;
		// Offsetting by player id gives each player's parts their own sorting orders.
		data.m_sprite.sortingOrder = m_mainSprite.sortingOrder + plrData.GetId();
		data.m_sprite.gameObject.layer = m_mainSprite.gameObject.layer;
		// Depth 2 gives z = 3, so a higher depth means a lower z.
		data.m_sprite.gameObject.transform.localPosition = data.m_sprite.gameObject.transform.localPosition.WithZ( 5.0f - data.m_partData.m_depth );

		// record
		m_data.Add( data );

		// set initial sprite
		string spriteName = "/" + m_mainSprite.sprite.name;

		Sprite sprite;
		// Uses the same frame-then-Default lookup as UpdateParts. If neither key exists, the
		// renderer stays empty.
		if ( Constants.Get.m_playerSprites.TryGetValue( data.m_partData.m_name + spriteName, out sprite ) )
		{
			data.m_sprite.sprite = sprite;
		}
		else if ( Constants.Get.m_playerSprites.TryGetValue( data.m_partData.m_name + DEFAULT_SPRITE_POSTFIX, out sprite ) )
		{
			data.m_sprite.sprite = sprite;
		}
	}

	private void LateUpdate()
	{
		UpdateParts();
	}

	private void UpdateParts()
	{
		if ( m_mainSprite == null || m_data == null )
		{
			return;
		}

		// get mech sprite name as the key for selecting the correct place
		string spriteName = "/" + ( m_mainSprite.sprite != null ? m_mainSprite.sprite.name : string.Empty );

		for ( int part = 0; part < m_data.Count; part++ )
		{
			// check this part need, update with PlayerParts mechSprite
			PlayerPartWorkingData data = m_data[ part ];

			Sprite sprite;
			// With no main frame, every part is hidden by clearing its sprite.
			if ( m_mainSprite.sprite == null )
			{
				data.m_sprite.sprite = null;
			}
			else if ( Constants.Get.m_playerSprites.TryGetValue( data.m_partData.m_name + spriteName, out sprite ) )
			{
				data.m_sprite.sprite = sprite;
			}
			else if ( Constants.Get.m_playerSprites.TryGetValue( data.m_partData.m_name + DEFAULT_SPRITE_POSTFIX, out sprite ) )
			{
				data.m_sprite.sprite = sprite;
			}

			// update attach point
			if ( data.m_partData.m_node >= 0 )
			{
				// Sets the world position from the node. Parts without a node keep their AddPart
				// local position.
				data.m_sprite.transform.position = m_nodes.GetPosition( data.m_partData.m_node, false );
			}
		}

		// update sclae
		m_mainSprite.transform.localScale = new Vector3( m_scale, m_scale, 1.0f );
	}
}
