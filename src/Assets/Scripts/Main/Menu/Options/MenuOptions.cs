/*
 * Runs the options screen on top of a ListMenu. The Msg methods, whose names pair eMenu items with
 * Left/Right, each change one setting and refresh that item's text. Audio, match, region, GIF and
 * party settings take effect at once and set m_dirty, so Back saves them. Resolution, fullscreen
 * and monitor are only staged: they enable the Apply item and take effect in MsgApply.
 * UpdateText(), run on Start and on each enable, rebuilds the unique resolution list, resets the
 * staged display values and redraws every item.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class MenuOptions : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key holding the chosen monitor index.
    /// </summary>
    private static readonly string PLAYERPREFS_MONITOR = "UnitySelectMonitor";

    public System.Action CallbackOnBack;

    private ListMenu m_menu;

    /// <summary>
    /// Index into m_uniqueResolutions, not into Screen.resolutions.
    /// </summary>
    private int m_currentRes = 0;
    private bool m_fullScreen;
    private int m_monitor;

    /// <summary>
    /// Set only by changes that need saving. The staged display changes do not set it.
    /// </summary>
    private bool m_dirty = false;

    /// <summary>
    /// Indices into Screen.resolutions. Each index is the first entry of a width×height that
    /// differs from the entry kept before it.
    /// </summary>
    private List<int> m_uniqueResolutions = new List<int>();

    //--------------------
    // Monobehaviour
    //--------------------
    private void Awake()
    {
        m_menu = GetComponent<ListMenu>();
        m_menu.SetOwner( gameObject );
        // Apply starts disabled because nothing is staged yet.
        m_menu.SetItemEnabled( eMenu.Apply, false );
    }

    private void Start()
    {
        m_dirty = false;
        UpdateText();
    }

    private void OnEnable()
    {
        // Each opening starts clean, so Back saves only changes made during this visit.
        m_dirty = false;

        // Hide match settings in game scene
        m_menu.SetItemVisible( eMenu.MatchMode, !SystemMain.GetIsGameScene() );
        // The MatchModeValue row is hidden in the game scene along with MatchMode.
        m_menu.SetItemVisible( eMenu.MatchModeValue, !SystemMain.GetIsGameScene() );

        if( Systems.Valid )
        {
            UpdateText();
        }
    }

    //--------------------
    // Local
    //--------------------
    private void UpdateText()
    {
        // The stored monitor index is read, falling back to the current field value, which is 0 on
        // first use.
        m_monitor = PlayerPrefs.GetInt( PLAYERPREFS_MONITOR, m_monitor );

        var currentWidth = Screen.width;
        var currentHeight = Screen.height;
        m_menu.SetItemEnabled( eMenu.Apply, false );

        // Get unique resolution list
        m_uniqueResolutions.Clear();
        var resolutions = Screen.resolutions;
        // If no listed resolution matches the screen, the selection falls back to entry 0.
        m_currentRes = 0;
        // The default Resolution is 0×0, so the first entry is always kept. Only adjacent
        // duplicates are merged. For example, [1280×720@60, 1920×1080@60, 1920×1080@144] gives
        // indices [0, 1], and a 1920×1080 screen selects position 1.
        Resolution lastRes = new Resolution();
        for( int i = 0; i < resolutions.Length; i++ )
        {
            var resolution = resolutions[i];
            if( lastRes.width != resolution.width || lastRes.height != resolution.height )
            {
                lastRes = resolution;
                m_uniqueResolutions.Add( i );

                // Select the current screen resolution
                if( resolution.width == currentWidth / 1 && resolution.height == currentHeight / 1 )
                {
                    m_currentRes = m_uniqueResolutions.Count - 1;
                }
            }
        }

        // Reading the real screen state discards any fullscreen toggle that was not applied.
        m_fullScreen = Screen.fullScreen;

        // Every value below Count is redrawn. Values with no case in the switch, such as Back and
        // Apply, leave their text unchanged.
        for( int i = 0; i < (int)eMenu.Count; ++i )
        {
            UpdateText( (eMenu)i );
        }
    }

    private void UpdateText( eMenu item )
    {
        switch( item )
        {
            // Volumes run from 0 to 1 and are shown as whole percents, so 0.35 shows as 35.
            case eMenu.Sound:       SetItemData( item, "Sound: " + Mathf.RoundToInt( SystemAudio.GetVolume( AudioCue.eAudioType.Sound ) * 100 ) ); break;
            case eMenu.Music:       SetItemData( item, "Music: " + Mathf.RoundToInt( SystemAudio.GetVolume( AudioCue.eAudioType.Music ) * 100 ) ); break;
            case eMenu.Commentary:  SetItemData( item, "Commentary: " + Mathf.RoundToInt( SystemAudio.GetVolume( AudioCue.eAudioType.Dialog ) * 100 ) ); break;
            case eMenu.MatchMode:
            {
                SetItemData( item, "Match Type: " + ( Systems.OptionsData.MatchMode == eMatchMode.Timed ? "Timed" : "Goals" ) );
                break;
            }
            case eMenu.MatchModeValue:
            {
                if( Systems.OptionsData.MatchMode == eMatchMode.Timed )
                {
                    SetItemData( item, "Time Limit: " + Systems.OptionsData.MatchModeTimeLimit + " Mins" );
                }
                else
                {
                    SetItemData( item, "First to: " + Systems.OptionsData.MatchModeGoalLimit + " Goals" );
                }
                break;
            }
            case eMenu.ExhibitionMode:SetItemData( item, "Showcase Mode: " + ( Systems.OptionsData.GetExhibitionModeFlag() ? "On" : "Off" ) ); break;
            case eMenu.Gif:         SetItemData( item, "Size: " + Constants.GIF_TEXT[(int)Systems.OptionsData.GifRecordingType] ); break;
            case eMenu.Region:      SetItemData( item, "Region: " + ( Systems.OptionsData.PreferredRegion == CloudRegionCode.none ? "Auto" : Systems.OptionsData.PreferredRegion.ToString().ToUpper() ) ); break;
            case eMenu.PartyJoin:   SetItemData( item, Systems.Net.GetPartyAllowJoin() ? "Friends Can Join" : "Invite Only" ); break;
            case eMenu.Fullscreen: SetItemData( item, "Fullscreen: " + ( m_fullScreen ? "On" : "Off" ) ); break;
            // Quality level 0 is shown as VSync off and any other level as on. MsgVSync switches
            // between levels 0 and 1.
            case eMenu.Vsync: SetItemData( item, "VSync: " + ( QualitySettings.GetQualityLevel() == 0 ? "Off" : "On" ) ); break;
            case eMenu.Monitor:
            {
                if( m_monitor == 0 )
                    SetItemData( item, "Display: Primary", false, true );
                else
                    SetItemData( item, "Display: Secondary " + m_monitor );
                break;
            }
            // The text goes through both indices: staged position, then the Screen.resolutions
            // index, then that resolution's size.
            case eMenu.Resolution: SetItemData( eMenu.Resolution, Screen.resolutions[m_uniqueResolutions[m_currentRes]].width + " x " + Screen.resolutions[m_uniqueResolutions[m_currentRes]].height, true, true ); break;
        }
    }

    private void MsgBack()
    {
        // An enabled Apply item means display changes are staged. Ignore goes straight to Back,
        // and the staged values are reset the next time UpdateText runs.
        if( m_menu.GetItem<MenuOptions.eMenu>( eMenu.Apply ).GetEnabled() )
        {
            Systems.Gui.ShowPrompt( "Apply", "Apply screen resolution changes?", "Apply", MsgApply, "Ignore", Back );
        }
        else
        {
            Back();
        }
    }

    private void Back()
    {
        if( m_dirty )
        {
            Systems.Save.Save();
        }
        if( CallbackOnBack != null )
        {
            CallbackOnBack();
        }
    }

    private void MsgSoundLeft()
    {
        m_dirty = true;
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Sound );
        // Each step is 5%, clamped to 0..1, so 0.02 - 0.05 becomes 0. The music and commentary
        // handlers below follow the same pattern.
        volume -= 0.05f;
        volume = Mathf.Clamp01( volume );

        SystemAudio.SetVolume( AudioCue.eAudioType.Sound, volume );
        UpdateText( eMenu.Sound );
    }

    private void MsgSoundRight()
    {
        m_dirty = true;
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Sound );
        volume += 0.05f;
        volume = Mathf.Clamp01( volume );

        SystemAudio.SetVolume( AudioCue.eAudioType.Sound, volume );
        UpdateText( eMenu.Sound );
    }

    private void MsgMusicLeft()
    {
        m_dirty = true;
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Music );
        volume -= 0.05f;
        volume = Mathf.Clamp01( volume );

        SystemAudio.SetVolume( AudioCue.eAudioType.Music, volume );
        UpdateText( eMenu.Music );
    }

    private void MsgMusicRight()
    {
        m_dirty = true;
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Music );
        volume += 0.05f;
        volume = Mathf.Clamp01( volume );

        SystemAudio.SetVolume( AudioCue.eAudioType.Music, volume );
        UpdateText( eMenu.Music );
    }

    private void MsgCommentaryLeft()
    {
        m_dirty = true;
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Dialog );
        volume -= 0.05f;
        volume = Mathf.Clamp01( volume );

        SystemAudio.SetVolume( AudioCue.eAudioType.Dialog, volume );
        UpdateText( eMenu.Commentary );
    }

    private void MsgCommentaryRight()
    {
        m_dirty = true;
        float volume = SystemAudio.GetVolume( AudioCue.eAudioType.Dialog );
        volume += 0.05f;
        volume = Mathf.Clamp01( volume );

        SystemAudio.SetVolume( AudioCue.eAudioType.Dialog, volume );
        UpdateText( eMenu.Commentary );
    }

    private void MsgMatchMode()
    {
        m_dirty = true;
        // The mode flips between Goals and Timed. Both rows are redrawn because the value row's
        // label and limit depend on the mode.
        Systems.OptionsData.MatchMode = Systems.OptionsData.MatchMode == eMatchMode.Goals ? eMatchMode.Timed : eMatchMode.Goals;
        UpdateText( eMenu.MatchMode );
        UpdateText( eMenu.MatchModeValue );
    }

    private void MsgMatchModeLeft()
    {
        MsgMatchMode();
    }

    private void MsgMatchModeRight()
    {
        MsgMatchMode();
    }

    private void MsgMatchModeValueLeft()
    {
        m_dirty = true;
        if( Systems.OptionsData.MatchMode == eMatchMode.Timed )
        {
            // Time limits stay in 2..20 minutes and goal limits in 1..20.
            Systems.OptionsData.MatchModeTimeLimit = Mathf.Clamp( Systems.OptionsData.MatchModeTimeLimit - 1, 2, 20 );
        }
        else
        {
            Systems.OptionsData.MatchModeGoalLimit = Mathf.Clamp( Systems.OptionsData.MatchModeGoalLimit - 1, 1, 20 );
        }
        UpdateText( eMenu.MatchModeValue );
    }

    private void MsgMatchModeValueRight()
    {
        m_dirty = true;

        if( Systems.OptionsData.MatchMode == eMatchMode.Timed )
        {
            Systems.OptionsData.MatchModeTimeLimit = Mathf.Clamp( Systems.OptionsData.MatchModeTimeLimit + 1, 2, 20 );
        }
        else
        {
            Systems.OptionsData.MatchModeGoalLimit = Mathf.Clamp( Systems.OptionsData.MatchModeGoalLimit + 1, 1, 20 );
        }
        UpdateText( eMenu.MatchModeValue );
    }
    
    private void MsgExhibitionMode()
    {
        m_dirty = true;
        Systems.OptionsData.SetExhibitionModeFlag( !Systems.OptionsData.GetExhibitionModeFlag() );
        UpdateText( eMenu.ExhibitionMode );
    }

    private void MsgExhibitionModeLeft()
    {
        MsgExhibitionMode();
    }

    private void MsgExhibitionModeRight()
    {
        MsgExhibitionMode();
    }

    private void MsgPartyJoin()
    {
        m_dirty = true;
        var on = !Systems.Net.GetPartyAllowJoin();
        Systems.Net.SetPartyAllowJoin( on );
        UpdateText( eMenu.PartyJoin );
    }

    private void MsgRegion()
    {
        MsgRegionRight();
    }

    private void MsgRegionLeft()
    {
        // Region stepping treats none as Auto. Left from Auto does nothing and left from eu
        // returns to Auto. A step that lands on none is taken once more, so none is reached only
        // through eu.
        if( Systems.OptionsData.PreferredRegion == CloudRegionCode.none )
        {
            return;
        }
        m_dirty = true;
        if( Systems.OptionsData.PreferredRegion == CloudRegionCode.eu )
        {
            Systems.OptionsData.PreferredRegion = CloudRegionCode.none;
        }
        else
        {
            Systems.OptionsData.PreferredRegion--;
            if( Systems.OptionsData.PreferredRegion == CloudRegionCode.none )
            {
                Systems.OptionsData.PreferredRegion--;
            }
        }
        UpdateText( eMenu.Region );
    }

    private void MsgRegionRight()
    {
        // Right stops at rue. From Auto it goes to eu.
        if( Systems.OptionsData.PreferredRegion >= CloudRegionCode.rue )
        {
            return;
        }
        m_dirty = true;

        if( Systems.OptionsData.PreferredRegion == CloudRegionCode.none )
        {
            Systems.OptionsData.PreferredRegion = CloudRegionCode.eu;
        }
        else
        {
            Systems.OptionsData.PreferredRegion++;
            if( Systems.OptionsData.PreferredRegion == CloudRegionCode.none )
            {
                Systems.OptionsData.PreferredRegion++;
            }
        }
        UpdateText( eMenu.Region );
    }

    private void MsgGif()
    {
        MsgGifRight();
    }

    private void MsgGifLeft()
    {
        // The GIF size stays within XSmall..XLarge.
        if( Systems.OptionsData.GifRecordingType == eReplayGifType.XSmall )
        {
            return;
        }

        m_dirty = true;
        Systems.OptionsData.GifRecordingType--;
        UpdateText( eMenu.Gif );
    }

    private void MsgGifRight()
    {
        if( Systems.OptionsData.GifRecordingType >= eReplayGifType.XLarge )
        {
            return;
        }

        m_dirty = true;
        Systems.OptionsData.GifRecordingType++;
        UpdateText( eMenu.Gif );
    }

    private void MsgFullscreenLeft()
    {
        MsgFullscreen();
    }

    private void MsgFullscreenRight()
    {
        MsgFullscreen();
    }

    private void MsgFullscreen()
    {
        m_fullScreen = !m_fullScreen;
        // Fullscreen is only staged. MsgApply passes m_fullScreen on when it applies the staged
        // resolution.
        m_menu.SetItemEnabled( eMenu.Apply, true );
        UpdateText( eMenu.Fullscreen );
    }

    private void MsgVSyncLeft()
    {
        MsgVSync();
    }

    private void MsgVSyncRight()
    {
        MsgVSync();
    }

    private void MsgVSync()
    {
        // VSync is toggled by switching the quality level between 0 and 1. The label is refreshed
        // at the end of the frame by the coroutine.
        int quality = QualitySettings.GetQualityLevel() == 0 ? 1 : 0;
        QualitySettings.SetQualityLevel( quality, true );
        StartCoroutine( CoroutineQualityChange() );
    }

    private IEnumerator CoroutineQualityChange()
    {
        yield return new WaitForEndOfFrame();

        UpdateText( eMenu.Vsync );
    }

    private void MsgResolutionLeft()
    {
        if( m_currentRes > 0 )
        {
            --m_currentRes;
            m_menu.SetItemEnabled( eMenu.Apply, true );
            UpdateText( eMenu.Resolution );
        }
    }

    private void MsgResolutionRight()
    {
        if( m_currentRes < m_uniqueResolutions.Count - 1 )
        {
            ++m_currentRes;
            m_menu.SetItemEnabled( eMenu.Apply, true );
            UpdateText( eMenu.Resolution );
        }
    }

    private void MsgMonitorLeft()
    {
        if( m_monitor > 0 )
        {
            --m_monitor;
            m_menu.SetItemEnabled( eMenu.Apply, true );
            UpdateText( eMenu.Monitor );
        }
    }

    private void MsgMonitorRight()
    {
        // The monitor index is capped by the number of connected displays.
        var maxIndex = Display.displays.Length - 1;
        if( m_monitor < maxIndex )
        {
            ++m_monitor;
            m_menu.SetItemEnabled( eMenu.Apply, true );
            UpdateText( eMenu.Monitor );
        }
    }

    private void MsgApply()
    {
        // Selection moves to the item after the current one, and then Apply is disabled.
        m_menu.SetSelectedItem( m_menu.GetSelectedId() + 1 );
        m_menu.SetItemEnabled( eMenu.Apply, false );
        // A monitor change takes priority. When the chosen monitor differs from the saved one, it
        // is saved and activated, the resolution is reset, and the menu is redrawn after 1.01 s.
        // The staged resolution and fullscreen are not applied in that case.
        if( Display.displays.IsIndexValid( m_monitor ) )
        {
            Display display = Display.displays[m_monitor];
            if( display != null && PlayerPrefs.GetInt( PLAYERPREFS_MONITOR, 0 ) != m_monitor )
            {
                PlayerPrefs.SetInt( PLAYERPREFS_MONITOR, m_monitor );
                display.Activate();
                // Fullscreen takes the display's native size. Windowed mode keeps the current
                // window size.
                if( Screen.fullScreen )
                {
                    var width = display.systemWidth;
                    var height = display.systemHeight;
                    Screen.SetResolution( width, height, true );
                }
                else
                {
                    Screen.SetResolution( Screen.width, Screen.height, false );
                }
                Invoke( "UpdateText", 1.01f );
                return;
            }
        }

        // Otherwise the staged resolution is applied with the staged fullscreen flag, after its
        // indices are bounds-checked.
        if( m_currentRes >= 0 && m_currentRes < m_uniqueResolutions.Count && Screen.resolutions.IsIndexValid( m_uniqueResolutions[m_currentRes] ) )
        {
            var resolution = Screen.resolutions[m_uniqueResolutions[m_currentRes]];
            Screen.SetResolution( resolution.width, resolution.height, m_fullScreen );
        }
    }

    private void SetItemData( eMenu item, string text, bool left = false, bool right = false )
    {
        m_menu.SetItemText( item, text );
    }
    private enum eMenu
    {
        None,
        Back,

        Sound,
        Music,
        Commentary,
        MatchMode,
        MatchModeValue,
        ExhibitionMode,

        Region,
        PartyJoin,
        Gif,

        Resolution,
        Fullscreen,
        Monitor,
        Vsync,
        Apply,

        /// <summary>
        /// Count marks the number of items and is the loop bound in UpdateText.
        /// </summary>
        Count,
    }
}
