// Stand-in for the engine's UnityScript runtime: UnityScript.Lang.Array, with the members the
// scripts call.
using System.Collections.Generic;

namespace UnityScript.Lang
{
	/// <summary>UnityScript's growable array of objects.</summary>
	public class Array
	{
		readonly List<object> items = new List<object>();
		public object this[int index] { get { return items[index]; } set { items[index] = value; } }
		public int length { get { return items.Count; } }
		public void Add(object item) { items.Add(item); }
	}
}
