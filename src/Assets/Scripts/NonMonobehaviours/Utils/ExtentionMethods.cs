/*
 * Copies vectors and colours with one component replaced, clamps and turns vectors, checks indexes
 * and layer membership, and maps an array into a new list. Each helper returns a new value and
 * leaves its argument as it was, since vectors and colours are value types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Extension methods on Unity and collection types
public static class ExtentionMethods
{
    public static Vector2 WithX( this Vector2 v, float x ) { return new Vector2( x, v.y ); }
    public static Vector2 WithY( this Vector2 v, float y ) { return new Vector2( v.x, y ); }
    /// <summary>
    /// Widens a Vector2 to a Vector3, keeping x and y.
    /// </summary>
    public static Vector3 WithZ( this Vector2 v, float z ) { return new Vector3( v.x, v.y, z ); }

    public static Vector3 WithX( this Vector3 v, float x ) { return new Vector3( x, v.y, v.z ); }
    public static Vector3 WithY( this Vector3 v, float y ) { return new Vector3( v.x, y, v.z ); }
    public static Vector3 WithZ( this Vector3 v, float z ) { return new Vector3( v.x, v.y, z ); }

    public static Color WithAlpha( this Color c, float alpha ) { return new Color( c.r, c.g, c.b, alpha ); }

    // Each component clamped between min and max
    public static Vector2 Clamp( this Vector2 v, Vector2 min, Vector2 max )
    {
        return new Vector2( Mathf.Clamp( v.x, min.x, max.x ), Mathf.Clamp( v.y, min.y, max.y ) );
    }

    // The perpendicular turned 90 degrees clockwise (the tangent to the right of a surface normal)
    public static Vector2 GetTangentR( this Vector2 v ) { return new Vector2( v.y, -v.x ); }

    // Angle of a direction in degrees, 0-360
    public static float GetDirectionAngle( this Vector2 dir ) { return Utils.GetDirectionAngle( dir ); }

    /// <summary>
    /// A null collection gives false instead of throwing.
    /// </summary>
    public static bool IsIndexValid<T>( this T[] array, int index ) { return array != null && index >= 0 && index < array.Length; }
    public static bool IsIndexValid<T>( this List<T> list, int index ) { return list != null && index >= 0 && index < list.Count; }

    /// <summary>
    /// activeSelf is only the object's own flag; a parent may still be inactive.
    /// </summary>
    public static bool GetActive( this GameObject go ) { return go.activeSelf; }

    /// <summary>
    /// Layer 8, for example, tests bit 1 &lt;&lt; 8 = 256 of the mask.
    /// </summary>
    public static bool IsInLayerMask( this GameObject go, LayerMask mask ) { return ( mask.value & ( 1 << go.layer ) ) != 0; }

    public static List<TOut> ConvertToList<TIn, TOut>( this TIn[] array, Func<TIn, TOut> convert )
    {
        // Capacity is set to the array length; a null array throws here.
        List<TOut> list = new List<TOut>( array.Length );
        foreach ( TIn item in array )
            list.Add( convert( item ) );
        return list;
    }
}
