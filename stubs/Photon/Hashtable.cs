// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (a Dictionary whose indexer gives null for a missing key).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }

		public new object this[object key]
		{
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}

		// Copies the entries of `other` in; a null value removes the key (as Photon does for custom properties).
		internal void MergeProps(Hashtable other)
		{
			if (other == null) return;
			foreach (var pair in other)
			{
				if (pair.Value == null) Remove(pair.Key);
				else base[pair.Key] = pair.Value;
			}
		}

		internal Hashtable Copy()
		{
			Hashtable copy = new Hashtable();
			foreach (var pair in this) copy.Add(pair.Key, pair.Value);
			return copy;
		}
	}
}
