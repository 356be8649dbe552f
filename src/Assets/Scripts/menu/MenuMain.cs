/*
 * Runs the main menu scene from a state machine whose enter and update callbacks are routed here.
 * The intro (the Cyleria logo, then the title with the ball and the mech crash) runs as
 * coroutines; afterwards control moves between the Main, Play, Options, Party and Credits states.
 * Update turns menu input into two skip flags: the intro coroutines poll the minor flag to cut
 * waits short, and OnUpdateState polls the major flag to jump straight to Main. The Msg methods
 * start matchmaking, change state or cycle m_gameType. UpdateMainMenuText then rewrites the menu
 * labels and descriptions from the party state and m_gameType. Once a room is joined as host,
 * Update loads the lobby scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuMain : MonoBehaviour
{
    /// <summary>
    /// The order matters: OnEnterState treats any previous state below Title (None, Start, Cyleria)
    /// as the first entry to Main, so reordering these values changes that check.
    /// </summary>
    private enum eState
    {
        None,
        Start,
        Cyleria,
        Title,
        Main,
        Party,
        Options,
        Play,
        Credits
    }

    /// <summary>
    /// Chooses between two menu layouts. When true there is a single Play item plus a Type item
    /// that ToggleGameType cycles; when false there are separate Local, Online and Party items, and
    /// Play opens the m_menuPlay submenu.
    /// </summary>
    [SerializeField] private bool m_useMatchTypeOption;

    [Header("Object References")]
    [SerializeField] private ListMenu m_menu = null;
    [SerializeField] private MenuParty m_menuParty = null;
    [SerializeField] private Text m_txtDescription;
    [SerializeField] private MenuOptions m_menuOptions = null;
    [SerializeField] private ListMenu m_menuPlay;
    [SerializeField] private MenuMech m_mech;
    [SerializeField] private GuiTransitionLerp[] m_bars;
    [SerializeField] private GameObject m_imgCyleria;
    [SerializeField] private GameObject m_imgTitle;
    [SerializeField] private MenuCredits m_credits = null;
    [SerializeField] private PowerTools.SpriteAnim m_introBall;
    [SerializeField] private Text m_txtVersion;
    [SerializeField] private TextAsset m_versionFile = null;

    [Header("Mech and Ball Initial state")]
    [SerializeField] Vector2 m_mechStartPos = Vector2.zero;
    [SerializeField] float m_mechStartAngle = -25f;
    [SerializeField] Vector2 m_mechStartVel = Vector2.zero;

    [Header("Intro")]
    [SerializeField] AnimationClip m_animIntroBallIn = null;
    [SerializeField] AnimationClip m_animIntroBallOut = null;
    [SerializeField] AudioCue m_soundIntro = null;
    [SerializeField] AudioCue m_soundIntroCrash = null;

    [Header("Camera Positions")]
    [SerializeField] CameraGameMenu.CameraPos m_cameraTitle = new CameraGameMenu.CameraPos();
    [SerializeField] CameraGameMenu.CameraPos m_cameraLogo = new CameraGameMenu.CameraPos();
    [SerializeField] CameraGameMenu.CameraPos m_cameraMain = new CameraGameMenu.CameraPos();
    [SerializeField] CameraGameMenu.CameraPos m_cameraOptions = new CameraGameMenu.CameraPos();

    private StateMachine m_states;
    private GuiPrompt m_connectingPrompt;
    /// <summary>
    /// Set by MenuOk or MenuBack and cleared by SetMinorSkipPoint, so each later intro wait reacts
    /// only to presses made after that point.
    /// </summary>
    private bool m_minorSkip;
    /// <summary>
    /// Set by MenuBack and consumed by OnUpdateState in the Cyleria and Title states, which then
    /// abandon the intro for Main.
    /// </summary>
    private bool m_majorSkip;
    /// <summary>
    /// Kept equal to m_gameType != Public by ToggleGameType; MsgPlay uses it to choose between
    /// MsgPrivate and MsgPublic.
    /// </summary>
    private bool m_private = true;
    private eMenuGameType m_gameType = eMenuGameType.Offline;
    /// <summary>
    /// Non-null only while the intro sound may still be cut short by input; CoroutineTitleStart
    /// clears it at the crash so later presses leave the music alone.
    /// </summary>
    private AudioSource m_audioSourceIntro;
    /// <summary>
    /// The intro coroutine that is currently running, kept so that a major skip can stop it.
    /// </summary>
    private Coroutine m_coroutine;

    private enum eMenu
    {
        None,
        Play,
        Local,
        Online,
        Type,
        Party,
        Quit
    }

    private enum eMenuGameType
    {
        Offline,
        Private,
        Public
    }

    private enum eMenuParty
    {
        None,
        Invite,
        AllowJoin
    }

    private enum eMenuPlay
    {
        None,
        Local,
        Friends,
        Online,
        Back
    }

    /// <summary>
    /// Indexed by the selected main menu item id, clamped below at 0, in OnUpdateState, and paired
    /// by index with MECH_MAGNET_LOOKAT: id 2 gives height 0.54 and look-at (-244, 130).
    /// </summary>
    private static readonly float[] MECH_HEIGHTS = new float[]
    {
        0f,
        0.27f,
        0.54f,
        0.7f,
        0.8f,
    };

    /// <summary>
    /// The x is fixed, and y drops by 80 from one entry to the next.
    /// </summary>
    private static readonly Vector2[] MECH_MAGNET_LOOKAT = new Vector2[]
    {
        new Vector2(-244f, 290f),
        new Vector2(-244f, 210f),
        new Vector2(-244f, 130f),
        new Vector2(-244f,  50f),
        new Vector2(-244f, -30f)
    };

    private void Start()
    {
        // State Machine
        m_states = GetComponent<StateMachine>();
        // These subscriptions come first, so that the SetState calls below already reach
        // OnEnterState.
        m_states.m_actionsOnEnterState += OnEnterState;
        m_states.m_actionsOnExitState += OnExitState;
        m_states.m_actionsUpdateState += OnUpdateState;

        // Callbacks
        m_menuOptions.CallbackOnBack += CallbackOnOptionsBack;
        // Runs once here with the default m_gameType and again at the end of Start, after
        // m_gameType has been read from the party state.
        UpdateMainMenuText();
        m_menuParty.CallbackOnPartyChange += UpdateMainMenuText;
        m_menuParty.CallbackOnPartyLeft += OnPartyLeft;
        m_menuParty.CallbackOnInviteFriends += OnInviteFriends;

        // Set Mech/Ball initial state
        m_mech.transform.position = m_mechStartPos.WithZ(m_mech.transform.position.z);
        m_mech.transform.eulerAngles = m_mech.transform.eulerAngles.WithZ(m_mechStartAngle);

        // Intro or skip it?
        if (Systems.Main.GetSeenSplash() || Systems.Net.PartyState == SystemNet.ePartyState.Member)
        {
            m_states.SetState(eState.Main);

            CameraGameMenu.Get.SetCameraTarget(m_cameraMain, 0f);
            CameraGameMenu.Get.Snap();

            Systems.Main.OnSeenSplash();

            m_mech.gameObject.SetActive(true);
            m_mech.SetVelocity(m_mechStartVel * 0.25f);

            Systems.Main.PlayTitleMusic();
        }
        else
        {
            // In the other case the state is left unchanged here; from Start, OnUpdateState moves
            // on to Cyleria, which begins the intro.
            CameraGameMenu.Get.SetCameraTarget(m_cameraTitle);
            m_mech.SetVelocity(m_mechStartVel);
        }

        m_credits.SetMech(m_mech);
        m_credits.m_callbackOnComplete = OnCreditsComplete;

        m_introBall.gameObject.SetActive(false);

        // A party member starts as Private; Update then corrects this to Public if the leader has
        // published a public game.
        m_gameType = Systems.Net.PartyState == SystemNet.ePartyState.None ? eMenuGameType.Offline : eMenuGameType.Private;
        UpdateMainMenuText();
    }

    private void Update()
    {
        if(Systems.Net == null)
        {
            Debug.LogException(new System.Exception("Systems.Net is null in MenuMain Update"));
        }

        if(m_menu == null)
        {
            Debug.LogException(new System.Exception("m_menu is null in MenuMain Update"));
        }

        if(m_states == null)
        {
            Debug.LogException(new System.Exception("m_states is null in MenuMain Update"));
        }
        // This check runs every frame, so the prompt is hidden and the lobby load requested on
        // each frame the player is the host of a joined room.
        if (Systems.Net.RoomState == SystemNet.eRoomState.Joined && Systems.Net.IsHost )
        {
            if (m_connectingPrompt != null)
            {
                m_connectingPrompt.Hide();
            }

            PhotonNetwork.LoadLevel("SceneLobby");
        }

        // MenuBack sets both flags: it shortens the current wait and also ends the intro. Any
        // intro audio still playing is cut within 0.2 s, with a scratch sound over it.
        if(SystemInput.GetMenuInputDown(eInputButton.MenuBack))
        {
            m_majorSkip = true;
            m_minorSkip = true;

            if(m_audioSourceIntro != null)
            {
                SystemAudio.Stop(ref m_audioSourceIntro, 0.2f); // quick stop
                SystemAudio.Play("SoundMusicScratch");
            }
        }

        // MenuOk only shortens the current intro wait, and it fades the intro audio out over 2 s
        // instead of cutting it.
        if(SystemInput.GetMenuInputDown(eInputButton.MenuOk))
        {
            m_minorSkip = true;

            if(m_audioSourceIntro != null)
            {
                SystemAudio.Stop(ref m_audioSourceIntro, 2f);
            }
        }

        if(Systems.Net.PartyState == SystemNet.ePartyState.Member)
        {
            bool isPublic = SystemSteam.GetMenuGamePublic();
            // A member follows the leader's public flag. Coming from Offline it always updates:
            // with the leader private, isPublic is false and matches the current value, but the
            // Offline clause still moves it to Private.
            if(isPublic != (m_gameType == eMenuGameType.Public) || m_gameType == eMenuGameType.Offline)
            {
                // Change seen on member side when leader change it
                m_gameType = isPublic ? eMenuGameType.Public : eMenuGameType.Private;
                UpdateMainMenuText();
            }
        }
        else
        {
            // Tell friends if the party is a game or not
            SystemSteam.SetMenuGamePublic(m_gameType == eMenuGameType.Public);
        }

        // Members refresh the text each frame while the Type item is enabled. In the match-type
        // layout that refresh calls SetWaitingMenuItems(true, …), which disables Type, so the
        // refreshing stops after the first pass.
        if(Systems.Net.PartyState == SystemNet.ePartyState.Member)
        {
            // Update descriptions member side
            ListMenuItemMain partyButton = m_menu.GetItem(eMenu.Type) as ListMenuItemMain;
            if(partyButton == null)
            {
                Debug.LogException(new System.Exception("Menu item 'Type' is null in MenuMain Update"));
            }

            if(partyButton != null && partyButton.GetEnabled())
            {
                UpdateMainMenuText();
            }
        }
        // End of type display update

        // Version display
        if(Input.GetKeyDown(KeyCode.V))
        {
            if(m_txtVersion != null && m_versionFile != null)
            {
                m_txtVersion.gameObject.SetActive(!m_txtVersion.gameObject.activeSelf);

                // The version text is loaded only when the label is switched on.
                if(m_txtVersion.gameObject.GetActive())
                {
                    m_txtVersion.text = m_versionFile.text;
                }
            }
        }

        // Cancel joining on back
        if(m_states.GetInState(eState.Main) && Systems.Net.PartyState != SystemNet.ePartyState.Member)
        {
            if(Systems.Net.IsJoining && SystemInput.GetMenuInputDown(eInputButton.MenuBack))
            {
                OnCancelConnect();
            }
        }
    }

    private void OnEnterState(string oldState, string newState)
    {
        switch(m_states.GetState<eState>())
        {
            case eState.Cyleria:
            {
                CameraGameMenu.Get.SetCameraTarget(m_cameraTitle);
                m_coroutine = StartCoroutine(CoroutineCyleriaStart());
            }
            break;

            case eState.Title:
            {
                m_coroutine = StartCoroutine(CoroutineTitleStart());
            }
            break;

            case eState.Main:
            {
                eState oldEnumState = m_states.GetState<eState>(oldState);
                // Coming from Start, the camera was already placed by Start, so it is not
                // retargeted.
                if(oldEnumState != eState.Start)
                {
                    CameraGameMenu.Get.SetCameraTarget(m_cameraMain);
                }

                // On the first entry to Main, coming from None, Start or Cyleria, the bars jump to
                // transition 2 and the camera snaps. A skip from Title does the bar transition
                // itself in OnUpdateState.
                if(oldEnumState < eState.Title)
                {
                    // On first entrance
                    System.Array.ForEach(m_bars, item => item.StartTransition(2));
                    CameraGameMenu.Get.SetCameraTarget(m_cameraMain, 0f);
                    CameraGameMenu.Get.Snap();
                }

                UpdateMainMenuText();
            }
            break;

            case eState.Play:
            {
                UpdateMainMenuText();
            }
            break;

            case eState.Options:
            {
                CameraGameMenu.Get.SetCameraTarget(m_cameraOptions);
            }
            break;
        }
    }

    /// <summary>
    /// Passed as the completion callback of GuiWipe.WipeIn in MsgPrivate, so the lobby loads after
    /// the wipe.
    /// </summary>
    private void LoadLobbyScene()
    {
        PhotonNetwork.LoadLevel("SceneLobby");
    }

    private void OnExitState(string oldState, string newState)
    {
    }

    private Coroutine WaitForTimeOrInput(float time)
    {
        return StartCoroutine(CoroutineWaitForTimeOrInput(time));
    }

    /// <summary>
    /// Finishes when the given time has passed or m_minorSkip is set. The flag is not cleared here,
    /// so once it is set every later wait ends at once until SetMinorSkipPoint is called.
    /// </summary>
    private IEnumerator CoroutineWaitForTimeOrInput(float time)
    {
        float startTime = Time.time;
        yield return new WaitUntil(() => Time.time - startTime >= time || m_minorSkip);
    }

    private void SetMinorSkipPoint()
    {
        m_minorSkip = false;
    }

    /// <summary>
    /// Without skips the timeline is 0.2 s of silence, music and intro sound, 2.85 s, the logo
    /// shown for 3 s, then 0.5 s before Title: about 6.55 s in all. The first wait has no skip
    /// point before it, so a press made during the opening 0.2 s also ends it.
    /// </summary>
    private IEnumerator CoroutineCyleriaStart()
    {
        yield return new WaitForSeconds(0.2f);
        Systems.Main.PlayTitleMusic();
        m_audioSourceIntro = SystemAudio.Play(m_soundIntro);
        yield return CoroutineWaitForTimeOrInput(2.85f);
        SetMinorSkipPoint();
        m_imgCyleria.SetActive(true);
        yield return CoroutineWaitForTimeOrInput(3f);
        SetMinorSkipPoint();
        m_imgCyleria.SetActive(false);
        yield return CoroutineWaitForTimeOrInput(0.5f);
        m_states.SetState(eState.Title);
    }

    /// <summary>
    /// Shows the title, waits 1 s, and plays the ball's in animation. Past 80% of that animation
    /// the mech is launched, and the sequence waits until the mech falls below the camera's bottom
    /// edge (camera y minus orthographic size).
    /// </summary>
    private IEnumerator CoroutineTitleStart()
    {
        m_imgTitle.SetActive(true);
        SetMinorSkipPoint();
        yield return CoroutineWaitForTimeOrInput(1f);
        m_introBall.gameObject.SetActive(true);
        m_introBall.Play(m_animIntroBallIn);
        yield return new WaitUntil(() => m_introBall.GetNormalisedTime() > 0.8f);
        m_mech.gameObject.SetActive(true);
        m_mech.SetVelocity(m_mechStartVel);
        m_mech.MenuSetTargetMagnetAngle(145f);
        yield return new WaitWhile(() => m_mech.transform.position.y > CameraGameMenu.Get.transform.position.y - CameraGameMenu.Get.GetCamera().orthographicSize);
        // The crash comes 0.2 s after the mech leaves the view: both shakers fire, the crash sound
        // plays and the intro source is released, then the camera, title and bars move to their
        // logo layout.
        yield return new WaitForSeconds(0.2f);
        m_introBall.gameObject.SetActive(false);
        GetComponent<ScreenShake2D>().Shake(1f);
        SystemAudio.Play(m_soundIntroCrash);
        m_audioSourceIntro = null;
        CameraGameMenu.Get.GetComponent<ScreenShake2D>().Shake(1f);
        CameraGameMenu.Get.SetCameraTarget(m_cameraLogo);
        GuiTransitionLerp titleLerp = m_imgTitle.GetComponent<GuiTransitionLerp>();
        titleLerp.StartTransition(0);
        System.Array.ForEach(m_bars, item => item.StartTransition(0));
        m_introBall.gameObject.SetActive(true);
        m_introBall.Play(m_animIntroBallOut);
        // No skip point is set after the one at the start, so a press made at any time since the
        // title appeared passes this wait at once.
        yield return new WaitUntil(() => m_minorSkip);
        // The mech drives right while the bars and title run transition 1 toward the main layout;
        // Main is entered only after the title transition reports that it has finished.
        SystemAudio.Play("SoundMenuMainStart");
        m_mech.MenuSetControl(eControl.WheelsRight, true);
        System.Array.ForEach(m_bars, item => item.StartTransition(1));
        CameraGameMenu.Get.SetCameraTarget(m_cameraMain);
        GetComponent<ScreenShake2D>().Shake(0.6f);
        CameraGameMenu.Get.GetComponent<ScreenShake2D>().Shake(0.6f);
        titleLerp.StartTransition(1);
        yield return new WaitUntil(() => titleLerp.GetFinished());
        m_states.SetState(eState.Main);
    }

    private IEnumerator CoroutineTitleOut()
    {
        GuiTransitionLerp titleLerp = m_imgTitle.GetComponent<GuiTransitionLerp>();
        titleLerp.StartTransition(1);
        yield return new WaitUntil(() => titleLerp.GetFinished());
        m_imgTitle.SetActive(false);
    }

    private void OnUpdateState(string state)
    {
        switch (m_states.GetState<eState>())
        {
            // Start lasts a single update before the intro begins.
            case eState.Start:
            {
                m_states.SetState(eState.Cyleria);
            }
            break;

            case eState.Cyleria:
            {
                // Becoming a party member during the intro skips it the same way MenuBack does:
                // the coroutine is stopped, its visuals are reset and the state moves to Main.
                if(m_majorSkip || Systems.Net.PartyState == SystemNet.ePartyState.Member)
                {
                    m_majorSkip = false;
                    if(m_coroutine != null)
                    {
                        StopCoroutine(m_coroutine);
                    }
                    m_imgCyleria.SetActive(false);
                    m_mech.gameObject.SetActive(true);
                    Systems.Main.PlayTitleMusic();
                    m_states.SetState(eState.Main);
                }
            }
            break;

            case eState.Title:
            {
                if(m_majorSkip || Systems.Net.PartyState == SystemNet.ePartyState.Member)
                {
                    m_majorSkip = false;
                    if(m_coroutine != null)
                    {
                        StopCoroutine(m_coroutine);
                    }
                    m_introBall.gameObject.SetActive(false);
                    m_mech.gameObject.SetActive(true);
                    System.Array.ForEach(m_bars, item => item.StartTransition(2));
                    m_states.SetState(eState.Main);
                }
            }
            break;

            case eState.Main:
            {
                // Each frame the description and the mech pose follow the selected item. Max(0, …)
                // maps a negative id, such as -1, to entry 0 of both tables.
                m_txtDescription.text = m_menu.GetSelectedDescription();
                int selected = Mathf.Max(0, m_menu.GetSelectedId());
                m_mech.MenuSetTargetHeight(MECH_HEIGHTS[selected]);
                m_mech.MenuSetTargetMagnetLookAt(MECH_MAGNET_LOOKAT[selected]);
                m_mech.MenuSetControl(eControl.WheelsRight, true);
                m_mech.MenuSetControl(eControl.WheelsLeft, false);
                m_mech.MenuSetControl(eControl.ThrusterOn, false);
            }
            break;

            case eState.Options:
            {
                m_txtDescription.text = m_menuOptions.GetComponent<ListMenu>().GetSelectedDescription();
            }
            break;

            case eState.Play:
            {
                m_txtDescription.text = m_menuPlay.GetSelectedDescription();
            }
            break;

            // Party, Credits and any other state without its own case clear the description.
            default:
            {
                m_txtDescription.text = string.Empty;
            }
            break;
        }
    }

    private void SetWaitingMenuItems(bool waiting, eMenu showIndicator = eMenu.None, string waitDescription = null)
    {
        // In the match-type layout only Play shows the wait. Type is disabled while waiting, and
        // if it is the selected item the selection first moves to the first enabled item.
        if(m_useMatchTypeOption)
        {
            ListMenuItemMain btn = m_menu.GetItem(eMenu.Play) as ListMenuItemMain;
            // Items that are missing, or that are not ListMenuItemMain, are skipped.
            if(btn)
			{
                btn.SetWaiting(waiting, (showIndicator == eMenu.Play), waitDescription);
            }
                
            btn = (m_menu.GetItem(eMenu.Type) as ListMenuItemMain);
            if(btn)
            {
                if(btn.GetSelected() && waiting)
                {
                    m_menu.SelectFirstEnabledItem();
                }

                btn.SetEnabled(!waiting);
            }
        }
        else
        {
            // In this layout all three items get the waiting flag, and only the item named by
            // showIndicator shows the indicator.
            ListMenuItemMain btn = m_menu.GetItem(eMenu.Local) as ListMenuItemMain;

            if(btn)
			{
                btn.SetWaiting(waiting, (showIndicator == eMenu.Local), waitDescription);
            }
                
            btn = m_menu.GetItem(eMenu.Online) as ListMenuItemMain;
            if(btn)
            {
                btn.SetWaiting(waiting, (showIndicator == eMenu.Online), waitDescription);
            }
                
            btn = m_menu.GetItem(eMenu.Party) as ListMenuItemMain;
            if(btn)
            {
                btn.SetWaiting(waiting, (showIndicator == eMenu.Party), waitDescription);
            }
        }
    }

    private void MsgPublic()
    {
        // Does nothing when already in a room or when a party member, because the leader starts
        // matches for the party.
        if (Systems.Net.RoomState != SystemNet.eRoomState.None || Systems.Net.PartyState == SystemNet.ePartyState.Member)
        {
            return;
        }

        Systems.Net.StartMatchmakingPublic();
        if (m_useMatchTypeOption)
        {
            SetWaitingMenuItems(true, eMenu.Play, "Connecting");
        }
        else
        {
            SetWaitingMenuItems(true, eMenu.Online, "Connecting");
        }
        // The magnet stays on until OnCancelConnect turns it off.
        m_mech.MenuSetControl(eControl.MagnetOn, true);
    }

    private void MsgPrivate()
    {
        if (Systems.Net.RoomState != SystemNet.eRoomState.None || Systems.Net.PartyState == SystemNet.ePartyState.Member)
        {
            return;
        }

        // A party host matchmakes privately; a player with no party gets a wipe and loads the
        // lobby directly for a local match.
        if (Systems.Net.PartyState == SystemNet.ePartyState.Host)
        {
            Systems.Net.StartMatchmakingPrivate();
            if (m_useMatchTypeOption)
            {
                SetWaitingMenuItems(true, eMenu.Play, "Connecting");
            }
            else
            {
                SetWaitingMenuItems(true, eMenu.Local, "Connecting");
            }
            m_mech.MenuSetControl(eControl.MagnetOn, true);
        }
        else
        {
            GuiWipe.WipeIn(false, LoadLobbyScene);
        }
    }

    private void MsgParty()
    {
        if (Systems.Net.RoomState != SystemNet.eRoomState.None || Systems.Net.PartyState == SystemNet.ePartyState.Member)
        {
            return;
        }

        m_states.SetState(eState.Party);
    }

    private void MsgOptions()
    {
        m_states.SetState(eState.Options);
        // CallbackOnOptionsBack reverses the thruster, height and right wheels set here; the
        // magnet angle is left as it is.
        m_mech.MenuSetTargetMagnetAngle(45f);
        m_mech.MenuSetControl(eControl.ThrusterOn, true);
        m_mech.MenuSetTargetHeight(1f);
        m_mech.MenuSetControl(eControl.WheelsRight, true);
    }

    private void MsgQuit()
    {
        Application.Quit();
    }

    private void MsgCredits()
    {
        // The credits return to Main through OnCreditsComplete, which Start assigns to m_credits.
        m_states.SetState(eState.Credits); // start credits
        m_mech.MenuSetTargetHeight(1f);
        m_mech.MenuSetTargetMagnetAngle(45f);
    }

    private void MsgPlay()
    {
        // In the match-type layout Play starts a match right away, private or public following
        // m_private; otherwise it opens the Play submenu.
        if (m_useMatchTypeOption)
        {
            if(m_private)
            {
                MsgPrivate();
            }
            else
            {
                MsgPublic();
            }
        }
        else
        {
            m_states.SetState(eState.Play);
        }
    }

    private void MsgPlayBack()
    {
        m_states.SetState(eState.Main);
    }

    private void MsgToggleGameTypeLeft()
    {
        ToggleGameType(false);
    }

    private void MsgToggleGameTypeRight()
    {
        ToggleGameType(true);
    }

    private void MsgToggleGameType()
    {
        ToggleGameType(true);
    }

    void ToggleGameType(bool increment)
    {
        eMenuGameType previousType = m_gameType;
        // Offline can be chosen only when this user has not been invited and is either outside a
        // party or alone in one.
        bool offlineAvailable = !m_menuParty.GetUserInvitedFlag() && (Systems.Net.PartyState == SystemNet.ePartyState.None || ( Systems.Net.GetPartySize() <= 1 ) );

        // Forward the cycle is Offline, Private, Public, then Offline again, or Private when
        // Offline is not available. With 3 players in the party, Public goes to Private.
        if (increment)
        {
            if (m_gameType == eMenuGameType.Public)
            {
                m_gameType = offlineAvailable ? eMenuGameType.Offline : eMenuGameType.Private;
            }
            else
            {
                // This step depends on the declared order Offline, Private, Public.
                m_gameType = m_gameType + 1;
            }
        }
        else
        {
            // Backward the cycle is Public, Private, then Offline, or Public when Offline is not
            // available; from Offline it wraps to Public.
            if (m_gameType == eMenuGameType.Private)
            {
                m_gameType = offlineAvailable ? eMenuGameType.Offline : eMenuGameType.Public;
            }
            else if (m_gameType == eMenuGameType.Offline)
            {
                m_gameType = eMenuGameType.Public;
            }
            else
            {
                m_gameType = eMenuGameType.Private;
            }
        }

        // Leaving Offline with no party hosts one, whichever direction was taken. Landing on
        // Offline otherwise leaves the party.
        if (previousType == eMenuGameType.Offline && Systems.Net.PartyState == SystemNet.ePartyState.None)
        {
            Systems.Net.HostParty();
        }
        else if(m_gameType == eMenuGameType.Offline)
        {
            Systems.Net.LeaveParty();
        }

        m_private = m_gameType != eMenuGameType.Public;

        UpdateMainMenuText();
    }

    private void OnCreditsComplete()
    {
        m_states.SetState(eState.Main);
    }

    private void OnDestroy()
    {
        // The prompt is hidden only while Systems is still active.
        if (Systems.Active && m_connectingPrompt != null)
        {
            m_connectingPrompt.Hide();
        }
    }

    /// <summary>
    /// Reverses MsgPublic and MsgPrivate: disconnects, clears every waiting item and turns the
    /// magnet off.
    /// </summary>
    private void OnCancelConnect()
    {
        Systems.Net.Disconnect();
        m_connectingPrompt = null;
        SetWaitingMenuItems(false, eMenu.None);
        m_mech.MenuSetControl(eControl.MagnetOn, false);
    }

    private void CallbackOnOptionsBack()
    {
        m_states.SetState(eState.Main);
        m_mech.MenuSetControl(eControl.ThrusterOn, false);
        m_mech.MenuSetTargetHeight(0f);
        m_mech.MenuSetControl(eControl.WheelsRight, false);
    }

    private void CallbackOnJoinBack()
    {
        m_states.SetState(eState.Main);
    }

    private void OnPartyLeft()
    {
        // Without a party, only Offline applies.
        m_gameType = eMenuGameType.Offline;
        UpdateMainMenuText();
    }

    private void OnInviteFriends()
    {
        // An invite sent while Offline moves the type up to Private; Public is left unchanged.
        if(m_gameType == eMenuGameType.Offline)
        {
            m_gameType = eMenuGameType.Private;
        }

        UpdateMainMenuText();
    }

    void UpdateMainMenuText()
    {
        if (m_useMatchTypeOption)
        {
            // Members always see Play waiting on the leader. Otherwise the Play text is reset only
            // when not joining and not online, so a "Connecting" state set by MsgPublic or
            // MsgPrivate stays while the connection is in progress.
            if(Systems.Net.PartyState == SystemNet.ePartyState.Member)
            {
                SetWaitingMenuItems(true, eMenu.Play, "Waiting for party leader");
            }
            else if(!Systems.Net.IsJoining && !Systems.Net.IsOnline )
            {
                if (Systems.Net.PartyState == SystemNet.ePartyState.None)
                {
                    SetWaitingMenuItems(false, eMenu.None);
                    m_menu.SetItemDescription(eMenu.Play, m_private ? "Start a local match" : "Join a public match online");
                }
                else
                {
                    SetWaitingMenuItems(false, eMenu.None);
                    m_menu.SetItemDescription(eMenu.Play, m_private ? "Start a private match" : "Find a public match online");
                }
            }

            if(m_gameType == eMenuGameType.Offline)
            {
                m_menu.SetItemText(eMenu.Type, "Type: Offline");
            }
            else if(m_gameType == eMenuGameType.Private)
            {
                m_menu.SetItemText(eMenu.Type, "Type: Private");
            }
            else if(m_gameType == eMenuGameType.Public)
            {
                m_menu.SetItemText(eMenu.Type, "Type: Public");
            }

            if(m_gameType == eMenuGameType.Offline)
            {
                m_menu.SetItemDescription(eMenu.Type, "Play with: Local players only");
            }
            else if(m_gameType == eMenuGameType.Private)
            {
                m_menu.SetItemDescription(eMenu.Type, "Play with: Your party");
            }
            else if(m_gameType == eMenuGameType.Public)
            {
                m_menu.SetItemDescription(eMenu.Type, "Play with: Your party vs. others online");
            }
        }
        else
        {
            // Members wait on Local. Otherwise the labels switch between the no-party texts and
            // the texts for a party that exists but that this player does not join as a member.
            if (Systems.Net.PartyState == SystemNet.ePartyState.Member)
            {
                SetWaitingMenuItems(true, eMenu.Local, "Waiting for party leader");
            }
            else if (Systems.Net.PartyState == SystemNet.ePartyState.None)
            {
                SetWaitingMenuItems(false, eMenu.None);
                m_menu.SetItemText(eMenu.Party, "Create Party");
                m_menu.SetItemDescription(eMenu.Local, "Play a local match");
                m_menu.SetItemDescription(eMenu.Online, "Play a public match online");
                m_menu.SetItemDescription(eMenu.Party, "Create a party to play with friends online");

                m_menuPlay.SetItemDescription(eMenuPlay.Online, "Find a public match online");
            }
            else
            {
                SetWaitingMenuItems(false, eMenu.None);
                m_menu.SetItemText(eMenu.Party, "Manage Party");
                m_menu.SetItemDescription(eMenu.Local, "Play with your party");
                m_menu.SetItemDescription(eMenu.Online, "Pit your party against others online");
                m_menu.SetItemDescription(eMenu.Party, "Manage your party");

                m_menuPlay.SetItemDescription(eMenuPlay.Online, "Pit your party against others online");
            }
        }
    }
}
