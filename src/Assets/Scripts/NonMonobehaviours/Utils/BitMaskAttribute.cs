using System;
using UnityEngine;

// Inspector: edit an int (or flags enum) field as a mask of the named enum's members
public class BitMaskAttribute : Attribute
{
    public Type m_enumType;

    public BitMaskAttribute( Type enumType )
    {
        m_enumType = enumType;
    }
}
