using System;
using UnityEngine;

// A set of flags indexed by an enum (eControl), kept in an int. A value type: copies are snapshots.
// The static forms work on plain int masks.
[Serializable]
public struct BitMask
{
    [SerializeField]
    private int m_value;

    public int Value { get { return m_value; } set { m_value = value; } }

    public void Clear() { m_value = 0; }

    public void SetAt<T>( T index ) where T : struct, IConvertible { m_value = SetAt( m_value, index.ToInt32( null ) ); }
    public void UnsetAt<T>( T index ) where T : struct, IConvertible { m_value = UnsetAt( m_value, index.ToInt32( null ) ); }
    public bool IsSet<T>( T index ) where T : struct, IConvertible { return IsSet( m_value, index.ToInt32( null ) ); }

    public static bool IsSet( int mask, int index ) { return ( mask & ( 1 << index ) ) != 0; }
    public static int SetAt( int mask, int index ) { return mask | ( 1 << index ); }
    public static int UnsetAt( int mask, int index ) { return mask & ~( 1 << index ); }
}
