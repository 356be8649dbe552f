using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

/// <summary>
/// Deserialization resolves only the listed types. Any other type name, or an empty one, throws and
/// stops the load.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{
    // The types a save holds: the version, the keys and the values (int, float, string), and version 0's dictionary with its parts
    static readonly Type[] SAVE_TYPES = { typeof(int), typeof(List<string>), typeof(List<object>), typeof(Dictionary<string, object>),
        typeof(KeyValuePair<string, object>), Type.GetType( "System.Collections.Generic.GenericEqualityComparer`1[System.String]" ) };

    // A type argument's assembly, e.g. ", mscorlib, Version=4.0.0.0, ..." (it differs between runtimes)
    const string ASSEMBLY_PART = @", [^\[\]]*";

    public override Type BindToType( string assemblyName, string typeName )
    {
        if(!string.IsNullOrEmpty( assemblyName ) && !string.IsNullOrEmpty( typeName ))
        {
            // Strips assembly parts from the name and its type arguments so names from another
            // runtime still match. For example, List`1[[System.String, mscorlib, ...]] becomes
            // List`1[[System.String]].
            string name = Regex.Replace( typeName, ASSEMBLY_PART, "" );
            Type typeToDeserialize = Array.Find( SAVE_TYPES, type => Regex.Replace( type.FullName, ASSEMBLY_PART, "" ) == name );
            if(typeToDeserialize != null)
            {
                return typeToDeserialize;
            }
        }
        throw new SerializationException( "Not a type that a save holds: " + typeName );
    }
}
