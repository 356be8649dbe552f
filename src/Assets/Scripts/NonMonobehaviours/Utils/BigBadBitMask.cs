using System;

// A flag mask of any length, kept as plain ints (m_masks is sent as a Photon room property). Grows as needed.
[Serializable]
public class BigBadBitMask
{
    public int[] m_masks;

    public BigBadBitMask()
    {
        m_masks = new int[0];
    }

    public BigBadBitMask( int[] masks )
    {
        m_masks = masks != null ? masks : new int[0];
    }

    public void SetAt( int index, bool value )
    {
        int slot = index / 32;
        if ( slot >= m_masks.Length )
        {
            if ( !value )
                return;
            Array.Resize( ref m_masks, slot + 1 );
        }
        if ( value )
            m_masks[slot] |= 1 << ( index % 32 );
        else
            m_masks[slot] &= ~( 1 << ( index % 32 ) );
    }

    public bool GetAt( int index )
    {
        int slot = index / 32;
        return index >= 0 && slot < m_masks.Length && ( m_masks[slot] & ( 1 << ( index % 32 ) ) ) != 0;
    }
}
