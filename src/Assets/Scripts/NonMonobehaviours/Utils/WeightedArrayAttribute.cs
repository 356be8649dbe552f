using System;
using UnityEngine;

// Inspector: show a list whose entries carry a weight (default field m_weight) as a share of the total,
// labelled by another field of the entry
public class WeightedArrayAttribute : Attribute
{
    public string m_weightField = "m_weight";
    public string m_labelField;

    public WeightedArrayAttribute()
    {
    }

    public WeightedArrayAttribute( string weightField, string labelField )
    {
        m_weightField = weightField;
        m_labelField = labelField;
    }
}
