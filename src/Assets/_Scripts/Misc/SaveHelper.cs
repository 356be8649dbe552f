/*
 * Runs one save or load pass over a key/value store. A start coroutine picks the strategy and the
 * mode. The caller then makes the same Sync calls in both directions, and CoroutineCommit ends the
 * pass. In Save mode each Sync writes the caller's value into the strategy. In Load mode it
 * overwrites the caller's value only when the key exists, so fields keep their defaults for keys
 * the save lacks. The order must be start, then Sync, then commit; a Sync outside a pass only logs
 * a warning.
 */
using System.Collections;
using UnityEngine;

public class SaveHelper
{
    /// <summary>
    /// Debug builds log the start and the commit of a pass; DEBUG_LOG_FULL also logs every synced
    /// key with its value.
    /// </summary>
    public static readonly bool DEBUG_LOG = Debug.isDebugBuild;
    public static readonly bool DEBUG_LOG_FULL = false;

    enum eMode { None, Save, Load }
    enum eStatus { None, Processing, Fail, Success }

    ISaveStrategy   m_strategy;
    eMode           m_mode = eMode.None;
    eStatus         m_status = eStatus.None;

    /// <summary>
    /// The version is written first under "ver", which CoroutineStartLoad checks later; nothing
    /// reaches storage until CoroutineCommit.
    /// </summary>
    public IEnumerator CoroutineStartSave(int version)
    {
        m_mode = eMode.Save;
        m_status = eStatus.Processing;
        m_strategy = new SaveStrategySteam();

        if(DEBUG_LOG) { Debug.Log( "Started Save Sync" ); }

        Sync( "ver", ref version );

        yield break;
    }

    /// <summary>
    /// The mode stays Load after this returns, even when the status is Fail, so later Sync calls
    /// still read whatever the strategy holds until the commit.
    /// </summary>
    public IEnumerator CoroutineStartLoad(int requiredVersion)
    {
        m_mode = eMode.Load;
        m_status = eStatus.Processing;
        m_strategy = new SaveStrategySteam();

        if(DEBUG_LOG) { Debug.Log( "Started Load Sync" ); }

        m_strategy.Load();
        while(!m_strategy.GetComplete())
        {
            yield return null;
        }

        if(m_strategy.GetSuccess())
        {
            m_status = eStatus.Success;

            // -1 survives only when "ver" is absent, because Sync leaves the value untouched for a
            // missing key. Both checks can apply: with requiredVersion 2 and a save at version 1,
            // only the second one fails the load.
            int version = -1;
            Sync( "ver", ref version );
            if(version == -1)
            {
                // Failed to load save game - No save exists
                if(UnityEngine.Debug.isDebugBuild) { UnityEngine.Debug.Log( "Failed to load save game - No save exists" ); }
                m_status = eStatus.Fail;
            }

            if(version < requiredVersion)
            {
                // Failed to load save game - required version not met
                if(UnityEngine.Debug.isDebugBuild) { UnityEngine.Debug.Log( "Failed to load save game - required version not met " + requiredVersion + "<" + version ); }
                m_status = eStatus.Fail;
            }
        }
        else
        {
            // Failed to load save game - No save exists
            if(UnityEngine.Debug.isDebugBuild) { UnityEngine.Debug.Log( "Failed to load save game - No save exists" ); }
            m_status = eStatus.Fail;
        }
    }

    /// <summary>
    /// Only Save mode writes and waits here; Load mode keeps the status set by CoroutineStartLoad.
    /// In either mode the pass ends by clearing the mode and releasing the strategy. With no open
    /// pass it returns early and changes nothing.
    /// </summary>
    public IEnumerator CoroutineCommit()
    {
        if(DEBUG_LOG) { Debug.Log( "Commit..." ); }

        if(!SafetyCheck())
        {
            yield break;
        }

        if(m_mode == eMode.Save)
        {
            m_strategy.Save();
            while(!m_strategy.GetComplete())
            {
                yield return null;
            }
            if(m_strategy.GetSuccess())
            {
                m_status = eStatus.Success;
            }
            else
            {
                m_status = eStatus.Fail;
                if(UnityEngine.Debug.isDebugBuild) { UnityEngine.Debug.Log( "Failed to save game: " + m_strategy.GetLog() ); }
            }
        }

        if(DEBUG_LOG)
        {
            if(IsSaving) { Debug.Log( "Save Complete" ); }
            if(IsLoading) { Debug.Log( "Load Complete" ); }
        }

        m_mode = eMode.None;
        m_strategy.DeregisterCallbacks();
        m_strategy = null;
    }

	/// <summary>
	/// A strategy is created when none is held, so this also works between passes. That strategy
	/// stays set until the next start replaces it or a commit clears it.
	/// </summary>
	public void DeleteAll()
	{
		if(m_strategy == null) { m_strategy = new SaveStrategySteam(); }
		m_strategy.DeleteAll();
	}

    /// <summary>
    /// Processing and None both count as not complete; only a finished load or commit sets Success
    /// or Fail.
    /// </summary>
    public bool GetComplete() { return m_status == eStatus.Success || m_status == eStatus.Fail; }
    public bool GetSuccess() { return m_status == eStatus.Success; }

    public bool GetSaving() { return m_mode == eMode.Save; }
    public bool GetLoading() { return m_mode == eMode.Load; }

    public bool IsSaving    { get { return m_mode == eMode.Save; } }
    public bool IsLoading   { get { return m_mode == eMode.Load; } }

    /// <summary>
    /// The value is stored as the int 1 or 0. On load any positive value reads as true, so a stored
    /// 0 or a negative number gives false.
    /// </summary>
    public void Sync(string name, ref bool val)
    {
        int fakeBool = val ? 1 : 0;
        Sync( name, ref fakeBool );
        val = fakeBool > 0;
    }

    public void Sync(string name, ref int val)
    {
        SafetyCheck();

        if(IsSaving) { m_strategy.SetInt( name, val ); }
        if(IsLoading && m_strategy.HasKey( name )) { val = m_strategy.GetInt( name ); }

        if(DEBUG_LOG_FULL) { Debug.Log( "...Sync " + name + ": " + val ); }
    }

    public void Sync(string name, ref float val)
    {
        SafetyCheck();

        if(IsSaving) { m_strategy.SetFloat( name, val ); }
        if(IsLoading && m_strategy.HasKey( name )) { val = m_strategy.GetFloat( name ); }

        if(DEBUG_LOG_FULL) { Debug.Log( "...Sync " + name + ": " + val ); }
    }

    public void Sync(string name, ref string val)
    {
        SafetyCheck();

        if(IsSaving) { m_strategy.SetString( name, val ); }
        if(IsLoading && m_strategy.HasKey( name )) { val = m_strategy.GetString( name ); }

        if(DEBUG_LOG_FULL) { Debug.Log( "...Sync " + name + ": " + val ); }
    }

    /// <summary>
    /// An array is stored as its length under name and each element under name.i. For example,
    /// "flags" with 3 items writes "flags"=3, then "flags.0", "flags.1" and "flags.2".
    /// </summary>
    public void Sync(string name, ref bool[] valArray)
    {
        int count = SyncArrayCount( name, ref valArray );
        for(int i = 0; i < count; ++i)
        {
            Sync( name + "." + i, ref valArray[i] );
        }
    }

    public void Sync(string name, ref int[] valArray)
    {
        int count = SyncArrayCount( name, ref valArray );
        for(int i = 0; i < count; ++i)
        {
            Sync( name + "." + i, ref valArray[i] );
        }
    }

    public void Sync(string name, ref float[] valArray)
    {
        int count = SyncArrayCount<float>( name, ref valArray );
        for(int i = 0; i < count; ++i)
        {
            Sync( name + "." + i, ref valArray[i] );
        }
    }

    public void Sync(string name, ref string[] valArray)
    {
        int count = SyncArrayCount<string>( name, ref valArray );
        for(int i = 0; i < count; ++i)
        {
            Sync( name + "." + i, ref valArray[i] );
        }
    }

    /// <summary>
    /// On load a missing count key leaves count at 0, so the caller's array is kept as it is. A
    /// positive count replaces it with a new array of that length before the elements are read.
    /// Saving a null array stores 0.
    /// </summary>
    int SyncArrayCount<T>(string name, ref T[] valArray)
    {
        if(!SafetyCheck()) { return 0; }

        int count = 0;
        if(IsSaving) { count = valArray == null ? 0 : valArray.Length; }
        Sync( name, ref count );
        if(IsLoading && count > 0) { valArray = new T[count]; }
        return count;
    }

    private bool SafetyCheck()
    {
        if(!IsSaving && !IsLoading)
        {
            Debug.LogWarning( "Save helper used when not saving/loading" );
            return false;
        }
        return true;
    }
}
