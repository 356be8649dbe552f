/*
 * Holds one menu entry's label, message and description, and recolours its label whenever its
 * enabled or selected flag changes. SetData fills an entry from runtime data and finds the Text
 * among its children when none was assigned. Selection and visibility are separate: visibility is
 * the GameObject's own active flag, and selection is only a colour.
 */
using UnityEngine;
using UnityEngine.UI;

// An entry of a ListMenu: a label, the message sent when it is chosen, and a description of it.
// Its id (for the owner's enum) is the object's name.
public class ListMenuItem : MonoBehaviour
{
    [SerializeField] protected Text m_text;
    [SerializeField] protected string m_message = string.Empty;
    [SerializeField] protected string m_description = string.Empty;
    [SerializeField] protected bool m_enabled = true;

    [SerializeField] protected Color m_colorNormal = Color.white;
    [SerializeField] protected Color m_colorSelected = Color.yellow;
    [SerializeField] protected Color m_colorDisabled = Color.grey;

    protected bool m_selected;

    public string GetId() { return gameObject.name; }

    /// <summary>
    /// Virtual so subclasses can add conditions; GetSelectable and UpdateVisuals both read it
    /// through this call.
    /// </summary>
    public virtual bool GetEnabled() { return m_enabled; }
    public virtual void SetEnabled( bool enabled ) { m_enabled = enabled; UpdateVisuals(); }

    /// <summary>
    /// Reads activeSelf, so an item under an inactive parent still counts as visible here.
    /// </summary>
    public bool GetVisible() { return gameObject.activeSelf; }
    public void SetVisible( bool visible ) { gameObject.SetActive( visible ); }

    // Can be moved to: shown and enabled
    public bool GetSelectable() { return GetVisible() && GetEnabled(); }

    public bool GetSelected() { return m_selected; }
    /// <summary>
    /// The menu sets this flag; the item only reflects it in its label colour.
    /// </summary>
    public void SetSelected( bool selected ) { m_selected = selected; UpdateVisuals(); }

    public void SetText( string text )
    {
        if ( m_text != null )
            m_text.text = text;
    }

    public string GetMessage() { return m_message; }

    public virtual string GetDescription() { return m_description; }
    public void SetDescription( string description ) { m_description = description; }

    public void SetData( ListMenuItemData data )
    {
        // Found before SetText runs, so the label gets the text even when no Text was assigned in
        // the inspector.
        if ( m_text == null )
            m_text = GetComponentInChildren<Text>();
        SetText( data.m_text );
        m_message = data.m_message;
        m_description = data.m_description;
    }

    protected virtual void UpdateVisuals()
    {
        if ( m_text != null )
            m_text.color = !GetEnabled() ? m_colorDisabled : ( m_selected ? m_colorSelected : m_colorNormal );
    }
}
