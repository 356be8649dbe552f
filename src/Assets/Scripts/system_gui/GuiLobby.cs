/*
 * Each frame, maps the lobby's ready state onto three texts: status, countdown and ready. It does
 * nothing while Systems.Lobby is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiLobby : MonoBehaviour
{
	[SerializeField] private Text m_textStatus;			// Searching for opponent..
	[SerializeField] private Text m_textCountdown;		// 5
	[SerializeField] private Text m_textReady;			// READY

	private void Start()
	{
		
	}

	private void Update()
	{
		if(Systems.Lobby == null)
		{
			return;
		}

		// Update the status text
		SystemLobby.eReadyState state = Systems.Lobby.GetReadyState();
		// The status text is shown only for states ordered before ReadyTimer in the enum, so the
		// enum's order decides when it hides.
		m_textStatus.gameObject.SetActive(state < SystemLobby.eReadyState.ReadyTimer);
		m_textCountdown.gameObject.SetActive(state == SystemLobby.eReadyState.ReadyTimer);
		m_textReady.gameObject.SetActive(state == SystemLobby.eReadyState.Ready);

		switch(state)
		{
			case SystemLobby.eReadyState.NotEnoughLocalPlayers:
				m_textStatus.text = "     PRESS <color=#70d0abff>JUMP</color> TO JOIN";
				break;
				
			case SystemLobby.eReadyState.SearchingForOpponent:
				m_textStatus.text = "FINDING OPPONENTS";
				break;

			case SystemLobby.eReadyState.WaitingForFriends:
				m_textStatus.text = "WAITING FOR FRIENDS TO JOIN";
				break;

			case SystemLobby.eReadyState.WaitingForNetPlayers:
				m_textStatus.text = "WAITING FOR REMOTE PLAYERS";
				break;

			case SystemLobby.eReadyState.ChoosingTeams:
                m_textStatus.text = "       <color=#ff76a2ff>CHOOSE</color> YOUR <color=#3ebd82ff>TEAMS</color>";
				break;

			case SystemLobby.eReadyState.WaitingForReadyButton:
                m_textStatus.text = "      READY UP";
				break;

			case SystemLobby.eReadyState.ReadyTimer:
				// Rounds the remaining time up, so 4.1 shows 5 and 0.2 shows 1. The floor of 1
				// matters because the "##" format turns 0 into an empty string.
				int seconds = Mathf.Max(1, Mathf.CeilToInt(Systems.Lobby.GetCountdownTimer()));
				m_textCountdown.text = seconds.ToString("##");
				break;

			case SystemLobby.eReadyState.Ready:
				m_textReady.text = "STARTING\nMATCH";
				break;
		}
	}
}
