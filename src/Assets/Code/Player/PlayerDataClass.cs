/*
 * Holds everything known about one player slot apart from its spawned GameObject: identity,
 * network ownership, team, ready state, random appearance and input. SetTeamId, SetReady and
 * SelectRandomBodyParts do not store anything; the local authority sends a global network event
 * instead. The NetSet methods are what store the value and fire the change callbacks. Input
 * queries read the local PlayerInput when the player is local and the game has focus, and
 * otherwise use the values pushed by SetNetInput. A spawner checks GetNeedsGameObject, calls
 * OnCreatingGameObject, and then calls SetGameObject once the object exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using InControl;



[Serializable]
/// <summary>
/// all the data there is to know about the players. GameObjects are spawned later and link to this script
/// </summary>
public class PlayerData
{
	/// <summary>
	/// Each callback runs only when it is non-null. The team and ready callbacks fire only when the
	/// stored value actually changes.
	/// </summary>
	public System.Action CallbackOnChangeTeam;
	public System.Action CallbackOnChangeParts;
	public System.Action CallbackOnChangeReady;
	public System.Action<PlayerData> CallbackOnSquished;
	public System.Action< PlayerData, int > CallbackOnSwitchFlipped;
	public System.Action<PlayerData> CallbackOnEnterHostileMech;
	public System.Action<PlayerData, PlayerData> CallbackOnEjectPlayer;

	/// <summary>
	/// -1 until AssignInput or AssignNetworkId sets it.
	/// </summary>
	private int 		m_id = -1;
	/// <summary>
	/// Stays -1 when no shared device is given, and is reset to -1 for remote players.
	/// </summary>
	private int			m_sharedInputId = -1;
	/// <summary>
	/// Non-negative once assigned. While online and still negative, GetWaitingForNetworkId holds
	/// back GameObject creation.
	/// </summary>
	private int 		m_networkId = -1;
	private bool 		m_assigned = false;
	private PlayerInput m_input = null;
	private string 		m_name = string.Empty;
	/// <summary>
	/// -1 means no team. GetTeam then falls back to team 0, and GetReady reports false.
	/// </summary>
	private int			m_teamId = -1;
	private bool		m_ready = false;
	/// <summary>
	/// Decides whether the set methods broadcast and whether input comes from the device or the
	/// network.
	/// </summary>
	private bool		m_local = true;
	private Color m_colorSkin = Color.white;
	private List<PlayerPartData> m_playerParts = new List<PlayerPartData>();
	private float		m_playerScale = 1.0f;

	/// <summary>
	/// Stops a second spawn in the gap between OnCreatingGameObject and SetGameObject.
	/// </summary>
	private bool 		m_creatingGameObject = false;
	private GameObject	m_gameObject = null;
    private Player      m_playerObject = null;
	/// <summary>
	/// Last remote input from SetNetInput. m_netAPrev holds the previous fixed step's A state for
	/// press and release edges.
	/// </summary>
	private float 		m_netDirection = 0.0f;
	private bool 		m_netA = false;
	private bool 		m_netAPrev = false;
	/// <summary>
	/// Raw part bytes as received, one per ePart entry, returned unchanged by
	/// GetPlayerPartsByteArray.
	/// </summary>
	private byte[] 		m_playerPartIds;	// for net save

	public PlayerData()
	{
	}

	public int GetId()
	{
		return m_id;
	}

	public int GetNetworkId()
	{
		return m_networkId;
	}

	public bool HasNetworkId()
	{
		return m_networkId >= 0;
	}

	/// <summary>
	/// True only while online without an id, so offline play never waits.
	/// </summary>
	public bool GetWaitingForNetworkId()
	{
		return m_networkId < 0 && Systems.Net.IsOnline;
	}

	public PlayerInput GetInput()
	{
		return m_input;
	}

	public int GetSharedInputDeviceId()
	{
		return m_sharedInputId;
	}

	public string GetName()
	{
		return m_name;
	}

	public void SetName( string name )
	{
		m_name = name;
	}

	public void OnCreatingGameObject()
	{
		m_creatingGameObject = true;
	}

	public bool GetNeedsGameObject()
	{
		// A GameObject is needed only when the player is assigned, has no object, none is being
		// created, and no network id is pending.
		return m_assigned && !m_creatingGameObject && m_gameObject == null && !GetWaitingForNetworkId();
	}

	public GameObject GetGameObject()
	{
		return m_gameObject;
	}

    public Player GetPlayer()
    {
        return m_playerObject;
    }

	public void SetGameObject( GameObject gameObject )
	{
		m_gameObject = gameObject;
        // gameObject must not be null here. Clearing the creating flag lets GetNeedsGameObject
        // request a new object if this one is later destroyed.
        m_playerObject = gameObject.GetComponent<Player>();
		m_creatingGameObject = false;
	}

	public Color GetSkinColor()
	{
		return m_colorSkin;
	}

	public void SetSkinColor( Color color )
	{
		m_colorSkin = color;
	}

	public List< PlayerPartData > GetPlayerParts()
	{
		return m_playerParts;
	}

	public float GetPlayerScale()
	{
		return m_playerScale;
	}

	public void SetTeamId( int teamId )
	{
		// Only sends the event. m_teamId stays unchanged until NetSetTeam runs, and non-local
		// players do nothing here.
		if ( GetLocal() )	// only call this if an authority!
		{
			Systems.Net.SendGlobalPlayerEvent( eNetEvent.SetPlayerTeam, ReceiverGroup.All, GetId(), teamId );
		}
	}

	public void NetSetTeam( int teamId )
	{
		// Comparing with the old team means a repeated event with the same id fires no callback.
		int oldTeam = m_teamId;
		m_teamId = teamId;

		if ( oldTeam != m_teamId && CallbackOnChangeTeam != null )
		{
			CallbackOnChangeTeam();
		}
	}

	public int GetTeamId()
	{
		return m_teamId;
	}

	public TeamData GetTeam()
	{
		// Any negative id maps to team 0, so callers always get a TeamData.
		if ( m_teamId < 0 )
		{
			return Constants.GetTeam( 0 );
		}
		else
		{
			return Constants.GetTeam( m_teamId );
		}
	}

	public void SetReady( bool ready )
	{
		if ( GetLocal() )	// only call this if an authority!
		{
			Systems.Net.SendGlobalPlayerEvent( eNetEvent.SetPlayerReady, ReceiverGroup.All, GetId(), ready );
		}
	}

	public void NetSetReady( bool ready )
	{
		bool oldReady = m_ready;
		m_ready = ready;

		if ( oldReady != ready && CallbackOnChangeReady != null )
		{
			CallbackOnChangeReady();
		}
	}

	public bool GetReady()
	{
		// Besides the flag, this needs assignment and a team. A teamless player with m_ready set
		// still reads as not ready.
		return m_assigned && m_ready && m_teamId >= 0;
	}

	public Mech GetMech()
	{
		// The mech is looked up by team id. Returns null when SystemGame is not valid.
		return SystemGame.GetValid() ? SystemGame.GetMech( m_teamId ) : null;
	}

	public bool GetLocal()
	{
		return m_local;
	}

	public void OnSquished()
	{
		if ( CallbackOnSquished != null )
		{
			CallbackOnSquished( this );
		}
	}

	public void OnSwitchFlipped( int mechId )
	{
		if ( CallbackOnSwitchFlipped != null )
		{
			CallbackOnSwitchFlipped( this, mechId );
		}
	}

	public void OnEnterHostileMech()
	{
		if ( CallbackOnEnterHostileMech != null )
		{
			CallbackOnEnterHostileMech( this );
		}
	}
	
	public void OnEjectPlayer( PlayerData otherPlayer )
	{
		if ( CallbackOnEjectPlayer != null )
		{
			CallbackOnEjectPlayer( this, otherPlayer );
		}
	}

    /// <summary>
    /// The order fixes each byte's position in the network part array. Count (7) is the array
    /// length.
    /// </summary>
    enum ePart
    {
        Body,
        Head,
        Legs,
        Arms,
        Hat,
        Belt,
        Skin,
        Count,
    }

	public void SelectRandomBodyParts()
	{
		// Only the local authority picks an appearance. It reaches m_playerParts only through
		// NetSetPlayerParts.
		if ( !GetLocal() )
		{
			return;
		}

		//do a random body
		m_playerScale = UnityEngine.Random.Range( 0.9f, 1.1111f );

		// Scale travels as a short and is converted back on receipt. The stored scale is the
		// round-tripped value, not this float.
		short playerScaleShort = SystemReplay.ConvertScale( m_playerScale );
		// Entries must follow ePart order. The last entry indexes m_skinColors, not a part list.
		byte[] partIndices = new byte[ (int)ePart.Count ]
        {
			(byte)Constants.Get.GetRandomPlayerBody(),	(byte)Constants.Get.GetRandomPlayerHead(),	(byte)Constants.Get.GetRandomPlayerLeg(),
			(byte)Constants.Get.GetRandomPlayerArm(),	(byte)Constants.Get.GetRandomPlayerHat(),	(byte)Constants.Get.GetRandomPlayerBelt(),
			(byte)UnityEngine.Random.Range( 0, Constants.Get.m_skinColors.Length )
		};

		Systems.Net.SendGlobalPlayerEvent( eNetEvent.SetPlayerParts, ReceiverGroup.All, GetId(), partIndices, playerScaleShort );
	}

	public byte[] GetPlayerPartsByteArray()
	{
		return m_playerPartIds;
	}

	public void NetSetPlayerParts( byte[] parts, short scale )
	{
		m_playerPartIds = parts;
		// Parts and scale are reset before validation. A null or short array leaves no parts,
		// scale 1 and no CallbackOnChangeParts call.
		m_playerParts.Clear();
		m_playerScale = 1.0f;

		if ( m_playerPartIds == null || m_playerPartIds.Length < (int)ePart.Count )
		{
			return;
		}

		m_playerScale = SystemReplay.ConvertScale( scale );

		// Bytes give indices 0..255. An index past its list skips that part; for example, head
		// byte 12 with 10 heads adds no head.
		int	bodyIndex = m_playerPartIds[ (int)ePart.Body ];
		int headIndex = m_playerPartIds[ (int)ePart.Head ];
		int	legIndex = m_playerPartIds[ (int)ePart.Legs ];
		int armIndex = m_playerPartIds[ (int)ePart.Arms ];
		int	hatIndex = m_playerPartIds[ (int)ePart.Hat ];
		int beltIndex = m_playerPartIds[ (int)ePart.Belt ];
		int skinIndex = m_playerPartIds[ (int)ePart.Skin ];

		// Add parts based on the index pairs
		if ( bodyIndex < Constants.Get.m_playerBodies.Count )
		{
			m_playerParts.Add( Constants.Get.m_playerBodies[ bodyIndex ] );
		}

		if ( headIndex < Constants.Get.m_playerHeads.Count )
		{
			m_playerParts.Add( Constants.Get.m_playerHeads[ headIndex ] );
		}

		if ( legIndex < Constants.Get.m_playerLegs.Count )
		{
			m_playerParts.Add( Constants.Get.m_playerLegs[ legIndex ] );
		}

		if ( armIndex < Constants.Get.m_playerArms.Count )
		{
			m_playerParts.Add( Constants.Get.m_playerArms[ armIndex ] );
		}

		if ( hatIndex < Constants.Get.m_playerHats.Count )
		{
			m_playerParts.Add( Constants.Get.m_playerHats[ hatIndex ] );
		}

		if ( beltIndex < Constants.Get.m_playerBelts.Count )
		{
			m_playerParts.Add( Constants.Get.m_playerBelts[ beltIndex ] );
		}

		if( skinIndex < Constants.Get.m_skinColors.Length )
		{
			// An out-of-range skin index keeps the previous skin colour.
			SetSkinColor( Constants.Get.m_skinColors[ skinIndex ] );
		}

		if ( CallbackOnChangeParts != null )
		{
			CallbackOnChangeParts();
		}
	}

	public void AssignInput( int localId, PlayerInput input, int sharedInputId = -1 )
	{
		// m_networkId keeps whatever value it had before.
		m_assigned = true;
		m_id = localId;
		m_input = input;
		m_sharedInputId = sharedInputId;
		m_local = true;
	}

	public void AssignNetworkId( int playerId, int networkId )
	{
		m_assigned = true;
		m_id = playerId;
		m_networkId = networkId;
		// The player is local when offline, when networkId is -1, or when it matches this client's
		// Photon player ID. Remote players drop any device, so only network input applies.
		m_local = Systems.Net.IsOffline || m_networkId == -1 || PhotonNetwork.player.ID == m_networkId;
		if ( !m_local )
		{
			m_input = null;
			m_sharedInputId = -1;
		}
	}

	public void Unassign()
	{
		m_assigned = false;
	}

	public bool GetAssigned()
	{
		return m_assigned;
	}

	public void SetNetInput( float direction, bool buttonA )
	{
		m_netDirection = direction;
		m_netA = buttonA;
	}

	public void OnNetInputFixedUpdate()
	{
		// Run once per fixed step. Until it runs, GetButtonPressedA stays true after a press, and
		// GetButtonReleasedA stays true after a release.
		m_netAPrev = m_netA;
	}

	public Vector2 GetDirection()
	{
		// Local players without input or focus get zero. Remote players get only a horizontal
		// axis.
		if ( UseLocalInput() )
		{
			return m_input.Direction.Vector;
		}
		else if ( !m_local )
		{
			return new Vector2( m_netDirection, 0.0f );
		}

		return Vector2.zero;
	}

	public float GetMoveInput()
	{
		Vector2 dir = GetDirection();
		// Dead zone of 0.05: x = 0.3 gives 1, and x = -0.02 gives 0.
		if ( dir.x > 0.05f )
		{
			return 1.0f;
		}
		else if ( dir.x < -0.05f )
		{
			return -1.0f;
		}
		return 0.0f;
	}

	public bool GetButtonA()
	{
		if ( UseLocalInput() )
		{
			return m_input.ButtonA.IsPressed;
		}
		else if ( !m_local )
		{
			return m_netA;
		}

		return false;
	}

	public bool GetButtonPressedA()
	{
		if ( UseLocalInput() )
		{
			return m_input.ButtonA.WasPressed;
		}
		else if ( !m_local )
		{
			return m_netA && !m_netAPrev;
		}
		
		return false;
	}

	public bool GetButtonReleasedA()
	{
		if ( UseLocalInput() )
		{
			return m_input.ButtonA.WasReleased;
		}
		else if ( !m_local )
		{
			return !m_netA && m_netAPrev;
		}
		
		return false;
	}

	public bool GetButtonB()
	{
		// B has no network path, so remote players always read false.
		return UseLocalInput() ? m_input.ButtonB.IsPressed : false;  
	}

	public bool GetButtonPressedB()
	{
		return UseLocalInput() ? m_input.ButtonB.WasPressed : false;  
	}

	public bool GetButtonReleasedB()
	{
		return UseLocalInput() ? m_input.ButtonB.WasReleased : false;
	}

	private bool UseLocalInput()
	{
		// False when the GUI is missing or the game lacks focus, which makes every local query
		// return neutral values.
		return m_input != null && m_local && Systems.Gui != null && Systems.Gui.GetGameHasFocus();
	}
}
