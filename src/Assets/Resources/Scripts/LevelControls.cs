/*
 * Tracks the level's switch controls as two bit masks. The visual mask is read from child controls
 * each physics step, and gameplay objects read the mechanical mask. Each FixedUpdate copies switch
 * states into the visual mask, lets a subclass consume flags in UpdateControls, flips any switch
 * whose flag changed, and saves the previous masks for edge tests. Offline, or with fewer than two
 * players, the mechanical mask takes the visual flags; otherwise it is set while writing or
 * reading the network stream.
 */
using System;
using UnityEngine;

public class LevelControls : MonoBehaviour 
{
    /// <summary>
    /// Holds the instance that woke last; a second instance logs an error and replaces the first.
    /// </summary>
    static private LevelControls m_instance = null;
    public static LevelControls Get()
    {
        return m_instance;
    }

    public Control GetControl(eControl control)
    {
        // Returns null when no child control has that id.
        return Array.Find(m_controls, item => item.GetControl() == control);
    }

    public bool GetControlVisuallyOn(eControl control)
    {
        // While enabled, the answer comes from the mask refreshed each FixedUpdate; when disabled,
        // that mask stops updating, so the control is asked directly, with false if none exists.
        if (this.enabled)
        {
            return m_controlFlags.IsSet(control);
        }
        else
        {
            Control c = GetControl(control);
            if (c != null)
            {
                return c.GetOn();
            }
        }
        return false;
    }

    public bool GetControlMechanicallyOn(eControl control)
    {
        return m_netControlFlags.IsSet(control);
    }

    public bool GetAnyControlVisuallyOn(int controlMask)
    {
        // Bit i matches enum value i, so a mask of 0b101 checks controls 0 and 2.
        for (int i = 0; i < (int)eControl.MAX_ENUM; ++i)
        {
            if (BitMask.IsSet(controlMask, i) &&
                GetControlVisuallyOn((eControl)i))
            {
                return true;
            }
        }
        return false;
    }

    public bool GetAnyControlMechanicallyOn(int controlMask)
    {
        for (int i = 0; i < (int)eControl.MAX_ENUM; ++i)
        {
            if (BitMask.IsSet(controlMask, i) &&
                GetControlMechanicallyOn((eControl)i))
            {
                return true;
            }
        }
        return false;
    }

    void Awake()
    {
        if (m_instance != null)
        {
            Debug.LogError("Multiple Instances of " + name);
        }
        m_instance = this;

        // Collected once in Awake, so controls added later are not tracked.
        m_controls = GetComponentsInChildren<Control>();
    }

    protected void FixedUpdate()
    {
        // Visual controls
        foreach (var control in m_controls)
        {
            if (control.GetOn())
            {
                m_controlFlags.SetAt(control.GetControl());
            }
            else
            {
                m_controlFlags.UnsetAt(control.GetControl());
            }
        }

        // Subclasses may change m_controlFlags here; the loop below then flips switches to match.
        UpdateControls();

        // Turn off controls who's flags have been consumed
        foreach (var control in m_controls)
        {
            if (m_controlFlags.IsSet(control.GetControl()) != control.GetOn())
            {
                control.ToggleSwitch();
            }
        }

        // Mechanical controls
        if (Systems.Net.IsOffline || PhotonNetwork.playerList.Length < 2)
        {
            // With no remote peer to send state, the mechanical mask takes the local flags
            // directly.
            m_netControlFlags = m_controlFlags;
        }

        // Saved last, so the Pressed and Released helpers compare this step's flags with the
        // previous step's.
        m_controlFlagsPrev.Value = m_controlFlags.Value;
        m_netControlFlagsPrev.Value = m_netControlFlags.Value;
    }

    protected virtual void UpdateControls()
    {

    }

    bool GetControlPressed(eControl control)
    {
        // True only on the step the flag turns on; Released is the mirror case.
        return (m_controlFlags.IsSet(control) && !m_controlFlagsPrev.IsSet(control));
    }

    bool GetControlReleased(eControl control)
    {
        return (!m_controlFlags.IsSet(control) && m_controlFlagsPrev.IsSet(control));
    }

    bool GetNetControlOn(eControl control)
    {
        return m_netControlFlags.IsSet(control);
    }

    bool GetNetControlPressed(eControl control)
    {
        return (m_netControlFlags.IsSet(control) && !m_netControlFlagsPrev.IsSet(control));
    }

    bool GetNetControlReleased(eControl control)
    {
        return (!m_netControlFlags.IsSet(control) && m_netControlFlagsPrev.IsSet(control));
    }

    #region network functions
    Control[] m_controls;

    float m_netTimeLastSent = 0f;

    BitMask m_controlFlags = new BitMask();     // Actual ball controls
    BitMask m_controlFlagsPrev = new BitMask();

    BitMask m_netControlFlags = new BitMask();  // Net controls
    BitMask m_netControlFlagsPrev = new BitMask();

    /// <summary>
    /// True until the first state arrives from the network.
    /// </summary>
    bool m_netFirstSync = true;

    /// <summary>
    /// The writer sends when the resend interval has passed or the local flags differ from those
    /// last sent, copying them into the mechanical mask as it does; the reader applies whatever
    /// arrives. The ushort cast keeps only the low 16 bits.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isReading)
        {
            short controlFlagsS = (short)stream.ReceiveNext();
            NetReceiveState(controlFlagsS);
        }
        else if (stream.isWriting)
        {
            if (Time.timeSinceLevelLoad - m_netTimeLastSent > Systems.Net.GetMechSendTime() ||
                    m_netControlFlags.Value != m_controlFlags.Value)
            {
                m_netControlFlags.Value = m_controlFlags.Value;
                stream.SendNext(SystemNet.ConvertShort((ushort)m_netControlFlags.Value));
            }
        }
    }

    void NetReceiveState(short controlFlagsS)
    {
        m_netControlFlags.Value = SystemNet.ConvertShort(controlFlagsS);

        // Only the first received state snaps the local flags and the switches to the remote
        // values; later states change only the mechanical mask.
        if (m_netFirstSync)
        {
            m_controlFlags.Value = m_netControlFlags.Value;
            foreach (var control in m_controls)
            {
                if (m_controlFlags.IsSet(control.GetControl()) != control.GetOn())
                {
                    control.ToggleSwitch(true);
                }
            }
        }
        m_netFirstSync = false;
    }
    /// <summary>
    /// The id must belong to a child control; the switch is toggled only when its state differs,
    /// and the call is ignored during replay.
    /// </summary>
    public void NetSetControl(int control, bool on)
    {
        if (SystemReplay.GetReplaying())
        {
            return;
        }

        if (GetControl((eControl)control).GetOn() != on)
        {
            GetControl((eControl)control).ToggleSwitch();
        }
    }
    #endregion
}
