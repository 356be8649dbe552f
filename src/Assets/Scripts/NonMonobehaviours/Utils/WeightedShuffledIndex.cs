using System;
using System.Collections.Generic;
using UnityEngine;

// Deals indexes of a list from a shuffled deck in which each index appears in proportion to its weight
// (weights <= 0 never appear), reshuffling when the deck runs out. Casting to int deals the next index.
public class WeightedShuffledIndex
{
    private const int MAX_DECK_SIZE = 1000;

    private float[] m_weights;
    private List<int> m_deck = new List<int>();
    private int m_pos;

    public void SetWeights<T>( List<T> list, Func<T, float> getWeight )
    {
        m_weights = new float[list.Count];
        for ( int i = 0; i < list.Count; i++ )
            m_weights[i] = getWeight( list[i] );
        m_deck.Clear();
        m_pos = 0;
    }

    // True once weights have been set for a list of this size
    public bool GetInitialised<T>( List<T> list )
    {
        return m_weights != null && list != null && m_weights.Length == list.Count;
    }

    public int Next()
    {
        if ( m_weights == null || m_weights.Length == 0 )
            return -1;
        if ( m_pos >= m_deck.Count )
            Deal();
        if ( m_deck.Count == 0 )
            return UnityEngine.Random.Range( 0, m_weights.Length );
        return m_deck[m_pos++];
    }

    public static explicit operator int( WeightedShuffledIndex index )
    {
        return index.Next();
    }

    private void Deal()
    {
        m_deck.Clear();
        m_pos = 0;

        float minWeight = float.MaxValue;
        float total = 0f;
        foreach ( float weight in m_weights )
        {
            if ( weight > 0f )
            {
                minWeight = Mathf.Min( minWeight, weight );
                total += weight;
            }
        }
        if ( total <= 0f )
            return;

        // The lightest entry appears once (more entries than MAX_DECK_SIZE are scaled down)
        float scale = Mathf.Min( 1f / minWeight, MAX_DECK_SIZE / total );
        for ( int i = 0; i < m_weights.Length; i++ )
        {
            if ( m_weights[i] <= 0f )
                continue;
            int count = Mathf.Max( 1, Mathf.RoundToInt( m_weights[i] * scale ) );
            for ( int c = 0; c < count; c++ )
                m_deck.Add( i );
        }

        for ( int i = m_deck.Count - 1; i > 0; i-- )
        {
            int j = UnityEngine.Random.Range( 0, i + 1 );
            int temp = m_deck[i];
            m_deck[i] = m_deck[j];
            m_deck[j] = temp;
        }
    }
}
