/*
 * Accumulates, across saves, the horizontal distance travelled by a mech that holds a local player
 * while that mech is within the required roll angle with its thruster shown on, and unlocks at the
 * configured number of feet. Each Update samples both mechs' x positions and compares them with
 * the previous frame. Only the larger of the qualifying deltas is added, converted to feet.
 * Nothing happens outside an in-progress, playing match.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementUpsideDownDist : AchievementGenericBase<AchievementDataUpsideDownDist>
{
    protected override bool ShouldUnlock()
    {
        return m_distFeet >= m_data.m_requiredFeet;
    }

    public override float GetProgress()
    {
        // For example, 2640 ft against the default 5280 gives 0.5.
        return m_distFeet / m_data.m_requiredFeet;
    }

    public override float GetStat()
    {
        // Reported in miles, at 5280 feet per mile.
        return m_distFeet / 5280.0f;
    }

    protected override void Sync( SaveHelper save, string prefix )
    {
        save.Sync( prefix, ref m_distFeet );
    }

    public override void Update()
    {
        if ( Systems.Match.GetMatchState() != SystemMatch.eState.InProgress ||
            Systems.Game == null ||
            !SystemGame.GetGamePlaying() )
        {
            return;
        }

        for ( int i = 0; i < 2; ++i )
        {
            // The last position is shifted before the new sample is taken, so positions keep
            // updating on every playing frame even when no mech is flipped.
            m_mechPosLastX[i] = m_mechPosX[i];
            m_mechUpsideDownAndInhabited[i] = false;
            m_mechPosX[i] = SystemGame.GetMech( i ).transform.position.x;

            Mech mech = SystemGame.GetMech( i );
            m_mechUpsideDown[i] = Utils.IsWithinAngle( mech.transform.eulerAngles.z, REQUIRED_ANGLE, -REQUIRED_ANGLE ) &&
                mech.GetControlVisuallyOn( eControl.ThrusterOn );
        }

        // Nobody flipped upside down?
        if ( !m_mechUpsideDown[0] && !m_mechUpsideDown[1] )
        {
            return;
        }

        //
        // Determine if local player is an occupant of a flipped mech
        //
        for ( int i = 0; i < SystemPlayers.GetNumPlayers(); ++i )
        {
            PlayerData playerData = SystemPlayers.GetPlayers()[i];
            if ( playerData.GetLocal() && playerData.GetGameObject() != null )
            {
                Mech mech = playerData.GetGameObject().GetComponent<Player>().GetInMech();
                if ( mech != null && m_mechUpsideDown[mech.GetTeam()] )
                {
                    // Only mechs that are both flipped and holding a local player earn distance.
                    m_mechUpsideDownAndInhabited[mech.GetTeam()] = true;
                }
            }
        }

        //
        // Get the mech with the largest distance travelled
        //
        float largestDelta = -1.0f;
        // Taking the larger delta instead of the sum stops two qualifying mechs from adding
        // distance twice in one frame.
        for ( int i = 0; i < 2; ++i )
        {
            if ( m_mechUpsideDownAndInhabited[i] )
            {
                float deltaX = Mathf.Abs( m_mechPosX[i] - m_mechPosLastX[i] );
                if ( deltaX > largestDelta )
                {
                    largestDelta = deltaX;
                }
            }
        }

        //
        // Add on distance
        //
        if ( largestDelta > 0.0f )
        {
            // Add to distance in feet, where each unit = m_data.m_feetPerUnit foot (12 by default)
            m_distFeet += largestDelta * m_data.m_feetPerUnit;

            if ( m_data.m_debugLog && Debug.isDebugBuild )
            {
                SystemDebug.Log( SystemDebug.eChannel.Arena, "UpsideDownDist: " + m_distFeet + " ft" );
            }

            Check();
        }
    }

    static readonly float REQUIRED_ANGLE = 100.0f;

    float m_distFeet = 0.0f;

    float[] m_mechPosX = new float[2] { 0.0f, 0.0f };
    float[] m_mechPosLastX = new float[2] { 0.0f, 0.0f };
    bool[] m_mechUpsideDown = new bool[2] { false, false };
    bool[] m_mechUpsideDownAndInhabited = new bool[2] { false, false };
}
