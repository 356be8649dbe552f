using System;
using UnityEngine;

// A StateMachine for animated objects. It starts in its first state (scripts read its state without ever setting one).
public class AnimStateMachine : StateMachine
{
    public void RegisterCallbacks( Action<string, string> onEnter, Action<string, string> onExit, Action<string> onUpdate )
    {
        m_actionsOnEnterState += onEnter;
        m_actionsOnExitState += onExit;
        m_actionsUpdateState += onUpdate;
    }

    public new string GetStateName()
    {
        EnsureState();
        return base.GetStateName();
    }

    public new T GetState<T>() where T : struct, Enum
    {
        EnsureState();
        return base.GetState<T>();
    }

    public new bool GetInState<T>( T state ) where T : struct, Enum
    {
        EnsureState();
        return base.GetInState( state );
    }

    protected override void Start()
    {
        EnsureState();
    }

    protected override void Update()
    {
        EnsureState();
        base.Update();
    }

    // Takes the first state (quietly: callbacks are registered later) if none was set
    private void EnsureState()
    {
        if ( m_state < 0 && m_states != null && m_states.Length > 0 )
        {
            m_state = 0;
            m_stateTime = 0f;
        }
    }
}
