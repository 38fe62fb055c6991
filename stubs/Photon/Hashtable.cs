// Stand-in for Exit Games' Photon Hashtable (ExitGames.Client.Photon.Hashtable) as PUN's custom
// properties use it: a key/value table that answers null for a missing key, plus PUN's Merge.
using System.Collections;

namespace ExitGames.Client.Photon
{
	public class Hashtable : System.Collections.Hashtable
	{
		public Hashtable() { }

		/// <summary>Copies every entry of addHash in, replacing values of keys already here.</summary>
		public void Merge(IDictionary addHash)
		{
			if (addHash == null || ReferenceEquals(addHash, this)) return;
			foreach (DictionaryEntry e in addHash) this[e.Key] = e.Value;
		}
	}
}
