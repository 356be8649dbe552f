/*
 * Keeps one selected index into a list of item components and turns menu button presses into
 * SendMessage calls named after the selected item. The list is filled once by Initialise, which
 * Awake and every public entry point call first, so items can be queried or added before Awake has
 * run. The selection is repaired lazily: EnsureSelection picks the first selectable item whenever
 * the index is unset or out of range. Select is the only place in this class that marks an item
 * selected, and it unmarks the previous one first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A vertical menu of ListMenuItems driven by menu input: Up/Down move the selection over visible, enabled items,
// MenuOk sends the selected item's message, Left/Right send its message + "Left"/"Right", MenuBack sends "MsgBack".
// Messages go to the owner if one is set, else to this object and its parents (like SendMessageUpwards).
// Items are addressed by the owner's enum: the member name is the item's id.
public class ListMenu : MonoBehaviour
{
    /// <summary>
    /// Sent on MenuBack whichever item is selected, even when none is.
    /// </summary>
    public static readonly string STR_MSGBACK = "MsgBack";

    [SerializeField] private List<ListMenuItem> m_items = new List<ListMenuItem>();  // empty: the child items
    [SerializeField] private GameObject m_owner;
    [SerializeField] private ListMenuItem m_itemPrefab;    // cloned by AddItem
    /// <summary>
    /// While false, Update ignores all input; the selection and item setters still work.
    /// </summary>
    [SerializeField] private bool m_menuActive = true;

    private bool m_initialised;
    private int m_selected = -1;
    /// <summary>
    /// Frame on which the menu last became active or enabled; Update reads no input on that frame.
    /// </summary>
    private int m_activeFrame = -1;

    //--------------------
    // Setup
    //--------------------
    public void SetOwner( GameObject owner ) { m_owner = owner; }

    public void SetMenuActive( bool active )
    {
        // Only a false-to-true change records the frame, so calling this again while already
        // active does not swallow a frame of input.
        if ( active && !m_menuActive )
            m_activeFrame = Time.frameCount;
        m_menuActive = active;
    }

    public bool GetMenuActive() { return m_menuActive; }

    public void AddItem( ListMenuItemData data, bool select )
    {
        // Must run first, so an empty serialized list is filled from the children before the clone
        // is appended.
        Initialise();
        GameObject go = Instantiate( m_itemPrefab.gameObject );
        // The clone is switched on whatever the template's own active state.
        go.SetActive( true );
        go.name = data.m_text;
        // false keeps the clone's local position, rotation and scale instead of preserving its
        // world placement.
        go.transform.SetParent( transform, false );

        ListMenuItem item = go.GetComponent<ListMenuItem>();
        item.SetData( data );
        // A new item starts unselected and becomes selected only through select.
        item.SetSelected( false );
        m_items.Add( item );

        if ( select )
            SetSelectedItem( m_items.Count - 1 );
    }

    //--------------------
    // Items by id
    //--------------------
    public ListMenuItem GetItem<T>( T id ) where T : struct, Enum
    {
        Initialise();
        string name = id.ToString();
        // Matching is by string: the enum member name must equal the item's id, and a renamed
        // member just returns null.
        return m_items.Find( item => item != null && item.GetId() == name );
    }

    public void SetItemEnabled<T>( T id, bool enabled ) where T : struct, Enum
    {
        // Unknown ids are ignored here and in the other setters.
        ListMenuItem item = GetItem( id );
        if ( item != null )
            item.SetEnabled( enabled );
    }

    public void SetItemVisible<T>( T id, bool visible ) where T : struct, Enum
    {
        ListMenuItem item = GetItem( id );
        if ( item != null )
            item.SetVisible( visible );
    }

    public void SetItemText<T>( T id, string text ) where T : struct, Enum
    {
        ListMenuItem item = GetItem( id );
        if ( item != null )
            item.SetText( text );
    }

    public void SetItemDescription<T>( T id, string description ) where T : struct, Enum
    {
        ListMenuItem item = GetItem( id );
        if ( item != null )
            item.SetDescription( description );
    }

    //--------------------
    // Selection
    //--------------------
    // Position of the selected item in the list (hidden items count), -1 if none
    public int GetSelectedId()
    {
        // Calling this may change the selection when none is valid.
        EnsureSelection();
        return m_selected;
    }

    public string GetSelectedDescription()
    {
        EnsureSelection();
        // Empty when no item is selectable, since the index then stays -1.
        return m_items.IsIndexValid( m_selected ) && m_items[m_selected] != null ? m_items[m_selected].GetDescription() : string.Empty;
    }

    // Selects the item at that position, or the next one that can be selected
    public void SetSelectedItem( int index )
    {
        Initialise();
        // An out-of-range index, including -1, changes nothing.
        if ( !m_items.IsIndexValid( index ) )
            return;
        for ( int i = 0; i < m_items.Count; i++ )
        {
            // Searches forward with wrap: with 4 items and index 3 the candidates are 3, 0, 1, 2.
            int candidate = ( index + i ) % m_items.Count;
            if ( m_items[candidate] != null && m_items[candidate].GetSelectable() )
            {
                Select( candidate );
                return;
            }
        }
        // With nothing selectable the requested item is selected anyway, but Update will not send
        // its message.
        Select( index );
    }

    public void SelectFirstEnabledItem()
    {
        Initialise();
        int first = m_items.FindIndex( item => item != null && item.GetSelectable() );
        if ( first >= 0 )
            Select( first );
    }

    //--------------------
    // Monobehaviour
    //--------------------
    private void Awake()
    {
        Initialise();
    }

    private void OnEnable()
    {
        m_activeFrame = Time.frameCount;
    }

    private void Update()
    {
        // No input on the frame the menu appears (the press that opened it is still down)
        if ( !m_menuActive || m_activeFrame == Time.frameCount || !Singleton<SystemInput>.GetValid() )
            return;

        EnsureSelection();

        // Up moves toward index 0 and Down toward the end; a move and an action can both happen in
        // one frame, acting on the newly selected item.
        if ( SystemInput.GetMenuInputDown( eInputButton.Up ) )
            MoveSelection( -1 );
        else if ( SystemInput.GetMenuInputDown( eInputButton.Down ) )
            MoveSelection( 1 );

        ListMenuItem selected = m_items.IsIndexValid( m_selected ) ? m_items[m_selected] : null;
        if ( selected != null && selected.GetSelectable() && !string.IsNullOrEmpty( selected.GetMessage() ) )
        {
            // At most one of Ok, Left and Right is sent per frame, Ok taking priority.
            if ( SystemInput.GetMenuInputDown( eInputButton.MenuOk ) )
                Send( selected.GetMessage() );
            else if ( SystemInput.GetMenuInputDown( eInputButton.Left ) )
                Send( selected.GetMessage() + "Left" );
            else if ( SystemInput.GetMenuInputDown( eInputButton.Right ) )
                Send( selected.GetMessage() + "Right" );
        }

        if ( SystemInput.GetMenuInputDown( eInputButton.MenuBack ) )
            Send( STR_MSGBACK );
    }

    //--------------------
    // Local
    //--------------------
    private void Initialise()
    {
        if ( m_initialised )
            return;
        m_initialised = true;
        if ( m_items == null )
            m_items = new List<ListMenuItem>();
        // Only an empty list is filled, from all children including inactive ones; a list set in
        // the inspector is used as is.
        if ( m_items.Count == 0 )
            m_items.AddRange( GetComponentsInChildren<ListMenuItem>( true ) );
        // Clears any selected look the items were saved with.
        foreach ( ListMenuItem item in m_items )
        {
            if ( item != null )
                item.SetSelected( false );
        }
    }

    private void EnsureSelection()
    {
        Initialise();
        if ( m_selected < 0 || !m_items.IsIndexValid( m_selected ) )
            SelectFirstEnabledItem();
    }

    // Next selectable item in that direction, wrapping round
    private void MoveSelection( int step )
    {
        int count = m_items.Count;
        for ( int i = 1; i <= count; i++ )
        {
            // The double modulo keeps negative values in range: with 5 items, index 0 and step -1
            // gives ((-1 % 5) + 5) % 5 = 4. The loop reaches i = count, the current item, so a
            // lone selectable item is reselected.
            int candidate = ( ( m_selected + step * i ) % count + count ) % count;
            if ( m_items[candidate] != null && m_items[candidate].GetSelectable() )
            {
                Select( candidate );
                return;
            }
        }
    }

    private void Select( int index )
    {
        if ( m_items.IsIndexValid( m_selected ) && m_items[m_selected] != null )
            m_items[m_selected].SetSelected( false );
        m_selected = index;
        if ( m_items.IsIndexValid( m_selected ) && m_items[m_selected] != null )
            m_items[m_selected].SetSelected( true );
    }

    private void Send( string message )
    {
        if ( m_owner != null )
        {
            // With an owner set, only the owner receives the message, not this object or its
            // parents.
            m_owner.SendMessage( message, null, SendMessageOptions.DontRequireReceiver );
            return;
        }
        // Every object from this one up to the root gets the message, so handlers on several
        // levels each run for one press.
        for ( Transform t = transform; t != null; t = t.parent )
            t.gameObject.SendMessage( message, null, SendMessageOptions.DontRequireReceiver );
    }
}
