/*
 * Base behaviour for GUI objects kept on a stack. It holds the settings the manager reads: sort
 * order, whether input stops here, and whether the object survives scene loads. When told it lost
 * focus, it either deactivates the whole object or switches off its active child list menus, as
 * m_actionOnDefocus chooses. When told it gained focus, it undoes only what the loss did, using
 * m_hiddenOnDefocus and m_disabledMenues as the record. Start can snap the object to the origin
 * and register it with Systems.Gui.
 */
using UnityEngine;
using System.Collections.Generic;

// Any gui based object that uses the gui stack should extend this class.
// This lets you define ordering and whether input is passed further down the stack.
public class GuiStackItem : MonoBehaviour
{
    public enum eActionOnDefocus
    {
        None,
        Disable,
        DisableInput,
    }

    [Tooltip("Higher number = on top")]
    [SerializeField]
    private int m_sortOrder;
    [Tooltip("Whether input is consumed by this gui item, or whether it continues further down the stack")]
    [SerializeField]
    private bool m_takesFocus;
    [Tooltip("Whether item is disabled, or has menu input disabled when not at top of stack")]
    [SerializeField]
    private eActionOnDefocus m_actionOnDefocus;
    [Tooltip("Whether item remains between scenes")]
    [SerializeField]
    private bool m_dontDestroyOnLoad;
    [Tooltip("Whether it's automatically added to the guimanager on Start. Do this for menues placed in scenes")]
    [SerializeField]
    private bool m_autoAddToManager;
    [SerializeField]
    private bool m_moveToOriginOnAwake;

    private bool m_hasFocus = true;
    /// <summary>
    /// Set only when OnLoseFocus itself deactivated the object, so OnGainFocus never reactivates an
    /// object hidden by other code.
    /// </summary>
    private bool m_hiddenOnDefocus;
    /// <summary>
    /// Menus this item switched off on defocus; created on first use and emptied once they are
    /// re-enabled.
    /// </summary>
    private List<ListMenu> m_disabledMenues;

    public int GetSortOrder() { return m_sortOrder; }
    public bool GetTakesFocus() { return m_takesFocus; }
    public void SetTakesFocus(bool takesFocus) { m_takesFocus = takesFocus; }
    public bool GetHasFocus() { return m_hasFocus; }
    public bool GetDontDestroyOnLoad() { return m_dontDestroyOnLoad; }

    // Override this function if you want custom actions when you gain/lose focus
    public virtual void OnGainFocus()
    {
        m_hasFocus = true;

        // See what we can reenable
        if (m_actionOnDefocus == eActionOnDefocus.Disable && m_hiddenOnDefocus)
        {
            gameObject.SetActive(true);
            m_hiddenOnDefocus = false;
        }
        else if (m_actionOnDefocus == eActionOnDefocus.DisableInput)
        {
            if (m_disabledMenues != null)
            {
                foreach (var menu in m_disabledMenues)
                {
                    // Menus destroyed while defocused compare equal to null in Unity and are
                    // skipped.
                    if (menu != null)
                        menu.SetMenuActive(true);
                }
                m_disabledMenues.Clear();
            }
        }
    }
    public virtual void OnLoseFocus()
    {
        m_hasFocus = false;

        // See what we can disable
        if (m_actionOnDefocus == eActionOnDefocus.Disable && !m_hiddenOnDefocus)
        {
            gameObject.SetActive(false);
            m_hiddenOnDefocus = true;
        }
        else if (m_actionOnDefocus == eActionOnDefocus.DisableInput)
        {
            // Find all listmenues that are active and disable them, we re-enable on gaining focus
            var listMenues = GetComponentsInChildren<ListMenu>();
            if (m_disabledMenues == null)
                m_disabledMenues = new List<ListMenu>();

            // GetComponentsInChildren with no arguments skips inactive children, and only menus
            // active right now are recorded, so menus already off stay off when focus returns.
            foreach (var listMenu in listMenues)
            {
                if (listMenu.GetMenuActive())
                {
                    m_disabledMenues.Add(listMenu);
                    listMenu.SetMenuActive(false);
                }
            }
        }
    }

    protected virtual void Start()
    {
        // Despite the flag's name this runs in Start; x and y become zero while z is kept.
        if (m_moveToOriginOnAwake)
        {
            transform.position = Vector2.zero.WithZ(transform.position.z);
        }

        if (m_autoAddToManager)
        {
            // With no GUI system present, registration is skipped without error.
            if (Systems.Gui == null)
                return;

            Systems.Gui.AddGuiStackInstance(this);
        }
    }
}
