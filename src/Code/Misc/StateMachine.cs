using System;
using UnityEngine;

// A component with named states (set in the scene). One state is current; entering a state activates that
// state's object (if any) and deactivates the other states' objects, then calls the enter callbacks.
// Enum states map by member name to the state of the same name. Usable before its own Awake/Start;
// Start enters the first state if nothing set one.
public class StateMachine : MonoBehaviour
{
    public static readonly string STR_MSGSETSTATE = "MsgSetState";

    // Names of the states, in order (the index is what GetState()/GetStateIndex return)
    [SerializeField]
    protected string[] m_states = new string[0];

    // Optional object shown while in the state of the same index (null: none)
    [SerializeField]
    protected GameObject[] m_stateObjects = new GameObject[0];

    public Action<string, string> m_actionsOnEnterState;   // (old state, new state)
    public Action<string, string> m_actionsOnExitState;    // (old state, new state)
    public Action<string> m_actionsUpdateState;            // (current state), each frame

    protected int m_state = -1;
    protected float m_stateTime;
    private bool m_changing;
    private bool m_queued;
    private int m_queuedState;

    //--------------------
    // Callbacks
    //--------------------
    public void RegisterEnterCallback( Action<string, string> onEnter )
    {
        m_actionsOnEnterState += onEnter;
    }

    public void RegisterUpdateCallback( Action<string> onUpdate )
    {
        m_actionsUpdateState += onUpdate;
    }

    //--------------------
    // Setting state
    //--------------------
    public void SetState( string name )
    {
        int index = GetStateIndex( name );
        if ( index < 0 )
        {
            Debug.LogWarning( "StateMachine on " + gameObject.name + " has no state " + name );
            return;
        }
        SetState( index );
    }

    public void SetState<T>( T state ) where T : struct, Enum
    {
        SetState( state.ToString() );
    }

    // Enters the state (again, if it is the current one). A change asked for from a callback happens after it.
    public void SetState( int index )
    {
        if ( index < 0 || m_states == null || index >= m_states.Length )
            return;

        if ( m_changing )
        {
            m_queued = true;
            m_queuedState = index;
            return;
        }

        m_changing = true;
        string oldName = GetStateName();
        string newName = m_states[index];

        if ( m_state >= 0 && m_actionsOnExitState != null )
            m_actionsOnExitState( oldName, newName );

        m_state = index;
        m_stateTime = 0f;
        UpdateStateObjects();

        if ( m_actionsOnEnterState != null )
            m_actionsOnEnterState( oldName, newName );
        m_changing = false;

        if ( m_queued )
        {
            m_queued = false;
            SetState( m_queuedState );
        }
    }

    // SendMessage receiver (STR_MSGSETSTATE)
    public void MsgSetState( string name )
    {
        SetState( name );
    }

    //--------------------
    // Querying state
    //--------------------
    public int GetState()
    {
        return m_state;
    }

    public T GetState<T>() where T : struct, Enum
    {
        return GetState<T>( GetStateName() );
    }

    // The enum member named like the state; the default member for no state or a name the enum lacks
    public T GetState<T>( string stateName ) where T : struct, Enum
    {
        T result;
        if ( !string.IsNullOrEmpty( stateName ) && Enum.TryParse<T>( stateName, false, out result ) )
            return result;
        return default( T );
    }

    public bool GetInState<T>( T state ) where T : struct, Enum
    {
        return m_state >= 0 && GetStateName() == state.ToString();
    }

    // Name of the current state, "" if none
    public string GetStateName()
    {
        return m_state >= 0 && m_state < m_states.Length ? m_states[m_state] : string.Empty;
    }

    public int GetStateIndex( string name )
    {
        return m_states == null ? -1 : Array.IndexOf( m_states, name );
    }

    // Seconds since the current state was entered
    public float GetStateTime()
    {
        return m_stateTime;
    }

    //--------------------
    // Monobehaviour
    //--------------------
    protected virtual void Start()
    {
        if ( m_state < 0 && m_states != null && m_states.Length > 0 )
            SetState( 0 );
    }

    protected virtual void Update()
    {
        m_stateTime += Time.deltaTime;
        if ( m_state >= 0 && m_actionsUpdateState != null )
            m_actionsUpdateState( GetStateName() );
    }

    //--------------------
    // Local
    //--------------------
    private void UpdateStateObjects()
    {
        if ( m_stateObjects == null )
            return;
        GameObject current = m_stateObjects.IsIndexValid( m_state ) ? m_stateObjects[m_state] : null;
        foreach ( GameObject obj in m_stateObjects )
        {
            if ( obj != null && obj != current )
                obj.SetActive( false );
        }
        if ( current != null )
            current.SetActive( true );
    }
}
