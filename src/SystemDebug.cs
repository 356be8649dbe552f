using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;

public class SystemDebug : Singleton<SystemDebug> 
{
	/// <summary>
	/// Starts true so logging works before Awake; Awake then limits it to the editor or debug
	/// builds.
	/// </summary>
	private static bool	m_enabled = true;
	
	[Serializable]
	public class DebugData
	{
		public bool m_skipIntroStates = false;
		public bool m_hudDisabled = false;
		public bool m_showLog = true;
		public int m_mechDebugControls = -1;
	}
	[SerializeField]
	private DebugData m_data;

	private class DebugWorkingData
	{
		public bool		m_debugGuiEnabled = false;
		public Vector2	m_scrollPos = Vector2.zero;
		public string[]	m_debugStrings = new string[10];
		public List<string>	m_log = new List<string>();
	}
	private DebugWorkingData		m_workingData;
	private DebugData				m_defaultData = new DebugData();
	
	public SystemDebug()
	{
		// Set instance for Singleton
		SetSingleton(this);
	}	
	private static DebugWorkingData WorkingData
	{
		// Dereferences the instance, so callers need a live SystemDebug; the Log overloads check
		// for this first.
		get { return m_instance.m_workingData; }
	}


	//
	// Public interface
	//
	public bool Enabled
	{
		get { return m_enabled; }
	}
	public static bool GetEnabled()
	{
		return m_enabled;
	}

	public static void ShowGUI()
	{
		if( m_enabled )
		{
			WorkingData.m_debugGuiEnabled = true;
		}
	}
	public static void HideGUI()
	{
		if( m_enabled )
		{
			WorkingData.m_debugGuiEnabled = false;
		}
	}
	
	public static DebugData Data
	{
		// When disabled, callers read a fresh DebugData, so every debug flag keeps its default.
		get { return m_enabled ? m_instance.m_data : m_instance.m_defaultData; }
	}
	
	public static void ShowError(string message, string title = "Error")
	{
		// Show ui prompt if gui is setup
		if( Systems.Gui != null )
		{
			Systems.Gui.ShowPrompt( title, message, "Ok" );
		}
		// Always output to log
		Log( title + ": " + message );
	}

	public static void Log(string message)
	{
		if( !m_enabled )
		{
			return;
		}
	
		Debug.Log(message);
		
		// Early out of no debug instance is setup
		if( m_instance == null || WorkingData == null )
		{
			return;
		}
		
		// Store log
		WorkingData.m_log.RemoveAll( (string item) => item == message );
		WorkingData.m_log.Add( message );
		// Keeps only the 10 newest distinct messages; the oldest sits at index 0.
		if( WorkingData.m_log.Count > 10 )
		{
			WorkingData.m_log.RemoveAt( 0 );
		}
	}
	
	public enum eChannel { Gameplay, Arena }

	public static void Log(eChannel channel, string message)
	{
		Log( "[" + channel + "] " + message );
	}

	/// <summary>
	/// Sets a fixed slot of the ten debug strings; an out-of-range index is ignored.
	/// </summary>
	public static void Log(int index, string message)
	{
		if( !m_enabled || m_instance == null || WorkingData == null )
		{
			return;
		}
		
		if( WorkingData.m_debugStrings.IsIndexValid( index ) )
		{
			WorkingData.m_debugStrings[index] = message;
		}
	}
	
	//
	// MonoBehaviour
	//
	private void Awake()
	{
		DontDestroyOnLoad( this );

		m_enabled = Application.isEditor || Debug.isDebugBuild;
		
		// This is publically accessible, so don't enable this data in a release build
		if( Application.isEditor == false && Debug.isDebugBuild == false )
		{
			m_data.m_skipIntroStates = false;
		}

		if( m_enabled )
		{
			m_workingData = new DebugWorkingData();	
		}
	}

	private void Update()
	{
		if( m_enabled )
		{
			// The key combo can enable the debug before its working data exists
			if( m_workingData == null )
			{
				m_workingData = new DebugWorkingData();	
			}
			
			if( Input.GetKey(KeyCode.BackQuote) )
			{
				// Toggle debug gui
				if( Input.GetKeyDown( KeyCode.D ) )
				{
					if( WorkingData.m_debugGuiEnabled )
					{
						HideGUI();
					}
					else
					{
						ShowGUI();
					}
				}
				// Toggle mech debug control enabled
				if( Input.GetKeyDown( KeyCode.M ) )
				{
					// Cycles -1, 0, 1, then back to -1, where -1 means off.
					++m_data.m_mechDebugControls;
					if( m_data.m_mechDebugControls == 2 )
					{
						m_data.m_mechDebugControls = -1;
					}
					
					Debug.Log( "Mech debug controls: " + (m_data.m_mechDebugControls == -1 ? "disabled" : "enabled for mech " + m_data.m_mechDebugControls ) );
				}
				// GUI elements disable
				if (Input.GetKeyDown(KeyCode.H))
				{
					m_data.m_hudDisabled = !m_data.m_hudDisabled;
					Debug.Log(m_data.m_hudDisabled ? "Disabled HUD" : "Enabled HUD");
					if( Systems.Game != null )
					{
						Systems.Game.GetGuiGame().DebugUpdateGuiDisabled();
					}
				}
			}
		}
		// This key combo enables the debug in a non-debug build
		else if( Input.GetKey( KeyCode.BackQuote ) &&
			Input.GetKey( KeyCode.R ) &&
			Input.GetKey( KeyCode.H ) &&
			Input.GetKey( KeyCode.B ) )
		{
			m_enabled = true;
		}
	}
	
	private void OnGUI()
	{
		if( !m_enabled )
		{
			return;
		}

		// The debug can start uninitialized, so the working data needs to be set up on this gui call as well
		if( m_workingData == null )
		{
			m_workingData = new DebugWorkingData();	
		}

		// Drawn only when the log is allowed and the GUI has been toggled on.
		if( !Data.m_showLog || !WorkingData.m_debugGuiEnabled )
		{
			return;
		}

		// Output debug log at bottom of screen
		GUI.color = Color.black;
		// Fills the bottom 200 pixels and 90% of the screen width.
		GUILayout.BeginArea( new Rect( 0, Screen.height - 200, Screen.width * 0.9f, 200 ) );
		// Output Log
		GUILayout.Label( "Log:" );
		WorkingData.m_scrollPos = GUILayout.BeginScrollView( WorkingData.m_scrollPos );
		for( int i = 0; i < WorkingData.m_log.Count; ++i )
		{
			GUILayout.Label( "   " + WorkingData.m_log[i] );
		}
		GUILayout.EndScrollView();
		
		// Output the indexed debug strings
		StringBuilder combinedData = new StringBuilder( "Data: " );
		bool firstItem = true;
		// Empty slots are skipped, so slots 0 and 3 set to "a" and "b" give "Data: a | b".
		for( int i = 0; i < WorkingData.m_debugStrings.Length; ++i )
		{
			if( String.IsNullOrEmpty( WorkingData.m_debugStrings[i] ) == false )
			{
				if( firstItem )
				{
					firstItem = false;
				}
				else
				{
					combinedData.Append( " | " );
				}
				combinedData.Append( WorkingData.m_debugStrings[i] );
			}
		}
		GUILayout.Label( combinedData.ToString() );
		
		GUILayout.EndArea();
	}
}
