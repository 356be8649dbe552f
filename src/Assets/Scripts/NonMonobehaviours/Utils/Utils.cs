using UnityEngine;

// Maths helpers used across the game
public static class Utils
{
    // Moves a speed toward maxSpeed * accelRatio: accelerates by accel, and is damped so it settles at that speed
    public static float AccelerateWithDampening( float currSpeed, float maxSpeed, float accel, float deltaTime, float accelRatio = 1f )
    {
        if ( maxSpeed == 0f )
            return 0f;
        currSpeed += accelRatio * accel * deltaTime;
        currSpeed -= currSpeed * Mathf.Clamp01( deltaTime * accel / maxSpeed );
        return currSpeed;
    }

    // The acceleration (per second) that AccelerateWithDampening applies, for use as a force
    public static float CalcAccelerateWithDampeningForce( float currSpeed, float maxSpeed, float accel, float accelRatio = 1f )
    {
        if ( maxSpeed == 0f )
            return 0f;
        return accelRatio * accel - currSpeed * accel / maxSpeed;
    }

    // As AccelerateWithDampening, but when stopping or reversing the speed drops linearly by accel, so it reaches the goal
    public static float AccelerateWithDampeningQuickStop( float currSpeed, float maxSpeed, float accel, float deltaTime, float accelRatio )
    {
        float goal = maxSpeed * accelRatio;
        bool stopping = ApproximatelyZero( accelRatio ) || Mathf.Sign( goal ) != Mathf.Sign( currSpeed ) || Mathf.Abs( goal ) < Mathf.Abs( currSpeed );
        if ( stopping && !ApproximatelyZero( currSpeed ) )
            return Mathf.MoveTowards( currSpeed, goal, Mathf.Abs( accel ) * deltaTime );
        return AccelerateWithDampening( currSpeed, maxSpeed, accel, deltaTime, accelRatio );
    }

    // True if angle lies on the arc going anticlockwise from min to max (degrees, any range)
    public static bool IsWithinAngle( float angle, float min, float max )
    {
        float arc = Mathf.Repeat( max - min, 360f );
        return Mathf.Repeat( angle - min, 360f ) <= arc;
    }

    // Smooth step of a ratio, clamped to 0-1
    public static float EaseCubic( float ratio )
    {
        ratio = Mathf.Clamp01( ratio );
        return ratio * ratio * ( 3f - 2f * ratio );
    }

    // The perpendicular of a direction (turned 90 degrees anticlockwise)
    public static Vector2 GetVector2Tangent( Vector2 dir )
    {
        return new Vector2( -dir.y, dir.x );
    }

    // Normalises the vector in place and returns its length before
    public static float NormalizeMag( ref Vector2 vector )
    {
        float mag = vector.magnitude;
        if ( mag > 0f )
            vector /= mag;
        return mag;
    }

    // Angle of a direction in degrees, 0-360, anticlockwise from +x
    public static float GetDirectionAngle( Vector2 dir )
    {
        return Mathf.Repeat( Mathf.Atan2( dir.y, dir.x ) * Mathf.Rad2Deg, 360f );
    }

    public static Quaternion GetDirectionRotation( Vector2 dir )
    {
        return Quaternion.Euler( 0f, 0f, GetDirectionAngle( dir ) );
    }

    public static bool ApproximatelyZero( float value )
    {
        return Mathf.Abs( value ) < 0.0001f;
    }

    public static float Flip( float value, bool flip )
    {
        return flip ? -value : value;
    }

    public static bool MaskIsSet( int mask, int index )
    {
        return ( mask & ( 1 << index ) ) != 0;
    }

    public static int MaskUnsetAt( int mask, int index )
    {
        return mask & ~( 1 << index );
    }

    public static void Swap<T>( ref T a, ref T b )
    {
        T temp = a;
        a = b;
        b = temp;
    }

    // Scales a horizontal distance authored for a 16:9 screen to the camera's aspect
    public static float NormalizeScreenRatioTo1080X( Camera cam, float value )
    {
        if ( cam == null )
            return value;
        return value * cam.aspect / ( 16f / 9f );
    }

    // True on the frame the time since the level loaded passes a multiple of interval
    public static bool GetTimeIncrementPassed( float interval )
    {
        if ( interval <= 0f )
            return false;
        float time = Time.timeSinceLevelLoad;
        return Mathf.FloorToInt( time / interval ) != Mathf.FloorToInt( ( time - Time.deltaTime ) / interval );
    }
}
