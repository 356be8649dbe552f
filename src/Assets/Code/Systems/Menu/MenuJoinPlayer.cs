/*
 * Drives one slot of the join menu, which shows one of three things: an empty "press to join"
 * prompt, a remote player known only by a network or friend id, or a player with PlayerData whose
 * team and ready state set the colors, arrows and horizontal position. Each setter stores its
 * state and calls UpdateVisuals, which derives everything from m_playerData, m_networkId and
 * m_networkFriendId. While PlayerData is attached, its part-change and team-change callbacks
 * rebuild the child PlayerParts. Those subscriptions are dropped when the data is replaced or the
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuJoinPlayer : MonoBehaviour
{
    [SerializeField] Text m_text;
    [SerializeField] Image m_imgBG;
    [SerializeField] Image m_imgArrowL;
    [SerializeField] Image m_imgArrowR;
    [SerializeField] Color m_colorPressKey = Color.white;
    [SerializeField] Color m_colorSelectNone = Color.white;
    [SerializeField] Color m_colorSelectA = Color.white;
    [SerializeField] Color m_colorSelectB = Color.white;
    [SerializeField] Color m_colorReadyA = Color.white;
    [SerializeField] Color m_colorReadyB = Color.white;
    [SerializeField] Color m_colorPressKeyTxt = Color.white;
    [SerializeField] Color m_colorDefaultTxt = Color.white;
    /// <summary>
    /// Team 0 moves the background to -m_xOffset and team 1 to +m_xOffset; any other team leaves it
    /// at 0.
    /// </summary>
    [SerializeField] float m_xOffset;

    PlayerData m_playerData;
    /// <summary>
    /// -1 means no network id; UpdateVisuals and UpdateFriendId treat any negative value as unset.
    /// </summary>
    private int m_networkId = -1;
    private string m_networkFriendId = string.Empty;

    private void OnChangeParts()
    {
        GetComponentInChildren<PlayerParts>().Inititalise(m_playerData);
    }

    /// <summary>
    /// Unhooks the old data's callbacks before the swap, so a replaced PlayerData no longer
    /// rebuilds this slot's parts. Passing null clears the data but keeps the stored network and
    /// friend ids, so the slot then shows as a remote player if either id is set.
    /// </summary>
    public void SetPlayerData(PlayerData data)
    {
        if (m_playerData != null)
        {
            m_playerData.CallbackOnChangeParts -= OnChangeParts;
            m_playerData.CallbackOnChangeTeam -= OnChangeParts;
        }

        m_playerData = data;

        if (data != null)
        {
            m_text.text = data.GetName();
            m_networkId = data.GetNetworkId();

            if (m_playerData != null)
            {
                m_playerData.CallbackOnChangeParts += OnChangeParts;
                m_playerData.CallbackOnChangeTeam += OnChangeParts;
            }
        }
        // This runs for null as well, so PlayerParts is always reinitialised with whatever data is
        // now attached.
        GetComponentInChildren<PlayerParts>().Inititalise(m_playerData);
        UpdateVisuals();
    }

    public PlayerData GetPlayerData()
    {
        return m_playerData;
    }

    /// <summary>
    /// Prefers the id from assigned PlayerData; otherwise it falls back to the id stored by
    /// SetPlayerData or SetNetworkId.
    /// </summary>
    public int GetNetworkId()
    {
        if(m_playerData != null && m_playerData.GetAssigned())
        {
            return m_playerData.GetNetworkId();
        }
        return m_networkId;
    }
    public void SetNetworkId(int networkId)
    {
        m_networkId = networkId;
        m_text.text = Systems.Net.GetPlayerName(networkId);
        UpdateVisuals();
    }

    public void SetNetworkFriendId(string friendId)
    {
        m_networkFriendId = friendId;
        m_text.text = SystemSteam.GetLobbyPlayerName(friendId);
        UpdateVisuals();
    }

    public string GetNetworkFriendId()
    {
        return m_networkFriendId;
    }

	public void Remove()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Ready, Unready and SelectTeam dereference m_playerData directly, so they require
    /// SetPlayerData to have been given non-null data first.
    /// </summary>
    public void Ready()
    {
        m_playerData.SetReady(true);
        UpdateVisuals();
    }

    public void Unready()
    {
        m_playerData.SetReady(false);
        UpdateVisuals();
    }

    public void SelectTeam(int team)
    {
        m_playerData.SetTeamId(team);
        GetComponentInChildren<PlayerParts>().Inititalise(m_playerData);
        UpdateVisuals();
    }

    /// <summary>
    /// Example: a player on team 1 who is not ready gets the B select color. The right arrow is
    /// hidden, the left one is shown tinted the same color, and the background shifts to
    /// +m_xOffset.
    /// </summary>
    private void UpdateVisuals()
    {
        Color colBG = m_colorSelectNone;
        Color colTxt = m_colorDefaultTxt;
        float offset = 0.0f;

        int assignedTeam = -1;
        if (m_playerData != null)
        {
            bool ready = m_playerData.GetReady();
            assignedTeam = m_playerData.GetTeamId();

            if (ready)
            {
                // Any team other than 0, including unassigned, uses the B ready color.
                colBG = assignedTeam == 0 ? m_colorReadyA : m_colorReadyB;

                m_imgArrowL.gameObject.SetActive(false);
                m_imgArrowR.gameObject.SetActive(false);
            }
            else
            {
                if (assignedTeam == 0)
                {
                    colBG = m_colorSelectA;
                }
                else if (assignedTeam == 1)
                {
                    colBG = m_colorSelectB;
                }

                m_imgArrowL.color = colBG;
                m_imgArrowR.color = colBG;
                // Each arrow is hidden on the side the player already occupies, so an unassigned
                // player sees both arrows.
                m_imgArrowL.gameObject.SetActive(assignedTeam != 0);
                m_imgArrowR.gameObject.SetActive(assignedTeam != 1);
            }

            if(assignedTeam == 0)
            {
                offset = -m_xOffset;
            }
            else if(assignedTeam == 1)
            {
                offset = m_xOffset;
            }
        }
        else if(m_networkId >= 0 || !string.IsNullOrEmpty(m_networkFriendId))
        {
            m_imgArrowL.gameObject.SetActive(false);
            m_imgArrowR.gameObject.SetActive(false);
        }
        else
        {
            colBG = m_colorPressKey;
            colTxt = m_colorPressKeyTxt;
            m_text.text = "Press jump to join";
            m_imgArrowL.gameObject.SetActive(false);
            m_imgArrowR.gameObject.SetActive(false);
        }

        m_imgBG.color = colBG;
        m_text.color = colTxt;
        m_imgBG.rectTransform.anchoredPosition = m_imgBG.rectTransform.anchoredPosition.WithX(offset);
    }

    /// <summary>
    /// Resolves a friend id into a network id only while online, and only for a slot with no
    /// PlayerData and no id yet. SetNetworkId then also refreshes the name and visuals.
    /// </summary>
    public void UpdateFriendId()
    {
        if (Systems.Net.IsOnline && GetPlayerData() == null && GetNetworkId() < 0 && !string.IsNullOrEmpty(GetNetworkFriendId()))
        {
            SetNetworkId(Systems.Net.GetFriendNetworkId(GetNetworkFriendId()));
        }
    }

    void Start()
    {
        UpdateVisuals();
    }

	void OnDestroy()
    {
        if (m_playerData != null)
        {
            m_playerData.CallbackOnChangeParts -= OnChangeParts;
            m_playerData.CallbackOnChangeTeam -= OnChangeParts;
        }
    }

    /// <summary>
    /// The name is copied every frame. Visuals are redrawn each frame except in the slot whose id
    /// matches the local Photon player.
    /// </summary>
    void Update()
    {
        if(m_playerData != null)
        {
            m_text.text = m_playerData.GetName();
            if (GetNetworkId() != PhotonNetwork.player.ID)
            {
                UpdateVisuals();
            }
        }
    }
}
