/*
 * Shows GIF save progress as a GUI stack item that removes itself when saving ends. SetRecorder
 * subscribes to three recorder events, and their handlers only change m_text and m_done. Update
 * copies m_text to the label every frame. Once the saved event has fired, Update schedules
 * TransitionOut one second later, which plays the Out transition and then removes the item from
 * Systems.Gui. OnDestroy unsubscribes from the same recorder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiGifStatus : GuiStackItem {
    [SerializeField]
    private Text m_itemText;

    private string m_text = "Saving Gif...";
    private GuiTransitionLerp m_transition;
    private bool m_done;
    private Moments.Recorder m_recorder;

    public void SetRecorder( Moments.Recorder recorder ) {
        m_recorder = recorder;
        recorder.OnPreProcessingDone += OnReplayGifPreprocessingDone;
        recorder.OnFileSaveProgress += OnReplayGifProgress;
        recorder.OnFileSaved += OnReplayGifSaved;
    }

    protected override void Start() {
        base.Start();
        m_itemText.text = m_text;
        m_transition = GetComponent<GuiTransitionLerp>();
        m_transition.StartTransition( GuiTransitionLerp.eType.In );
    }

    void OnReplayGifPreprocessingDone() {
    }

    void OnReplayGifProgress( int id, float ratio ) {
        // The ratio runs from 0 to 1 and is rounded to a whole percent, so 0.456 shows "Saving Gif
        // 46%".
        m_text = "Saving Gif " + ( ratio * 100f ).ToString( "0" ) + "%";
    }

    void OnReplayGifSaved( int id, string path ) {
        m_text = "Saving Gif 100%";
        m_done = true;
    }

    void Update() {
        if( m_itemText == null ) {
            return;
        }

        // An item with no parent is handed to the GUI stack each frame until it gets one.
        if( transform.parent == null && Systems.Gui != null ) {
            Systems.Gui.AddGuiStackInstance( this );
        }

        m_itemText.text = m_text;

        // m_done is cleared right away, so TransitionOut is scheduled only once.
        if( m_done ) {
            Invoke( "TransitionOut", 1f );
            m_done = false;
        }
    }

    void OnDestroy() {
        if( m_recorder != null ) {
            m_recorder.OnPreProcessingDone -= OnReplayGifPreprocessingDone;
            m_recorder.OnFileSaveProgress -= OnReplayGifProgress;
            m_recorder.OnFileSaved -= OnReplayGifSaved;
        }
    }

    void TransitionOut() {
        if( m_transition == null ) {
            return;
        }

        m_transition.StartTransition( GuiTransitionLerp.eType.Out, () => {
            if( Systems.Gui != null ) {
                Systems.Gui.Remove( "GuiGifStatus" );
            }
        } );
    }
}
