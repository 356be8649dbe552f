using System;
using UnityEngine;

// A float range set in the inspector; a range made with one value has no max and stands for that value
[Serializable]
public class MinMaxRange
{
    [SerializeField] private float m_min;
    [SerializeField] private float m_max;
    [SerializeField] private bool m_hasMax;

    public MinMaxRange( float value )
    {
        m_min = value;
        m_max = value;
        m_hasMax = false;
    }

    public MinMaxRange( float min, float max )
    {
        m_min = min;
        m_max = max;
        m_hasMax = true;
    }

    public float Min { get { return m_min; } set { m_min = value; } }
    public float Max { get { return m_hasMax ? m_max : m_min; } set { m_max = value; m_hasMax = true; } }

    public float Lerp( float ratio )
    {
        return m_hasMax ? Mathf.Lerp( m_min, m_max, ratio ) : m_min;
    }
}
