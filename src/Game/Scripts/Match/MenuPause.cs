/*
 * Pause menu for a match. Opening it pauses game time only when offline, plays the pause sound
 * and, if the player is in a party, opens a party menu unless one is already shown. Resume starts
 * the Exit state and removes both menus after a short delay; options open as their own GUI item
 * and close through a back callback; quit either leaves at once or asks first. Destroying the menu
 * unpauses time and removes the party menu it opened.
 */
using UnityEngine;

public class MenuPause : GuiStackItem
{
    /// <summary>
    /// Set only when this menu added the party menu itself, so it removes only a party menu it
    /// owns.
    /// </summary>
    private GuiStackItem m_partyMenu;

    protected override void Start()
    {
        base.Start();
        // Online play keeps running behind the menu; only an offline game is paused.
        if( Systems.Net.IsOffline )
            Systems.Time.PauseGame();

        SystemAudio.Play("SoundPause");
        if (Systems.Net.PartyState != SystemNet.ePartyState.None && !Systems.Gui.HasItem("MenuParty"))
            m_partyMenu = Systems.Gui.Add("MenuParty");
    }

    void OnDestroy()
    {
        // Checked rather than assumed, since Start pauses only offline and Resume may already have
        // unpaused.
        if( Systems.Time.Paused )
            Systems.Time.UnPauseGame();

        if (m_partyMenu != null)
            Systems.Gui.Remove(m_partyMenu.gameObject);
    }

    void MsgOptions()
    {
        var opts = Systems.Gui.Add("MenuPauseOptions");

        opts.GetComponentInChildren<MenuOptions>().CallbackOnBack += OnOptionsBack;
    }

    void MsgQuit()
    {
        // Offline quits at once. Online, a Yes/No prompt that calls PromptQuit guards a party
        // member, a host with other members, and, outside a lobby, a public match; every other
        // case quits at once.
        if (Systems.Net.IsOnline)
        {
            if (Systems.Lobby != null)
            {
                if (Systems.Net.PartyState == SystemNet.ePartyState.Member)
                    GuiPrompt.Show("Leave the Lobby?", "You will leave your current party and return to the main menu.\n\nAre you sure?", "Yes", PromptQuit, "No");
                else if (Systems.Net.PartyState == SystemNet.ePartyState.Host && Systems.Net.GetPartySize() > 1)
                    GuiPrompt.Show("Leave the Lobby?", "Your party will be returned to the main menu.\n\nAre you sure?", "Yes", PromptQuit, "No");
                else
                    Systems.Match.QuitMatch();
            }
            else
            {
                if (Systems.Net.PartyState == SystemNet.ePartyState.Member)
                    GuiPrompt.Show("Leave the match?", "Abandon your party and exit the match?", "Yes", PromptQuit, "No");
                else if (Systems.Net.PartyState == SystemNet.ePartyState.Host && Systems.Net.GetPartySize() > 1)
                {
                    if (Systems.Net.IsPublic)
                        GuiPrompt.Show("Forfeit the match?", "Your party will forfeit the match and return to the main menu.\n\nAre you sure?", "Yes", PromptQuit, "No");
                    else
                        GuiPrompt.Show("Leave the match?", "Your party will be returned to the main menu.\n\nAre you sure?", "Yes", PromptQuit, "No");
                }
                else if (Systems.Net.IsPublic)
                    GuiPrompt.Show("Forfeit the match?", "Return to menu and forfeit the match?", "Yes", PromptQuit, "No");
                else
                    Systems.Match.QuitMatch();
            }
        }
        else
            Systems.Match.QuitMatch();
    }

    void PromptQuit()
    {
        Systems.Match.QuitMatch();
    }

    void MsgResume()
    {
        GetComponent<StateMachine>().SetState("Exit");
        OnLoseFocus();
        SystemAudio.Play("SoundPause");
        // Removal waits 0.1 seconds so the Exit state has begun before Hide removes this menu and
        // the party menu.
        Invoke("Hide", 0.1f);

        if (Systems.Net.IsOffline && Systems.Time.Paused)
            Systems.Time.UnPauseGame();

        if (m_partyMenu != null)
        {
            m_partyMenu.GetComponent<StateMachine>().SetState("Exit");
        }
    }

    void OnOptionsBack()
    {
        Systems.Gui.Remove("MenuPauseOptions");
    }

    void Hide()
    {
        Systems.Gui.Remove("MenuPause");
        if (m_partyMenu != null)
            Systems.Gui.Remove(m_partyMenu.gameObject);
    }
}
