/*
 * Shows a timed "Unlocked" popup for an achievement through the GUI stack. Show adds the item and
 * calls Init to fill in the text. Start plays the In transition and starts a 4 second timer. When
 * OnTimeUp sets m_done, Update schedules TransitionOut one second later. That transition ends by
 * removing the item from Systems.Gui.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiAchievement : GuiStackItem {

    [SerializeField]
    private Text m_itemText;

    private string m_text = "Achievement Unlocked";
    private GuiTransitionLerp m_transition;
    private bool m_done;

    public static void Show( AchievementData data, bool previouslyUnlocked ) {
        GuiAchievement guiAchievement = Singleton<GuiManager>.Get.Add( "GuiAchievement", "GuiAchievement" ) as GuiAchievement;

        guiAchievement.Init( data, previouslyUnlocked );
    }

    /// <summary>
    /// Init can run before Start, so the text is kept in m_text, and Start and Update copy it to
    /// the label again.
    /// </summary>
    private void Init( AchievementData data, bool previouslyUnlocked ) {
        m_text = data.m_displayName + " Unlocked";
        if( previouslyUnlocked ) {
            m_text += " (again)";
        }
        m_itemText.text = m_text;
    }

    protected override void Start() {
        base.Start();
        m_itemText.text = m_text;
        m_transition = GetComponent<GuiTransitionLerp>();
        m_transition.StartTransition( GuiTransitionLerp.eType.In );

        Invoke( "OnTimeUp", 4f );
    }

    void OnTimeUp() {
        m_done = true;
    }

    void Update() {
        if( m_itemText == null ) {
            return;
        }

        // An item that has no parent yet is handed back to the GUI stack each frame until
        // Systems.Gui gives it one.
        if( transform.parent == null && Systems.Gui != null ) {
            Systems.Gui.AddGuiStackInstance( this );
        }

        m_itemText.text = m_text;
        // m_done is cleared right away, so TransitionOut is scheduled once and the popup stays up
        // about 5 seconds in total.
        if( m_done ) {
            Invoke( "TransitionOut", 1f );
            m_done = false;
        }
    }

    void TransitionOut() {
        if( m_transition == null ) {
            return;
        }

        m_transition.StartTransition( GuiTransitionLerp.eType.Out, () => {
            if( Systems.Gui != null ) {
                Systems.Gui.Remove( "GuiAchievement" );
            }
        } );
    }
}
