/*
 * Base for every achievement: holds the unlocked flag, the dirty flag and the user id, and defines
 * the hooks subclasses override for progress, stat, save sync and the unlock condition. Subclasses
 * change a counter and call Check, which unlocks when ShouldUnlock holds and then sends progress
 * and stat to the achievement system. Any change to the unlock state sets the dirty flag, and a
 * save pass through SyncAchievement clears it.
 */
using UnityEngine;

public abstract class AchievementBase
{
    public abstract AchievementData GetData();
    public abstract void SetData( AchievementData data );

    public bool GetUnlocked()
    {
        return m_unlocked;
    }

    /// <summary>
    /// Unlike Unlock, this does not notify the achievement system.
    /// </summary>
    public void SetUnlocked( bool unlocked )
    {
        if ( m_unlocked != unlocked )
        {
            m_unlocked = unlocked;
            SetDirty();
        }
    }

    public void Check()
    {
        // Unlocking first makes the progress sent below report 1.
        if ( !m_unlocked && ShouldUnlock() )
        {
            Unlock();
        }

        if ( GetData().m_displayProgress )
        {
            Singleton<SystemAchievements>.Get.SetProgress( GetData(), m_userId, GetProgressSanitised() );
        }

        // Submit to steam stat
        if ( !string.IsNullOrEmpty( GetData().m_steamStatName ) )
        {
            Singleton<SystemAchievements>.Get.SetStat( GetData(), m_userId, GetStat() );
        }
    }

    public bool GetDirty()
    {
        return m_dirty;
    }

    public void SyncAchievement( SaveHelper save, string prefix )
    {
        // Make sure we don't stay dirty after a save
        if ( save.GetSaving() )
        {
            // The flag is cleared before the subclass sync and only when saving, so a load leaves
            // it as it was.
            m_dirty = false;
        }

        Sync( save, prefix );
    }

    public float GetProgressSanitised()
    {
        if ( m_unlocked )
        {
            return 1.0f;
        }

        // For example, 7 of 5 required gives 1.4, which clamps to 1, and a negative value clamps
        // to 0.
        return Mathf.Clamp01( GetProgress() );
    }

    public void SetUserId( string userId )
    {
        m_userId = userId;
    }

    // Virtual methods
    public virtual void Initialise()
    {
    }

    public virtual float GetProgress()
    {
        // Achievements without a counter report only 0 or 1.
        return ( m_unlocked ? 1 : 0 );
    }

    public virtual float GetStat()
    {
        return 0.0f;
    }

    public virtual void OnSystemLevelStart()
    {
    }

    public virtual void Cleanup()
    {
    }

    public virtual void OnPlayerAdded( PlayerData data )
    {
    }

    public virtual void Update()
    {
    }

    protected virtual void Sync( SaveHelper save, string prefix )
    {
    }

    protected virtual bool ShouldUnlock()
    {
        return false;
    }

    protected string GetUserId()
    {
        return m_userId;
    }

    protected void SetDirty()
    {
        m_dirty = true;
    }

    protected void Unlock()
    {
        // The guard means the achievement system is told only on the first unlock.
        if ( !m_unlocked )
        {
            m_unlocked = true;
            SetDirty();
            Singleton<SystemAchievements>.Get.Unlock( GetData(), m_userId );
        }
    }

    protected bool GetMatchAchivementsDisabled()
    {
        // Always disable if there's no game object
        if ( Systems.Game == null )
        {
            return true;
        }

        return false;
    }

    protected bool GetPlayerAchievementsDisabled( PlayerData data )
    {
        // Always disable if not local player
        if ( data == null || !data.GetLocal() )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the exact inverse of GetPlayerAchievementsDisabled.
    /// </summary>
    protected bool GetPlayerAchievementsEnabled( PlayerData data )
    {
        // Always disable if not local player
        if ( data == null )
        {
            return false;
        }

        return data.GetLocal();
    }

    protected bool GetTeamAchievementsDisabled( int teamId )
    {
        // Always disable if not local - Achievement is stored on individual local player
        return ( GetMatchAchivementsDisabled() || SystemPlayers.GetNumLocalPlayersInTeam( teamId ) <= 0 );
    }

    protected static string StripClone( string name )
    {
        int cloneTagPos = name.IndexOf( STR_CLONE );
        // A tag at index 0, or no tag at all, leaves the name unchanged; Mech(Clone) becomes Mech.
        if ( cloneTagPos > 0 )
        {
            return name.Substring( 0, cloneTagPos );
        }

        return name;
    }

    static readonly string STR_CLONE = "(Cl";

    bool m_unlocked = false;
    bool m_dirty = false;
    string m_userId = string.Empty;
}
