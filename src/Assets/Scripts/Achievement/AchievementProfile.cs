/*
 * Holds one user's achievements, building a runtime object for each configured data entry and
 * forwarding updates, level-start and player-added events to them. Initialise must run first,
 * because it sets the user id and fills the list that every other method walks. Unlocked state is
 * kept twice: as names in a string list used for lookups and saving, and as each object's own
 * flag, which Unlock keeps in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementProfile
{
    /// <summary>
    /// Data entries whose achievement class cannot be created are dropped, so the list may end up
    /// shorter than dataList.
    /// </summary>
    public void Initialise( string userId, List<AchievementData> dataList )
    {
        m_userId = userId;

        foreach ( AchievementData data in dataList )
        {
            AchievementBase achievement = CreateAchievementObject( data );

            if ( achievement != null )
            {
                m_achievements.Add( achievement );
            }
        }
    }

    public void Cleanup()
    {
        foreach ( AchievementBase achievement in m_achievements )
        {
            achievement.Cleanup();
        }
    }

    public string GetUserId()
    {
        return m_userId;
    }

    public void Unlock( string name )
    {
        // List.Add keeps duplicates, so unlocking the same name twice stores it twice, but lookups
        // still work.
        m_unlocked.Add( name );

        AchievementBase achievement = GetAchievement( name );
        if ( achievement != null )
        {
            // SetUnlocked only flags the object and marks it dirty, and unlike the achievement's
            // own Unlock it does not report to the achievement system.
            achievement.SetUnlocked( true );
        }
    }

    /// <summary>
    /// Answers from the name list alone, so it returns true even for a name with no matching
    /// achievement object.
    /// </summary>
    public bool GetAchievementUnlocked( string name )
    {
        return m_unlocked.Exists( item => item == name );
    }

    public List<string> GetUnlockedList()
    {
        return m_unlocked;
    }

    public List<AchievementBase> GetAchievements()
    {
        return m_achievements;
    }

    public AchievementBase GetAchievement( string name )
    {
        return m_achievements.Find( item => item.GetData().m_name == name );
    }

    public float GetAchievementProgress( string name )
    {
        // An unknown name gives 0, and an unlocked achievement gives 1 whatever its counters hold.
        AchievementBase achievement = m_achievements.Find( item => item.GetData().m_name == name );

        if ( achievement != null )
        {
            return achievement.GetProgressSanitised();
        }

        return 0.0f;
    }

    public void Update()
    {
        foreach ( AchievementBase achievement in m_achievements )
        {
            if ( ShouldUpdateItem( achievement ) )
            {
                achievement.Update();
            }
        }
    }

    private bool ShouldUpdateItem( AchievementBase item )
    {
        // Always update unlocked achievements if they include a stat
        return !item.GetUnlocked() || !string.IsNullOrEmpty( item.GetData().m_steamStatName );
    }

    public void OnSystemLevelStart()
    {
        m_achievements.ForEach( item =>
        {
            if ( ShouldUpdateItem( item ) )
            {
                item.OnSystemLevelStart();
            }
        } );
    }

    public void OnPlayerAdded( PlayerData player )
    {
        m_achievements.ForEach( item =>
        {
            if ( ShouldUpdateItem( item ) )
            {
                item.OnPlayerAdded( player );
            }
        } );
    }

    public void Sync( SaveHelper save, string prefix )
    {
        {
            // Grab it out as an array and save it
            string[] unlocked = m_unlocked.ToArray();

            // The same call either writes or reads, depending on the helper's mode, which is why
            // the array is passed by ref.
            save.Sync( prefix + ".ul", ref unlocked );

            // Stuff it back in to a list if we've loaded
            if ( save.GetLoading() )
            {
                m_unlocked = new List<string>( unlocked );
            }
        }

        // For each achievement, sync it's saveable components
        m_achievements.ForEach( item =>
        {
            // The key is the prefix joined directly to the achievement name, with no separator
            // between them.
            item.SyncAchievement( save, prefix + item.GetData().m_name );
        } );
    }

    public void Check()
    {
        foreach ( AchievementBase achievement in m_achievements )
        {
            if ( !achievement.GetUnlocked() )
            {
                achievement.Check();
            }
        }
    }

    public bool GetRequiresSave()
    {
        return m_achievements.Exists( item => item.GetDirty() );
    }

    private AchievementBase CreateAchievementObject( AchievementData data )
    {
        // For example, the data type AchievementDataGoals loses its 15-character prefix to leave
        // Goals, which becomes AchievementGoals. The data type's name must begin with that prefix.
        string className = ACHIEVEMENT_CLASS_PREFIX + data.GetType().ToString().Substring( ACHIEVEMENT_DATA_CLASS_PREFIX_LEN );

        AchievementBase achievement = null;

        try
        {
            // If no class with that name exists, the creation throws, the exception is swallowed,
            // and the result stays null.
            achievement = ( AchievementBase )Activator.CreateInstance( Type.GetType( className ) );
        }
        catch
        {
        }

        if ( achievement != null )
        {
            // The user id and data are set before Initialise because some Initialise overrides
            // read m_data.
            achievement.SetUserId( m_userId );
            achievement.SetData( data );
            achievement.Initialise();
        }

        return achievement;
    }

    private static readonly string ACHIEVEMENT_CLASS_PREFIX = "Achievement";
    private static readonly string ACHIEVEMENT_DATA_CLASS_PREFIX = "AchievementData";
    private static readonly int ACHIEVEMENT_DATA_CLASS_PREFIX_LEN = ACHIEVEMENT_DATA_CLASS_PREFIX.Length;

    string m_userId = string.Empty;

    // This is created on load based on what is in the achievements array
    List<string> m_unlocked = new List<string>();

    // These are created at runtime
    List<AchievementBase> m_achievements = new List<AchievementBase>();
}
