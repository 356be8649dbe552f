using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

/// <summary>
/// Class to handle persistent game data
/// </summary>
public class SystemSave : Singleton<SystemSave>
{
    /// <summary>
    /// Allow editing of save version number in the inspector, in case we want to update it for some reason
    /// </summary>
    [SerializeField]
    private int m_saveVersion = 1;

    /// <summary>
    /// Minimum required save version
	/// Don't increase this if possible- It'll break people's save games!
    /// </summary>
    [SerializeField]
    [Tooltip("Don't increase this if possible- It'll break people's save games!")]
    private int m_saveVersionRequired = -1;

	//State tracking
	private bool m_startedProcessing;
	private bool m_processing;
	
	//List of objects that need our save data
	private List<ISaveable> m_saveables = new List<ISaveable>();

    //Callbacks for when syncing is done
    public Action<SaveHelper> CallbackSync;
    public Action<bool> CallbackPostSync;
	
	public void RegisterSaveable(ISaveable saveable)
	{
		m_saveables.Add(saveable);
	}

	public void UnregisterSaveable(ISaveable saveable)
	{
		m_saveables.Remove(saveable);
	}
	
	/// <summary>
	/// Checks whether we're still processing data or not. The GameStarter should check this to decide whether or not to continue loading the scene.
	/// </summary>
	/// <returns><c>true</c>, if we're still processing, <c>false</c> otherwise.</returns>
	public bool IsProcessing()
	{
		// m_startedProcessing covers the gap between Save or Load being called and the coroutine
		// taking m_processing.
		return m_startedProcessing || m_processing;
	}

	/// <summary>
	/// Saves the game.
	/// </summary>
	public Coroutine Save()
	{
		if(UnityEngine.Debug.isDebugBuild)
			Debug.Log("Started Save");
		
		m_startedProcessing = true;
		return StartCoroutine(CoroutineSave());
	}

	/// <summary>
	/// Loads the last save.
	/// </summary>
	public Coroutine Load()
	{
		if(UnityEngine.Debug.isDebugBuild)
			Debug.Log("Started Load");
		
		m_startedProcessing = true;
		return StartCoroutine(CoroutineLoad());
	}

	/// <summary>
	/// Deletes all saved data.
	/// </summary>
	public void DeleteAll()
	{
		// Runs at once, without waiting for a save or load in progress.
		SaveHelper helper = new SaveHelper();
		helper.DeleteAll();
	}

	private void Awake()
	{
		SetSingleton();

		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Coroutine that does a save.
	/// </summary>
	/// <returns>Coroutine enumerator</returns>
	private IEnumerator CoroutineSave()
	{
		// Waits for any running save or load, so only one works on save data at a time.
		yield return new WaitUntil(() => { return !m_processing; });

		m_processing = true;
		
		SaveHelper saveHelper = new SaveHelper();
		yield return StartCoroutine(saveHelper.CoroutineStartSave(m_saveVersion));

		foreach(ISaveable saveable in m_saveables)
		{
			try
			{
                // A saveable that throws is logged and skipped, and the rest still sync.
                saveable.Sync (saveHelper);
            }
			catch (Exception ex)
			{
                Debug.LogException(ex);
			}
		}

		// On save, CallbackSync runs after every Sync and before PostSync(true).
		if(CallbackSync != null)
		{
			CallbackSync(saveHelper);
		}

		foreach(ISaveable saveable in m_saveables)
		{
			saveable.PostSync (true);
		}
		if(CallbackPostSync != null)
		{
			CallbackPostSync(true);
		}
		
		//Now commit
		yield return StartCoroutine(saveHelper.CoroutineCommit());
		
		m_processing = false;
		m_startedProcessing = false;
    }

	/// <summary>
	/// Coroutine that loads the last save
	/// </summary>
	/// <returns>Coroutine enumerator.</returns>
	private IEnumerator CoroutineLoad()
	{
		yield return new WaitUntil(() => { return !m_processing; });

		m_processing = true;
		
		SaveHelper helper = new SaveHelper();
		yield return StartCoroutine(helper.CoroutineStartLoad(m_saveVersionRequired));
	
		// On a failed load no saveable is synced, and the flags are still cleared below.
		if(helper.GetSuccess())
		{
			foreach(ISaveable saveable in m_saveables)
			{
				try
				{
					saveable.Sync (helper);
				}
				catch (Exception ex)
				{
                    Debug.LogException(ex);
				}
			}

			// On load, PostSync(false) runs before the callbacks, the reverse of the save order.
			foreach(ISaveable saveable in m_saveables)
			{
				saveable.PostSync (false);
			}
			
			//Do dispatch loaded
			if(CallbackSync != null)
			{
				CallbackSync(helper);
			}
			
			if(CallbackPostSync != null)
			{
				CallbackPostSync(false);
			}

			yield return StartCoroutine(helper.CoroutineCommit());
		}
		
		m_processing = false;
		m_startedProcessing = false;
	}
}
