using System;

// Inspector: show a list whose entries carry a weight (default field m_weight) as a share of the total,
// labelled by another field of the entry
public class WeightedArrayAttribute : Attribute
{
    public WeightedArrayAttribute()
    {
    }

    public WeightedArrayAttribute( string weightField, string labelField )
    {
    }
}
