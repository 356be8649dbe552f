/*
 * Accumulates, across saves, the seconds during which at least one mech on a team with a local
 * player is within the required roll angle, and unlocks at the configured total. Time is added
 * once per frame no matter how many mechs qualify, and only while the match is in progress and the
 * game is playing.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementUpsideDownTime : AchievementGenericBase<AchievementDataUpsideDownTime>
{
    protected override bool ShouldUnlock()
    {
        return m_time >= m_data.m_timeRequired;
    }

    public override float GetProgress()
    {
        return m_time / m_data.m_timeRequired;
    }

    public override float GetStat()
    {
        // Reports whole minutes, so 150 seconds reports 2.
        return Mathf.Floor( ( m_time / 60.0f ) );
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        save.Sync( prefix + "sidetime", ref m_time );
    }

    public override void Update()
    {
        if ( Systems.Match.GetMatchState() != SystemMatch.eState.InProgress ||
            Systems.Game == null ||
            !SystemGame.GetGamePlaying() )
        {
            return;
        }

        int mechsFlipped = 0;
        // Two flipped mechs in the same frame still add only one frame's deltaTime.
        for ( int i = 0; i < 2; i++ )
        {
            Mech mech = SystemGame.GetMech( i );
            if ( Utils.IsWithinAngle( mech.transform.eulerAngles.z, REQUIRED_ANGLE, -REQUIRED_ANGLE ) &&
                !GetTeamAchievementsDisabled( i ) )
            {
                mechsFlipped++;
            }
        }

        if ( mechsFlipped <= 0 )
        {
            return;
        }

        // one or more mechs flipped - increase timer
        m_time += Time.deltaTime;

        if ( m_data.m_debugLog && Debug.isDebugBuild )
        {
            SystemDebug.Log( SystemDebug.eChannel.Gameplay, "UpsideDownTime: " + m_time + " sec" );
        }

        Check();
    }

    static readonly float REQUIRED_ANGLE = 75.0f;

    float m_time = 0.0f;
}
