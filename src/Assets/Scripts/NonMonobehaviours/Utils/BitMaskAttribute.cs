using System;

// Inspector: edit an int (or flags enum) field as a mask of the named enum's members
public class BitMaskAttribute : Attribute
{
    public BitMaskAttribute( Type enumType )
    {
    }
}
