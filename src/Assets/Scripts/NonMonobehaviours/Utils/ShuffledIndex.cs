using UnityEngine;

// Plays through 0..count-1 in a shuffled order, reshuffling when all have been used.
// The int value is the current entry (without advancing); Next() advances.
public class ShuffledIndex
{
    private int[] m_order;
    private int m_pos = -1;

    public ShuffledIndex( int count )
    {
        m_order = new int[Mathf.Max( 0, count )];
        for ( int i = 0; i < m_order.Length; i++ )
            m_order[i] = i;
    }

    public int Next()
    {
        if ( m_order.Length == 0 )
            return -1;
        m_pos++;
        if ( m_pos <= 0 || m_pos >= m_order.Length )
        {
            Shuffle( m_pos > 0 ? m_order[m_order.Length - 1] : -1 );
            m_pos = 0;
        }
        return m_order[m_pos];
    }

    // Makes value the current entry
    public void SetCurrent( int value )
    {
        int pos = System.Array.IndexOf( m_order, value );
        if ( pos < 0 )
            return;
        if ( m_pos < 0 )
        {
            Shuffle( -1 );
            pos = System.Array.IndexOf( m_order, value );
        }
        m_pos = pos;
    }

    public static implicit operator int( ShuffledIndex index )
    {
        if ( index.m_order.Length == 0 )
            return -1;
        if ( index.m_pos < 0 )
        {
            index.Shuffle( -1 );
            index.m_pos = 0;
        }
        return index.m_order[index.m_pos];
    }

    // New order; the entry just used (avoid) does not come first again when there is a choice
    private void Shuffle( int avoid )
    {
        for ( int i = m_order.Length - 1; i > 0; i-- )
        {
            int j = Random.Range( 0, i + 1 );
            int temp = m_order[i];
            m_order[i] = m_order[j];
            m_order[j] = temp;
        }
        if ( m_order.Length > 1 && m_order[0] == avoid )
        {
            int j = Random.Range( 1, m_order.Length );
            m_order[0] = m_order[j];
            m_order[j] = avoid;
        }
    }
}
