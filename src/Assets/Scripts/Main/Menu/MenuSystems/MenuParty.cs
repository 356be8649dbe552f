/*
 * Shows the current party in the menu: the host name, Steam lobby member names, an invite/cancel
 * button and a region and ping line. Start subscribes to the Steam lobby events and OnDestroy
 * unsubscribes. Each event is deferred with Invoke before CallbackOnPartyChange or
 * CallbackOnPartyLeft are raised and the list is rebuilt. Update handles the invite and leave
 * inputs and also calls UpdatePlayerList every frame. The list compares text and label count
 * first, so layout is rebuilt only when something changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;


public class MenuParty : MonoBehaviour
{
    [SerializeField]
    private Transform m_container = null;
    [SerializeField]
    private Text m_txtHost = null;
    [SerializeField]
    private Text m_txtPing = null;
    [SerializeField]
    private Transform m_containerInvite = null;
    [SerializeField]
    private Transform m_containerCancel = null;
    [SerializeField]
    private Text m_txtCancel = null;
    [SerializeField]
    private GameObject m_prefabFriend = null;

    public Action CallbackOnPartyChange;
    public Action CallbackOnPartyLeft;
    public Action CallbackOnInviteFriends;
    /// <summary>
    /// Set when the invite input is pressed. Cleared by the leave input or when the party is left.
    /// Read through GetUserInvitedFlag.
    /// </summary>
    private bool m_userInvited;
    [SerializeField]
    private bool m_allowCancel = true;

    private List<Text> m_friends = new List<Text>();

    public bool GetUserInvitedFlag() { return m_userInvited; }

    private void Start()
    {
        Systems.Steam.CallbackOnLeftPartyLobby += OnLeftParty;
        Systems.Steam.CallbackOnPartySizeChanged += OnPartyChange;
        Systems.Steam.CallbackOnJoinedPartyLobby += OnPartyChange;
        Systems.Steam.CallbackOnCreatedPartyLobby += OnPartyChange;
        
        UpdatePlayerList();
    }

    private void OnDestroy()
    {
        // Systems.Steam may already be gone when this object is destroyed, so it is checked before
        // the handlers are removed.
        if( Systems.Steam != null )
        {
            Systems.Steam.CallbackOnLeftPartyLobby -= OnLeftParty;
            Systems.Steam.CallbackOnPartySizeChanged -= OnPartyChange;
            Systems.Steam.CallbackOnJoinedPartyLobby -= OnPartyChange;
            Systems.Steam.CallbackOnCreatedPartyLobby -= OnPartyChange;
        }
    }

    private void OnLeftParty()
    {
        // The handling is deferred by name, so the string must match OnLeftPartyDelayed exactly.
        // The leave callback runs before the change callback, and the list is refreshed after
        // both.
        Invoke( "OnLeftPartyDelayed", 0.001f );
    }

    private void OnLeftPartyDelayed()
    {
        m_userInvited = false;
        if( CallbackOnPartyLeft != null )
        {
            CallbackOnPartyLeft();
        }
        if( CallbackOnPartyChange != null )
        {
            CallbackOnPartyChange();
        }
        UpdatePlayerList();
    }

    private void OnPartyChange()
    {
        // Same deferral as OnLeftParty. The string must stay in step with the method name.
        Invoke( "OnPartyChangeDelayed", 0.001f );
    }

    private void OnPartyChangeDelayed()
    {
        if( CallbackOnPartyChange != null )
        {
            CallbackOnPartyChange();
        }
        UpdatePlayerList();
    }

    private void Update()
    {
        // Holding left shift suppresses the invite input.
        if( SystemInput.GetMenuInputDown( eInputButton.PartyInvite ) && !Input.GetKey( KeyCode.LeftShift ) )
        {
            m_userInvited = true;
            // A new party is hosted only when none exists, and the callbacks fire only in that
            // case. The Steam invite overlay is opened whether or not the player is already in a
            // party.
            if( Systems.Net.PartyState == SystemNet.ePartyState.None )
            {
                Systems.Net.HostParty();
                if( CallbackOnInviteFriends != null )
                {
                    CallbackOnInviteFriends();
                }
                if( CallbackOnPartyChange != null )
                {
                    CallbackOnPartyChange();
                }
            }
            SystemSteam.InviteFriends();
        }
        else if( m_allowCancel && SystemInput.GetMenuInputDown( eInputButton.PartyLeave ) )
        {
            m_userInvited = false;
            if( Systems.Net.PartyState != SystemNet.ePartyState.None )
            {
                Systems.Net.LeaveParty();
                if( CallbackOnPartyLeft != null )
                {
                    CallbackOnPartyLeft();
                }
                OnPartyChange();
            }
        }

        if( m_txtPing != null )
        {
            if( Utils.GetTimeIncrementPassed( 1.0f ) )
            {
                // The region and ping text is uppercased before it is shown.
                m_txtPing.text = ( "Region " + PhotonNetwork.CloudRegion.ToString() + "  |  Ping " + PhotonNetwork.GetPing() ).ToUpper();
            }
        }

        UpdatePlayerList();
    }

    private void UpdatePlayerList()
    {
        // The list is not built until the network system and the local player name exist.
        if( Systems.Net == null || Systems.Net.GetPlayerName() == null )
        {
            return;
        }
        bool refreshUI = false;
        bool inGroup = Systems.Net.PartyState != SystemNet.ePartyState.None;
        // A host sees CANCEL and a member sees LEAVE. The button shows only while in a party and
        // when cancelling is allowed.
        m_txtCancel.text = Systems.Net.PartyState == SystemNet.ePartyState.Host ? "CANCEL" : "LEAVE";
        m_containerCancel.gameObject.SetActive( inGroup && m_allowCancel );

        string hostName = SystemNet.Get.GetHostPlayerName();
        // " (Leader)" is appended while the Steam lobby is created or joined, so this text check
        // also catches a change of lobby state.
        if( SystemSteam.GetLobbyState() == SystemSteam.eLobbyState.Created || SystemSteam.GetLobbyState() == SystemSteam.eLobbyState.Joined )
        {
            hostName += " (Leader)";
        }

        if( m_txtHost.text != hostName )
        {
            refreshUI = true;
            m_txtHost.text = hostName;
        }

        List<string> names = SystemSteam.GetLobbyMemberNames();

        if( m_friends.Count != names.Count )
        {
            refreshUI = true;
            // The label list is resized to match the lobby. With 3 names and 5 labels the
            // difference is -2 and the last two labels are destroyed. With 4 names and 1 label it
            // is 3 and three labels are spawned.
            float difference = (float)names.Count - (float)m_friends.Count;
            for( ; difference < 0; ++difference )
            {
                Destroy( m_friends[m_friends.Count - 1].gameObject );
                m_friends.RemoveAt( m_friends.Count - 1 );
            }
            for( ; difference > 0; --difference )
            {
                GameObject go = m_prefabFriend.Spawn( m_container );
                go.transform.localPosition = Vector3.zero;
                m_friends.Add( go.GetComponent<Text>() );
            }
            // The invite container is moved to the end so it stays after the member names.
            m_containerInvite.SetAsLastSibling();
        }

        // After the resize the two counts are equal, so names[i] is always in range.
        for( int i = 0; i < m_friends.Count; ++i )
        {
            if( m_friends[i].text != names[i] )
            {
                refreshUI = true;
                m_friends[i].text = names[i];
            }
        }

        if( refreshUI )
        {
            // The inner container is rebuilt first, then this panel, so the panel's layout uses
            // the container's updated size.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate( m_container.GetComponent<RectTransform>() );
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate( GetComponent<RectTransform>() );
        }
    }
}
