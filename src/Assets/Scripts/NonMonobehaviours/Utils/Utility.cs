/*
 * Sets the gizmo colour, then draws a wire sphere at z 0.
 */
using UnityEngine;

// Editor drawing helpers
public static class Utility
{
    public static void DrawCircleGizmo( Vector2 center, float radius, Color color )
    {
        Gizmos.color = color;
        Gizmos.DrawWireSphere( center, radius );
    }
}
