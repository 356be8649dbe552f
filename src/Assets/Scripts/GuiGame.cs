/*
 * Drives the match HUD: the scores, the timer, the big final countdown, the buzzer sounds, the
 * possession and off-screen-ball arrows, and the screen wipe. Outside callers move its
 * StateMachine between eState values through the public methods. OnEnterState spawns the countdown
 * and go effects. OnUpdateState drives the arrows and the wipe. Update redraws the score and timer
 * every frame whatever the state is, and keeps the previous frame's time remaining so the buzzers
 * fire on threshold crossings.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GuiGame : MonoBehaviour {

    [SerializeField]
    private Color m_bonusTimeColor = Color.white;

    [SerializeField]
    private GameObject m_prefabEffectCountdown;
    [SerializeField]
    private GameObject m_prefabEffectGo;
    [SerializeField]
    private GameObject m_prefabEffectTimeUp;

    [SerializeField]
    private Text m_textTime;
    [SerializeField]
    private Text m_textTimeMin;
    [SerializeField]
    private Text m_textTimeSec;
    [SerializeField]
    private GameObject m_bonusTime;

    [SerializeField]
    private Text m_textScore1;
    [SerializeField]
    private Text m_textScore2;
    [SerializeField]
    private Text m_textBigCountdown;

    [SerializeField]
    private GuiTimeDisplay m_timeDisplayBig;

    [SerializeField]
    private GuiTransitionLerp m_replay;

    [SerializeField]
    private GuiTransitionLerp m_replayGifControls;

    [SerializeField]
    private GuiTransitionLerp m_wipe;

    [SerializeField]
    private AnimStateMachine m_arrowLeft;
    [SerializeField]
    private AnimStateMachine m_arrowRight;
    [SerializeField]
    private AnimStateMachine m_arrowBall;

    /// <summary>
    /// Set in Awake, so the public state methods must not be called before Awake has run.
    /// </summary>
    private StateMachine m_states;

    /// <summary>
    /// Threshold in seconds, compared against the time remaining plus one. At or below it, the big
    /// countdown replaces the small timer.
    /// </summary>
    [SerializeField]
    private float m_bigCountdownTime = 10f;

    /// <summary>
    /// Added to every side of the camera's world rectangle before the ball counts as off screen.
    /// </summary>
    [SerializeField]
    private float m_ballOffscreenBuffer = 1.666667f; // Since the units are in Unity Units, the buffer is also in Unity Units

    /// <summary>
    /// Also applied to the bottom edge of the arrow's area.
    /// </summary>
    [SerializeField]
    private float m_ballArrowMargin = 100f; // Distance from the side of the screen

    [SerializeField]
    private float m_ballArrowMarginTop = 300f; // Distance from the top of the screen

    /// <summary>
    /// Set once OnUpdateState has run at least once. Spectator-only clients use it to skip effects
    /// when a state is entered before that.
    /// </summary>
    private bool m_hadFirstUpdate;
    /// <summary>
    /// One-shot flag, consumed by the next OnUpdateState to send the wipe its Out state.
    /// </summary>
    private bool m_onLoadComplete;
    /// <summary>
    /// Time remaining from the previous frame, compared with the current value to detect buzzer
    /// crossings.
    /// </summary>
    private float m_lastTimeRemaining;

    /// <summary>
    /// Declaration order matters, because Update treats every state declared before MatchResults as
    /// a pre-results state.
    /// </summary>
    private enum eState {
        None,
        Start,
        Teams,
        Countdown,
        StartMidGame,
        CountdownMidGame,
        Zero,
        Game,
        Goal,
        GameOut,
        ReplayIn,
        ReplayOut,
        MatchResults,
        MatchResultsOut,
        Exit
    }

    public void ShowTeams() {
        m_states.SetState( eState.Teams );
    }

    public void StartCountdown() {
        if( Systems.Match.GetIsFirstRound() ) {
            m_states.SetState( eState.Countdown );
        } else {
            m_states.SetState( eState.CountdownMidGame );
        }
    }

    public void ShowGame() {
        m_states.SetState( eState.Game );
    }

    public void OnEndGame() {
        m_states.SetState( eState.GameOut );
    }

    public void OnGoal() {
        m_states.SetState( eState.Goal );
    }

    public void OnStartReplay() {
        m_states.SetState( eState.ReplayIn );
        // The GIF controls are shown only when the GIF recording option is not Disabled.
        m_replayGifControls.gameObject.SetActive( Systems.OptionsData.GifRecordingType != eReplayGifType.Disabled );
    }

    public void OnMatchComplete( bool forfeit ) {
        // Checked before the switch to MatchResults: an active replay panel just slides out, and
        // otherwise the time-up sequence runs.
        if( m_states.GetInState( eState.ReplayIn ) ) {
            m_replay.StartTransition( GuiTransitionLerp.eType.Out );
        } else {
            StartCoroutine( CoroutineMatchCompleteTimeoutSequence( forfeit ) );
        }

        HideReplayGifControls();
        m_states.SetState( eState.MatchResults );
    }

    public void OnExitScene() {
        // Leaving the scene from a replay uses ReplayOut, and from anywhere else uses
        // MatchResultsOut.
        m_states.SetState( m_states.GetInState( eState.ReplayIn ) ? eState.ReplayOut : eState.MatchResultsOut );
    }

    public void OnLoadComplete() {
        m_onLoadComplete = true;
    }

    public bool GetWipeComplete() {
        return m_wipe.GetFinished();
    }

    public void HideReplayGifControls() {
        // The controls are switched off only after their Out transition has finished.
        if( m_replayGifControls.gameObject.activeSelf ) {
            m_replayGifControls.StartTransition( GuiTransitionLerp.eType.Out, () => {
                m_replayGifControls.gameObject.SetActive( false );
            } );
        }
    }

    /// <summary>
    /// Only the direct children of Replay and ContainerGame are toggled, so the containers
    /// themselves stay active.
    /// </summary>
    public void DebugUpdateGuiDisabled() {
        var hudDisabled = SystemDebug.Data.m_hudDisabled;
        var container = transform.Find( "Replay" );
        for( var i = 0; i < container.childCount; ++i ) {
            container.GetChild( i ).gameObject.SetActive( !hudDisabled );
        }

        container = transform.Find( "ContainerGame" );
        for( var i = 0; i < container.childCount; ++i ) {
            container.GetChild( i ).gameObject.SetActive( !hudDisabled );
        }
    }

    /// <summary>
    /// Plays the end-of-match hide sequence. On a real time-up it waits for the Time Up effect to
    /// destroy itself, while a forfeit hides the timers at once. The two score panels then leave
    /// 0.1 seconds apart and are switched off 0.3 seconds later.
    /// </summary>
    private IEnumerator CoroutineMatchCompleteTimeoutSequence( bool forfeit ) {
        Systems.Main.MusicCrossfadeUp();

        if( !forfeit ) {
            // Time Up effect lasting until it gets destroyed
            GameObject effectTimeUp = Instantiate( m_prefabEffectTimeUp );
            effectTimeUp.transform.SetParent( transform, false );
            m_textBigCountdown.gameObject.SetActive( false );
            yield return new WaitUntil( () => effectTimeUp == null ); // wait until the effect gets destroyed
        } else {
            m_textTime.gameObject.SetActive( false );
            m_textBigCountdown.gameObject.SetActive( false );
        }

        SystemAudio.Play( "SoundEndMatchHideGui" );

        m_textScore1.transform.parent.SendMessage( StateMachine.STR_MSGSETSTATE, "OutFast" );
        Vector2 size = m_textScore1.transform.parent.localScale; // Totally unnececssary localScale "ease" hack to keep the score in the squares until the squares actually come offscreen
        // Widens the panel by 1.25 times, so an x scale of 1 becomes 1.25.
        size.Scale( new Vector3( 1.25f, 1.0f, 1.0f ) );
        m_textScore1.transform.parent.localScale = size;
        yield return Wait.ForTime( 0.1f );
        m_textScore2.transform.parent.SendMessage( StateMachine.STR_MSGSETSTATE, "OutFast" );
        size = m_textScore2.transform.parent.localScale;
        size.Scale( new Vector3( 1.25f, 1.0f, 1.0f ) );
        m_textScore2.transform.parent.localScale = size;

        yield return new WaitForSeconds( 0.3f );

        // Switched off only after the OutFast animations have had 0.3 seconds to play.
        m_textScore1.transform.parent.gameObject.SetActive( false );
        m_textScore2.transform.parent.gameObject.SetActive( false );
    }

    private void Awake() {
        m_states = GetComponent<StateMachine>();
        m_states.RegisterEnterCallback( OnEnterState );

        m_states.RegisterUpdateCallback( OnUpdateState );

        // Later rounds start in StartMidGame. The arrows start hidden until the arrow updates
        // switch them on.
        if( !Systems.Match.GetIsFirstRound() ) {
            m_states.SetState( eState.StartMidGame );
        }

        m_arrowRight.gameObject.SetActive( false );
        m_arrowLeft.gameObject.SetActive( false );
        m_arrowBall.gameObject.SetActive( false );

        DebugUpdateGuiDisabled();
    }

    void Update() {
        m_textScore1.text = Systems.Match.GetGoals()[ 0 ].ToString();
        m_textScore2.text = Systems.Match.GetGoals()[ 1 ].ToString();

        var matchMode = Systems.Match.GetMode();
        switch( matchMode ) {
            case eMatchMode.Timed: {
                var timeRemaining = Systems.Match.GetTimeRemaining();
                // Adding one makes the display round up. For example, 75.2 seconds becomes 76.2
                // and shows 1:16. Any value between 0 and 1 second shows 0:01, and 0:00 appears
                // only once the time goes negative.
                var timeRemainingFloored = timeRemaining + 1f;
                // The bonus look lasts only while the time remaining is above -1.
                var isBonus = Systems.Match.GetInBonusTime() && timeRemainingFloored > 0;

                // The layout is rebuilt only when a string changes, so the timer's width follows
                // its digits without a rebuild every frame.
                var textChanged = false;
                var textMin = Mathf.Max( 0, Mathf.FloorToInt( timeRemainingFloored / 60f ) ).ToString();
                if( textMin != m_textTimeMin.text ) {
                    textChanged = true;
                    m_textTimeMin.text = textMin;
                }

                // A negative remainder, such as -0.5 % 60 floored to -1, is clamped to 0.
                var textSec = string.Format( "{0:D2}", Mathf.Clamp( Mathf.FloorToInt( timeRemainingFloored % 60f ), 0, 59 ) );
                if( textSec != m_textTimeSec.text ) {
                    textChanged = true;
                    m_textTimeSec.text = textSec;
                }

                m_textTimeMin.color = isBonus ? m_bonusTimeColor : Color.white;
                m_textTimeSec.color = isBonus ? m_bonusTimeColor : Color.white;

                if( textChanged ) {
                    LayoutRebuilder.ForceRebuildLayoutImmediate( m_textTime.GetComponent<RectTransform>() );
                }

                m_bonusTime.SetActive( isBonus );

                // With the default of 10, this branch starts once the real time remaining is at or
                // below 9 seconds.
                if( timeRemainingFloored <= m_bigCountdownTime ) {
                    m_timeDisplayBig.SetTime( Mathf.Clamp( Mathf.FloorToInt( timeRemainingFloored % 60f ), 0, 59 ).ToString( "D2" ) );

                    var space = 0.05f; // Has to compare in a round about way because the buzzer sound isn't perfectly timed between the 0 and 1
                    // The long buzzer plays once, on the frame the time drops below 0.05 from at
                    // or above it.
                    if( timeRemaining < space &&
                        m_lastTimeRemaining >= space ) {

                        SystemAudio.Play( Constants.Get.m_soundBuzzerLong );
                    } else if( timeRemaining < 6f &&
                        timeRemaining >= 1f &&
                        ( timeRemaining - space ) % 1f > ( m_lastTimeRemaining - space ) % 1f ) {

                        SystemAudio.Play( Constants.Get.m_soundBuzzerShort );
                    }

                    // Once the results are showing, the coroutine owns the big countdown's
                    // visibility.
                    if( !m_states.GetInState( eState.MatchResults ) &&
                        !m_states.GetInState( eState.MatchResultsOut ) ) {
                        if( timeRemaining >= 0 ) {
                            m_textBigCountdown.gameObject.SetActive( true );
                        } else {
                            // The countdown is visible during the first half of each 0.166 second
                            // cycle.
                            m_textBigCountdown.gameObject.SetActive( Time.timeSinceLevelLoad % 0.166f < 0.083f ); // Blink during time up
                        }
                    }

                    m_bonusTime.SetActive( false );
                    m_textTime.gameObject.SetActive( false );
                } else if( m_states.GetState<eState>() < eState.MatchResults ) {
                    m_textBigCountdown.gameObject.SetActive( false );
                    m_textTime.gameObject.SetActive( !SystemDebug.Data.m_hudDisabled );
                }
            }
            break;

            // Modes other than Timed hide every timer element.
            default: {
                m_textBigCountdown.gameObject.SetActive( false );
                m_textTime.gameObject.SetActive( false );
                m_bonusTime.SetActive( false );
            }
            break;
        }

        // Stored after the switch, so the next frame's buzzer checks compare against this frame.
        m_lastTimeRemaining = Systems.Match.GetTimeRemaining();
    }

    private void OnEnterState( string oldState, string newState ) {
        // The state is read from the machine instead of from newState.
        switch( m_states.GetState<eState>() ) {
            case eState.Countdown: {

                if( !Systems.Net.SpectatorOnly ||
                    m_hadFirstUpdate ) {

                    GameObject effectCountdown = Instantiate( m_prefabEffectCountdown );
                    effectCountdown.transform.SetParent( transform, false );
                }
                // The wipe is moved to the last sibling so it is drawn over the effect that was
                // just added.
                m_wipe.transform.SetAsLastSibling();
            }
            break;

            case eState.Game: {
                if( !Systems.Net.SpectatorOnly ||
                    m_hadFirstUpdate ) {

                    GameObject effectGo = Instantiate( m_prefabEffectGo );
                    effectGo.transform.SetParent( transform, false );
                }
                m_wipe.transform.SetAsLastSibling();
            }
            break;
        }
    }

    private void OnUpdateState( string state ) {
        if( m_states.GetInState( eState.Game ) ||
             m_states.GetInState( eState.MatchResults ) ) {
            UpdateDirectionArrows();
            UpdateBallOffScreenArrow();
        }

        if( m_onLoadComplete ) {
            m_wipe.SendMessage( StateMachine.STR_MSGSETSTATE, "Out" );
            m_onLoadComplete = false;
        }

        m_hadFirstUpdate = true;
    }

    private void UpdateDirectionArrows() {
        // An arrow is shown only when exactly one of mechs 0 and 1 returns true from
        // GetHadBallForTime(2f). Mech 0 uses the right arrow, and mech 1 uses the left arrow after
        // the swap.
        var hasBall0 = SystemGame.GetMech( 0 ).GetHadBallForTime( 2f );
        var hasBall1 = SystemGame.GetMech( 1 ).GetHadBallForTime( 2f );
        if( hasBall0 != hasBall1 &&
            !Systems.Match.GetMatchComplete() &&
            !SystemDebug.Data.m_hudDisabled ) {

            var pointOn = m_arrowRight;
            var pointOff = m_arrowLeft;
            if( hasBall1 ) {
                Utils.Swap( ref pointOn, ref pointOff );
            }

            // The arrow is switched on and given In only once. It then stays active and is not
            // restarted.
            if( !pointOn.gameObject.activeSelf ) {
                pointOn.gameObject.SetActive( true );
                pointOn.SetState( "In" );
            }
            // The state check keeps Out from being set again every frame.
            if( pointOff.gameObject.activeInHierarchy && pointOff.GetStateName() != "Out" ) {
                pointOff.SetState( "Out" );
            }
        } else {
            if( m_arrowRight.gameObject.activeInHierarchy && m_arrowRight.GetStateName() != "Out" ) {
                m_arrowRight.SetState( "Out" );
            }
            if( m_arrowLeft.gameObject.activeInHierarchy && m_arrowLeft.GetStateName() != "Out" ) {
                m_arrowLeft.SetState( "Out" );
            }
        }
    }

    private void UpdateBallOffScreenArrow() {
        var posBall = ( (Vector2)SystemGame.GetBall().transform.position );
        var userCamera = CameraGame.Get.GetCamera();

        // The rectangle starts at the viewport's bottom-left world point and has the orthographic
        // view's size. An orthographic size of 5 at a 16:9 aspect gives about 17.78 by 10 units,
        // and the buffer grows that to about 21.11 by 13.33.
        var camRect = new Rect( userCamera.ViewportToWorldPoint( Vector2.zero ), new Vector2(
                CameraGame.Get.GetCamera().orthographicSize * 2 * userCamera.aspect, userCamera.orthographicSize * 2
            ) );

        var bufferUnits = new Vector2( m_ballOffscreenBuffer, m_ballOffscreenBuffer );
        camRect.min = camRect.min - bufferUnits;
        camRect.max = camRect.max + bufferUnits;

        var showArrow = !camRect.Contains( posBall );
        if( Systems.Match.GetMatchComplete() ) {
            showArrow = false;
        }
        if( showArrow ) {
            if( !m_arrowBall.gameObject.activeSelf ) {
                m_arrowBall.gameObject.SetActive( true );
                m_arrowBall.SetState( "In" );
            }

            // The direction runs from the camera's centre to the ball, in 2D.
            var dir = ( (Vector2)( SystemGame.GetBall().transform.position - userCamera.transform.position ) ).normalized;

            var rot = Utils.GetDirectionRotation( dir );

            var ballArrowRectTransform = m_arrowBall.GetComponent<RectTransform>();
            ballArrowRectTransform.localRotation = rot;

            var parentRect = ballArrowRectTransform.parent.GetComponent<RectTransform>().rect;
            parentRect.min += Vector2.one * m_ballArrowMargin;
            parentRect.xMax -= m_ballArrowMargin;
            parentRect.yMax -= m_ballArrowMarginTop;

            // The half-extents of the parent rect, after the margins are taken off.
            var max = parentRect.size * 0.5f;

            // Projects the direction onto the edge of the rectangle. With max (800, 400) and dir
            // (0.8, 0.6), y becomes 600 and x becomes 533.3. The clamp below brings y back to 400,
            // which gives the point (533.3, 400) on the top edge.
            var point = new Vector2( max.x * Mathf.Sign( dir.x ), max.y * Mathf.Sign( dir.y ) );
            if( dir.x != 0 ) {
                point.y = Mathf.Abs( dir.y / dir.x ) * max.x * Mathf.Sign( dir.y );
            }
            if( dir.y != 0 ) {
                point.x = Mathf.Abs( dir.x / dir.y ) * max.y * Mathf.Sign( dir.x );
            }

            point = point.Clamp( -max, max );
            ballArrowRectTransform.anchoredPosition = point;

            var sign = ( dir.x < 0 ? -1 : 1 );
            // The inner graphic is mirrored vertically whenever the ball lies to the left.
            ballArrowRectTransform.GetChild( 0 ).GetChild( 0 ).localScale = Vector3.one.WithY( sign );

        } else {
            if( m_arrowBall.gameObject.activeInHierarchy && m_arrowBall.GetStateName() != "Out" ) {
                m_arrowBall.SetState( "Out" );
            }
        }
    }
}
