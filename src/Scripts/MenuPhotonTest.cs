/*
 * Test lobby drawn with immediate-mode GUI over Photon. It seeds a player name from Steam or the
 * OS account, pushes edits to Photon, and shows one screen per connection stage, from offline play
 * choices through connecting and joining to the room's player list. Only the master client gets a
 * button that loads the test scene, and Cancel disconnects once connected.
 */
using System;
using UnityEngine;

public class MenuPhotonTest : MonoBehaviour
{
    private string m_playerName = "Regular Human";

    void Start()
    {
        if( SystemSteam.Initialized )
        {
            m_playerName = SystemSteam.GetPersonaName();
        }
        else
        {
            m_playerName = Environment.UserName;
        }
    }

    /// <summary>
    /// Displays the player name field and applies a changed name.
    /// </summary>
    void OnGuiPlayerName()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Player Name: ");
        m_playerName = GUILayout.TextField(m_playerName);

        // The empty check keeps the last non-empty name on Photon while the field is cleared
        // during editing.
        if( m_playerName != PhotonNetwork.playerName && !string.IsNullOrEmpty(m_playerName) )
        {
            PhotonNetwork.playerName = m_playerName;
        }

        GUILayout.EndHorizontal();
    }

    void OnGUI()
    {
        // This is a 500-wide column centred horizontally, e.g. x = 710 on a 1920 screen, running
        // from 80 pixels down to the bottom of the screen.
        GUILayout.BeginArea( new Rect( Screen.width / 2 - 250, 80, 500, Screen.height - 80 ) );
        GUILayout.Space(10.0f);

        OnGuiPlayerName();

        GUILayout.Space(10.0f);

        // Offline mode is checked before connection state, so neither Connecting nor Cancel is
        // shown while offline.
        if( PhotonNetwork.offlineMode )
        {
            GUILayout.BeginHorizontal();
            if( GUILayout.Button( "Play Online" ) )
            {
                Systems.Net.StartMatchmakingPublic();
            }
            if( GUILayout.Button( "Play Offline" ) )
            {
                PhotonNetwork.LoadLevel("SceneTestRobin");
            }
            GUILayout.EndHorizontal();
        }
        else if(!PhotonNetwork.connected)
        {
            GUILayout.Label( "Connecting..." );
        }
        else
        {
            if( !PhotonNetwork.inRoom )
            {
                if( Systems.Net.RoomState == SystemNet.eRoomState.Joining )
                {
                    GUILayout.Label( "Joining Game..." );
                }
                else if( Systems.Net.RoomState == SystemNet.eRoomState.Creating )
                {
                    GUILayout.Label( "Creating New Game..." );
                }
                else
                {
                    GUILayout.Label( "Error: Not in room and not connecting" );
                }
            }
            else 
            {
                // The list starts with the local text field's name and appears only when other
                // players are present.
                if( PhotonNetwork.otherPlayers.Length > 0 )
                {
                    string players = "Players: ";
                    players += m_playerName;
                    foreach( PhotonPlayer otherPlayer in PhotonNetwork.otherPlayers )
                    {
                        players += ", " + otherPlayer.NickName;
                    }
                    GUILayout.Label(players);
                }

                GUILayout.Space(10.0f);

                // if you're the host
                if( PhotonNetwork.isMasterClient )
                {
                    // offer the "Ready" button
                    if( GUILayout.Button( "Ready" ) )
                    {
                        PhotonNetwork.LoadLevel("SceneTestRobin");
                    }
                }
            }

            // Cancel is drawn both inside a room and while joining or creating one.
            GUILayout.Space(10.0f);
            if( GUILayout.Button("Cancel") )
            {
                Systems.Net.Disconnect();
            }
        }

        GUILayout.EndArea();
    }
}
