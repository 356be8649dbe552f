using System;
using UnityEngine;

// An axis-aligned rectangle (a value type) that can be set by centre and size or edge by edge
[Serializable]
public struct RectCentered
{
    private Vector2 m_min;
    private Vector2 m_max;

    public RectCentered( float centerX, float centerY, float width, float height )
    {
        m_min = new Vector2( centerX - width * 0.5f, centerY - height * 0.5f );
        m_max = new Vector2( centerX + width * 0.5f, centerY + height * 0.5f );
    }

    // Setting the centre moves the rectangle; setting the size (or width, height) resizes it about its centre
    public Vector2 Center
    {
        get { return ( m_min + m_max ) * 0.5f; }
        set { Vector2 half = Size * 0.5f; m_min = value - half; m_max = value + half; }
    }

    public Vector2 Size
    {
        get { return m_max - m_min; }
        set { Vector2 center = Center; m_min = center - value * 0.5f; m_max = center + value * 0.5f; }
    }

    public float Width
    {
        get { return m_max.x - m_min.x; }
        set { float centerX = Center.x; m_min.x = centerX - value * 0.5f; m_max.x = centerX + value * 0.5f; }
    }

    public float Height
    {
        get { return m_max.y - m_min.y; }
        set { float centerY = Center.y; m_min.y = centerY - value * 0.5f; m_max.y = centerY + value * 0.5f; }
    }

    // Setting a corner or an edge moves only that side
    public Vector2 Min { get { return m_min; } set { m_min = value; } }
    public Vector2 Max { get { return m_max; } set { m_max = value; } }
    public float MinX { get { return m_min.x; } set { m_min.x = value; } }
    public float MinY { get { return m_min.y; } set { m_min.y = value; } }
    public float MaxX { get { return m_max.x; } set { m_max.x = value; } }
    public float MaxY { get { return m_max.y; } set { m_max.y = value; } }

    // Grows to contain the circle at point
    public void Encapsulate( Vector2 point, float radius )
    {
        m_min.x = Mathf.Min( m_min.x, point.x - radius );
        m_min.y = Mathf.Min( m_min.y, point.y - radius );
        m_max.x = Mathf.Max( m_max.x, point.x + radius );
        m_max.y = Mathf.Max( m_max.y, point.y + radius );
    }

    // Grows part of the way toward containing the circle: each edge the circle passes moves from the
    // original rectangle's edge toward the circle by ratio (never shrinking). ratio >= 1 contains it fully.
    public void EncapsulateLerp( Vector2 point, float radius, RectCentered original, float ratio )
    {
        if ( ratio >= 1f )
        {
            Encapsulate( point, radius );
            return;
        }

        if ( point.x - radius < m_min.x )
            m_min.x = Mathf.Min( m_min.x, Mathf.Lerp( original.m_min.x, point.x - radius, ratio ) );
        if ( point.y - radius < m_min.y )
            m_min.y = Mathf.Min( m_min.y, Mathf.Lerp( original.m_min.y, point.y - radius, ratio ) );
        if ( point.x + radius > m_max.x )
            m_max.x = Mathf.Max( m_max.x, Mathf.Lerp( original.m_max.x, point.x + radius, ratio ) );
        if ( point.y + radius > m_max.y )
            m_max.y = Mathf.Max( m_max.y, Mathf.Lerp( original.m_max.y, point.y + radius, ratio ) );
    }
}
