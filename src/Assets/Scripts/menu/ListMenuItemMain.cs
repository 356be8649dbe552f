using UnityEngine;

// A main menu item that can wait on a connection: while waiting it is disabled, and the item that started
// the wait shows its indicator and the wait description instead of its own
public class ListMenuItemMain : ListMenuItem
{
    [SerializeField] private GameObject m_waitIndicator;

    private bool m_waiting;
    private string m_waitDescription;

    public override bool GetEnabled() { return m_enabled && !m_waiting; }

    public void SetWaiting( bool waiting, bool showIndicator, string waitDescription )
    {
        m_waiting = waiting;
        m_waitDescription = waiting && showIndicator ? waitDescription : null;
        if ( m_waitIndicator != null )
            m_waitIndicator.SetActive( waiting && showIndicator );
        UpdateVisuals();
    }

    public override string GetDescription()
    {
        return m_waitDescription != null ? m_waitDescription : base.GetDescription();
    }
}
