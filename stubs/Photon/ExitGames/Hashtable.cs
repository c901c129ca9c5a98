// Stands in for ExitGames.Client.Photon.Hashtable: Photon's property table, a dictionary whose indexer gives null for a missing key
// and whose foreach gives DictionaryEntry items.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
                yield return new DictionaryEntry(pair.Key, pair.Value);
        }
    }
}
