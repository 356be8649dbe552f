/*
 * Full-screen wipe created through the GUI manager from its "Wipe" entry. It drives its
 * GuiTransitionLerp by hand and, when that finishes, calls the caller's delegate and optionally
 * removes itself through the manager.
 */
using UnityEngine;

// Full screen wipe in/out for use in scene transition
// Optionally call a delegate once transition has occured and optionally destroy self when finished
public class GuiWipe : GuiStackItem
{
    private GuiTransitionLerp m_transition;
    private System.Action m_onFinish;
    private bool m_destroyOnFinish;

    public static GuiWipe WipeIn(bool destroyOnFinish = true, System.Action onFinish = null)
    {
        var newInstance = Systems.Gui.Add("Wipe") as GuiWipe;
        newInstance.Initialise(true, destroyOnFinish, onFinish);
        SystemAudio.Play("SoundWipeIn");
        return newInstance;
    }

    public static GuiWipe WipeOut(bool destroyOnFinish = true, System.Action onFinish = null)
    {
        var newInstance = Systems.Gui.Add("Wipe") as GuiWipe;
        newInstance.Initialise(false, destroyOnFinish, onFinish);
        SystemAudio.Play("SoundWipeOut");
        return newInstance;
    }

    public bool GetFinished() { return m_transition.GetFinished(); }

    private void Initialise(bool wipeIn, bool destroyOnFinish, System.Action onFinish = null)
    {
        m_destroyOnFinish = destroyOnFinish;
        m_onFinish = onFinish;
        // Index 1 is wipe-in and 0 is wipe-out for both the state machine and the transition data.
        // The transition's own state-machine and on-enable starts are switched off, so only the
        // explicit StartTransition below drives it.
        GetComponent<StateMachine>().SetState(wipeIn ? 1 : 0);

        m_transition = GetComponent<GuiTransitionLerp>();
        m_transition.SetUseStateMachine(false);
        m_transition.SetStartOnEnable(-1);
        m_transition.StartTransition(wipeIn ? 1 : 0, OnFinish);
    }

    private void OnFinish()
    {
        if (m_onFinish != null)
            m_onFinish();
        // Cleared so the delegate cannot run a second time.
        m_onFinish = null;

        if (m_destroyOnFinish)
        {
            Systems.Gui.Remove(gameObject);
        }
    }
}
