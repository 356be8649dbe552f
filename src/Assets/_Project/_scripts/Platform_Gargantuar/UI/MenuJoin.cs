/*
 * Runs the pre-match lobby screen. It keeps a list of MenuJoinPlayer rows in step with local
 * players, remote Photon players and lobby friends, and reads each local player's input to join,
 * pick a team, ready up or leave. From everyone's readiness it derives an eReadyState. Update
 * picks which of UpdateJoin, UpdatePlayerList and UpdateReady run from that state and shows a
 * matching status line. Once the conditions hold for READY_WAIT seconds, the owner either starts a
 * public match or switches the StateMachine to arena selection, where MsgArena or MsgArenaRandom
 * start the match. Reset must run before Update, which uses the placeholder row it creates.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuJoin : MonoBehaviour
{
	/// <summary>
	/// Seconds the ready conditions must hold before the match starts or arena selection opens.
	/// </summary>
	static readonly float READY_WAIT = 0.8f;

	enum eState
	{
		Join,
		Arenas,
	}

	/// <summary>
	/// Declaration order matters: Update and UpdateReady compare these values with &lt; and &lt;=.
	/// Every state before ReadyTimer still takes join input, and every state up to ReadyTimer is
	/// re-evaluated each frame.
	/// </summary>
	enum eReadyState
	{
		NoLocalPlayers, // Waiting for players to press JUMP button
		NotEnoughPlayers, // There are not enough players to start the match
		LocalNotReady, // There are players that need to select a team (on both sides) and press the JUMP button
		WaitingForNetPlayers, // Waiting for players to be ready
		TeamsUnbalanced, // All players are not on a team
		ReadyTimer, // Timer before game starts
		Ready, //Game is ready to start
		Arenas, // The host is selecting an arena
	}
	[SerializeField]
	private RectTransform m_playerContainer;
	[SerializeField]
	private Text m_txtStatus;
	[SerializeField]
	private MenuJoinPlayer m_prefabPlayer;
	[SerializeField]
	private ListMenu m_menuArenas;
	public System.Action CallbackOnBack;
	
	List<MenuJoinPlayer> m_menuPlayers = new List<MenuJoinPlayer>();	
	float m_readyTime = 0.0f;
	bool m_localReady = false;
	StateMachine m_states;
	eReadyState m_readyState = eReadyState.NoLocalPlayers;
	/// <summary>
	/// Placeholder row with no player data, created by Reset. Update hides it once the countdown
	/// starts, or while remote players and at least one local player are both present.
	/// </summary>
	MenuJoinPlayer m_itemJumpToJoin;

	public void ShowPublicLobby()
	{
		Systems.Net.StartMatchmakingPublic();
		Reset();
		gameObject.SetActive( true );
	}

	public void ShowPrivateLobby()
	{
		if ( Systems.Net.PartyState == SystemNet.ePartyState.Host )
		{
			Systems.Net.StartMatchmakingPrivate();
		}
		Reset();
		gameObject.SetActive( true );
	}

	public void ShowRematchLobby()
	{
		Reset();
		gameObject.SetActive( true );
	}

	public void ShowFriendLobby()
	{
		Reset();
		gameObject.SetActive( true );
	}

	/// <summary>
	/// Destroys every row, the old placeholder included, and leaves a fresh placeholder as the only
	/// entry.
	/// </summary>
	void Reset()
	{
		//delete all old ones
		foreach ( MenuJoinPlayer player in m_menuPlayers )
		{
			Destroy( player.gameObject );
		}
		m_menuPlayers.Clear();

		//add "press jump to join" object
		GameObject go = Instantiate( m_prefabPlayer.gameObject, m_playerContainer.transform ) ;
		m_itemJumpToJoin = go.GetComponent<MenuJoinPlayer>();
		m_menuPlayers.Add( m_itemJumpToJoin );
	}

	void Start () 
	{
		m_states = GetComponent<StateMachine>();
		m_states.SetState<eState>( eState.Join );
		Reset();

		//setup arenas
		foreach ( ArenaData arena in Singleton<Constants>.Get.m_arenas )
		{
			m_menuArenas.AddItem( new ListMenuItemData() { m_text = arena.m_name, m_message = "MsgArena", m_description = arena.m_description }, false );
		}

		//skip to "ready" if in rematch
		if ( Systems.Match.GetMatchCompleteOption() == SystemMatch.eMatchCompleteOption.Rematch )
		{
			Update();
			m_readyTime = READY_WAIT;
			Update();
		}
	}	

	void Update () 
	{
		// Join input is taken only before the countdown; from ReadyTimer on, the rows are still
		// refreshed but local presses are ignored. UpdateReady stops running once Ready or Arenas
		// is reached, so that state then stays fixed.
		if ( m_readyState < eReadyState.ReadyTimer )
			UpdateJoin();
		else
			UpdatePlayerList();

		if ( m_readyState <= eReadyState.ReadyTimer )
			UpdateReady();

		string status = string.Empty;
		switch ( m_readyState )
		{
			case eReadyState.NoLocalPlayers:
				status = "Press JUMP to join";
				break;
			case eReadyState.NotEnoughPlayers:
			case eReadyState.LocalNotReady:
			case eReadyState.TeamsUnbalanced:
				status = "Choose your teams";
				break;
			case eReadyState.WaitingForNetPlayers:
				status = "Waiting for players...";
				break;
			case eReadyState.ReadyTimer:
			case eReadyState.Ready:
				// Clients of a private lobby wait for the owner, who picks the arena.
				if ( !Systems.Net.IsOwner && !Systems.Net.IsPublic )
					status = "Waiting for host to select arena...";
				else if ( Systems.Net.IsOnline )
					status = "Starting Match...";
				else
					status = "Ready...";
				break;
			case eReadyState.Arenas:
				status = m_menuArenas.GetSelectedDescription();
				break;
		}
		m_txtStatus.text = status;

		bool showJumpToJoinPlayer = m_readyState >= eReadyState.ReadyTimer;
		if ( !showJumpToJoinPlayer )
		{
			showJumpToJoinPlayer = PhotonNetwork.otherPlayers.Length > 0 && SystemPlayers.GetNumLocalPlayers() > 0;
		}

		m_itemJumpToJoin.gameObject.SetActive( !showJumpToJoinPlayer );
	}

	void UpdateJoin()
	{
		//assign players that have entered
		Singleton<SystemPlayers>.Get.UpdateAssignPlayersOnButtonPress();

		UpdatePlayerList();

		//parse local controls
		PlayerInput menuBackInput;
		// Back leaves the lobby when no local player has joined. It also leaves when the press
		// came from the primary keyboard and no player holds that device, so a keyboard player
		// must unjoin before the keyboard can exit.
		if ( SystemInput.GetMenuInputDown( eInputButton.MenuBack, out menuBackInput ) )
		{
			//prevent exit until keyboard primary is free
			if ( SystemPlayers.GetNumLocalPlayers() == 0 || ( menuBackInput.GetDeviceId() == eInputDevice.KeyboardPrimary && SystemPlayers.GetPlayer( eInputDevice.KeyboardPrimary ) == null ) )
			{
				ExitJoinMenu();
				return;
			}
		}
		foreach ( MenuJoinPlayer joinPlayer in m_menuPlayers )
		{
			PlayerData playerData = joinPlayer.GetPlayerData();
			if ( playerData == null || !playerData.GetLocal() )
				continue;

			// A ready player can only unready with Back or B, or reroll body parts with A.
			if ( playerData.GetReady() )
			{
				if ( playerData.GetInput().MenuBack.WasPressed || playerData.GetInput().ButtonB.WasPressed )
				{
					playerData.SetReady( false );
					joinPlayer.Unready();
				}
				else if ( playerData.GetInput().ButtonA.WasPressed )
				{
					playerData.SelectRandomBodyParts();
				}
			}
			else
			{
				// A non-negative home team from the network forces every unready local player onto
				// that team; a negative value lets them choose.
				int teamOverride = Systems.Net.GetHomeTeam();
				if ( playerData.GetInput().MenuBack.WasPressed || playerData.GetInput().ButtonB.WasPressed )
				{
					Singleton<SystemPlayers>.Get.UnassignPlayer( playerData );
					joinPlayer.Remove();
				}
				else if ( playerData.GetTeamId() >= 0 && playerData.GetInput().ButtonA.WasPressed )
				{
					joinPlayer.Ready();
				}
				else if( teamOverride < 0 )
				{
					// Left and Right move between three slots: team 0, no team (−1) and team 1.
					// From no team, Left picks 0 and Right picks 1; Right from team 0 or Left from
					// team 1 goes back to no team.
					if ( playerData.GetTeamId() < 0 && playerData.GetInput().Left.WasPressed )
					{
						joinPlayer.SelectTeam( 0 );
					}
					else if ( playerData.GetTeamId() < 0 && playerData.GetInput().Right.WasPressed )
					{
						joinPlayer.SelectTeam( 1 );
					}
					else if ( playerData.GetTeamId() == 0 && playerData.GetInput().Right.WasPressed )
					{
						joinPlayer.SelectTeam( -1 );
					}
					else if ( playerData.GetTeamId() == 1 && playerData.GetInput().Left.WasPressed )
					{
						joinPlayer.SelectTeam( -1 );
					}
				}
				else // team is overriden, cannot choose a different team
				{
					if ( teamOverride != playerData.GetTeamId() )
						joinPlayer.SelectTeam( teamOverride );
				}
			}
		}

		//remove all player items that were removed
		m_menuPlayers.RemoveAll( item => item == null );
	}

	void UpdatePlayerList()
	{
		//remove all null menu players
		m_menuPlayers.RemoveAll( item => item == null );

		//add new players
		List<PlayerData> playerDataList = SystemPlayers.GetPlayers();
		foreach ( PlayerData player in playerDataList )
		{
			// A row is added for each player record not yet shown, each remote Photon player whose
			// ID has no row, and each lobby friend who has no network ID yet.
			if( !m_menuPlayers.Exists( item => item.GetPlayerData() == player ) )
				AddPlayerItem( player );
		}

		PhotonPlayer[] netPlayers = PhotonNetwork.otherPlayers;
		for ( int i = 0; i < netPlayers.Length; ++i )
		{
			PhotonPlayer player = netPlayers[i];
			if ( !m_menuPlayers.Exists( item => item.GetNetworkId() == player.ID ) )
				AddPlayerItem( player.ID );
		}

		// add friends
		string[] friendIds = SystemSteam.GetLobbyPlayerIds();
		foreach ( string friendId in friendIds )
		{
			if ( Systems.Net.GetFriendNetworkId( friendId ) < 0 &&
				 !m_menuPlayers.Exists( item => item.GetNetworkFriendId() == friendId ) )
				AddPlayerItem( friendId );
		}

		//update online steam ids
		if ( Systems.Net.IsOnline )
		{
			foreach ( MenuJoinPlayer menuPlayer in m_menuPlayers )
			{
				menuPlayer.UpdateFriendId();
			}
		}

		//remove left players
		for ( int i = m_menuPlayers.Count - 1; i >= 0; --i )
		{
			bool removePlayerItem = false;
			MenuJoinPlayer menuPlayer = m_menuPlayers[i];
			if ( menuPlayer.GetPlayerData() != null && !menuPlayer.GetPlayerData().GetAssigned() )
			{
				removePlayerItem = true;
			}
			else if ( menuPlayer.GetPlayerData() == null && menuPlayer.GetNetworkId() >= 0 )
			{
				int menuPlayerNetId = menuPlayer.GetNetworkId();
				removePlayerItem = !System.Array.Exists( netPlayers, item => item.ID == menuPlayerNetId );
				removePlayerItem |= m_menuPlayers.Exists( item => item.GetPlayerData() != null && menuPlayerNetId == item.GetNetworkId() );
			}

			if ( removePlayerItem )
			{
				menuPlayer.Remove();
				m_menuPlayers.RemoveAt( i );
			}
		}
	}

	void AddPlayerItem( PlayerData playerData )
	{
		// Local players go before the first row that is not a local player, keeping locals grouped
		// at the top; if every row is local, index 0 is used. Remote players go right after the
		// last row with the same network ID, or at the end. For example, a network-only row for ID
		// 3 at index 2 puts the new row at 3, and the removal pass then drops the network-only
		// row.
		int playerIndex = m_menuPlayers.Count;
		if ( playerData.GetLocal() )
		{
			playerIndex = m_menuPlayers.FindIndex( item => item.GetPlayerData() == null || !item.GetPlayerData().GetLocal() );
			if ( playerIndex < 0 )
				playerIndex = 0;
		}
		else
		{
			playerIndex = m_menuPlayers.FindLastIndex( item => item.GetNetworkId() == playerData.GetNetworkId() );
			if( playerIndex < 0 )
				playerIndex = m_menuPlayers.Count - 1;
			playerIndex++;
		}

		MenuJoinPlayer playerItem = CreatePlayerItem( playerIndex );
		playerItem.SetPlayerData( playerData );
	}

	void AddPlayerItem( int networkId )
	{
		MenuJoinPlayer playerItem = CreatePlayerItem( m_menuPlayers.Count );
		playerItem.SetNetworkId( networkId );
	}

	void AddPlayerItem( string friendId )
	{
		MenuJoinPlayer playerItem = CreatePlayerItem( m_menuPlayers.Count );
		playerItem.SetNetworkFriendId( friendId );
	}

	MenuJoinPlayer CreatePlayerItem( int insertAt )
	{
		//add player item
		GameObject playerItemGo = GameObject.Instantiate( m_prefabPlayer.gameObject, m_playerContainer.transform );
		MenuJoinPlayer playerItem = playerItemGo.GetComponent<MenuJoinPlayer>();
		m_menuPlayers.Insert( insertAt, playerItem );
		playerItemGo.transform.SetSiblingIndex( insertAt );

		return playerItem;
	}

	void ExitJoinMenu()
	{
		// Party members leave the party before the connection is closed, and the parent is
		// notified last.
		if ( Systems.Net.PartyState == SystemNet.ePartyState.Member )
		{
			Systems.Net.LeaveParty();
		}

		//exit online if it is connected
		Systems.Net.Disconnect();

		//notify parent
		if ( CallbackOnBack != null )
			CallbackOnBack();
	}

	void UpdateReady()
	{
		//check for local force ready
		bool readyForce = true;
		int numPlayers = 0;
		int numReadied = 0;
		bool hasTeam0 = false;
		bool hasTeam1 = false;
		foreach ( PlayerData player in SystemPlayers.GetPlayers() )
		{
			if ( player.GetLocal() )
			{
				if ( player.GetReady() )
					numReadied++;
				else
					readyForce = false;
			}

			if ( player.GetReady() )
				numPlayers++;

			if ( player.GetTeamId() == (int) eTeam.Team0 )
				hasTeam0 = true;
			if ( player.GetTeamId() == (int) eTeam.Team1 )
				hasTeam1 = true;
		}

		//check if local finished selecting ready status
		if ( numReadied == 0 )
			readyForce = false;
		// The network is told only when local readiness changes, not every frame.
		if ( readyForce != m_localReady )
		{
			m_localReady = readyForce;
			Systems.Net.SetPlayerReady( readyForce );
		}

		//check ready state
		if ( SystemPlayers.GetNumLocalPlayers() == 0 )
		{
			m_readyState = eReadyState.NoLocalPlayers;
		}
		else if ( SystemPlayers.GetNumPlayers() < 2 )
		{
			m_readyState = eReadyState.NotEnoughPlayers;
		}
		else if ( !m_localReady )
		{
			m_readyState = eReadyState.LocalNotReady;
		}
		else
		{
			//ready state for online
			bool waitingForNetPlayers = Systems.Net.IsOnline &&
				( !Systems.Net.GetAllPlayersReady() || numPlayers < 2 || Systems.Net.GetWaitingForPartyToJoin() );

			//ready state for online and offline
			if ( waitingForNetPlayers )
			{
				m_readyState = eReadyState.WaitingForNetPlayers;
			}
			else if ( !hasTeam0 || !hasTeam1 )
			{
				m_readyState = eReadyState.TeamsUnbalanced;
			}
			else if ( m_readyTime < READY_WAIT )
			{
				m_readyTime += Time.deltaTime;
				m_readyState = eReadyState.ReadyTimer;
			}
			else if ( Systems.Net.IsOwner )
			{
				if ( Systems.Net.IsPublic )
				{
					m_readyState = eReadyState.Ready;
					Systems.Match.StartMatch( -1 );
				}
				else
				{
					m_states.SetState<eState>( eState.Arenas );
					m_readyState = eReadyState.Arenas;
				}
			}
			else
			{
				m_readyState = eReadyState.Ready;
			}
		}

		// Any state before the countdown restarts it, so the conditions must hold for READY_WAIT
		// seconds in a row.
		if ( m_readyState < eReadyState.ReadyTimer )
			m_readyTime = 0.0f;
	}

	void MsgArenaRandom()
	{
		// Passes −1 instead of an arena index, as the public-lobby path in UpdateReady does.
		Systems.Match.StartMatch( -1 );
	}
		
	void MsgArena()
	{
		//skip hidden arena menu item "Random"
		int arenaIndex = m_menuArenas.GetSelectedId() - 1; 
		if ( !Singleton<Constants>.Get.m_arenas.IsIndexValid( arenaIndex ) )
		{
			Debug.LogError( "Invalid arena seleced" );
			return;
		}

		Systems.Match.StartMatch( arenaIndex );
	}
}
