using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps values in insertion order, findable by either of two keys; each key maps to the item's
/// index in _list.
/// </summary>
public class DuplexLoopDictionary<K1, K2, V> : IEnumerable<V> {

    private readonly List<(K1, K2, V)> _list = new();
    private readonly Dictionary<K1, int> _dictionaryA = new();
    private readonly Dictionary<K2, int> _dictionaryB = new();

    public IEnumerator<V> GetEnumerator()
    {
        return _list.Select(item => item.Item3).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    // Property to get the count of items
    public int Count => _list.Count;

    // Method to add a key-value pair to the dictionary
    public void Add(K1 key1, K2 key2, V value)
    {

        // Both keys are added before the list, so a duplicate key throws before the list changes;
        // but if only key2 is a duplicate, key1 is already in _dictionaryA.
        _dictionaryA.Add(key1, _list.Count);
        _dictionaryB.Add(key2, _list.Count);
        _list.Add((key1, key2, value));
    }
    // Method to check if a key exists in the dictionary
    public bool ContainsKey1(K1 key1)
    {
        return _dictionaryA.ContainsKey(key1);
    }

    public bool ContainsKey2(K2 key2)
    {
        return _dictionaryB.ContainsKey(key2);
    }

    // Method to remove a key-value pair from the dictionary
    public void Remove1(K1 key1)
    {
        if (_dictionaryA.Remove(key1, out int index))
        { 
            (K1, K2, V) item = _list[index];
            _dictionaryB.Remove(item.Item2);
            // Removing from the middle shifts every later item down by one, so their stored
            // indices are rewritten; removal costs O(n).
            _list.RemoveAt(index);

            // Update the indices in the dictionary after removal
            for (int i = index; i < _list.Count; i++)
            {
                _dictionaryA[_list[i].Item1] = i;
                _dictionaryB[_list[i].Item2] = i;
            }
        }
    }

    public void Remove2(K2 key2)
    {
        if (_dictionaryB.Remove(key2, out int index))
        {
            (K1, K2, V) item = _list[index];
            _dictionaryA.Remove(item.Item1);
            _list.RemoveAt(index);

            // Update the indices in the dictionary after removal
            for (int i = index; i < _list.Count; i++)
            {
                _dictionaryA[_list[i].Item1] = i;
                _dictionaryB[_list[i].Item2] = i;
            }
        }
    }

    // Method to clear the dictionary
    public void Clear()
    {
        _dictionaryA.Clear();
        _dictionaryB.Clear();
        _list.Clear();
    }

    // Indexer to get value by key
    public V this[K1 key1] => _list[_dictionaryA[key1]].Item3;

    public V this[K2 key2] => _list[_dictionaryB[key2]].Item3;
}
