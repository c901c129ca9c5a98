using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps key/value pairs in insertion order, and each key maps to its index in _list.
/// </summary>
public class LoopDictionary<K, V> : IEnumerable<KeyValuePair<K, V>> {
    private readonly Dictionary<K, int> _dictionary = new();
    private readonly List<KeyValuePair<K, V>> _list = new();

    public LoopDictionary()
    { }

    public LoopDictionary(K key, V value)
    {
        Add(key, value);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    public IEnumerable<K> Keys => _list.Select(pair => pair.Key);
    public IEnumerable<V> Values => _list.Select(pair => pair.Value);

    // Property to get the count of items
    public int Count => _list.Count;

    // Method to add a key-value pair to the dictionary
    public void Add(K key, V value)
    {
        // Adding an existing key replaces its value in place and keeps its original position.
        if (_dictionary.TryGetValue(key, out int index))
        {
            _dictionary[key] = index; 
            _list[index] = new KeyValuePair<K, V>(key, value);
            return;
        }

        _dictionary.Add(key, _list.Count);
        _list.Add(new KeyValuePair<K, V>(key, value));
    }

    // Method to try add a key-value pair to the dictionary
    public bool TryAdd(K key, V value)
    {
        // Check if the key already exists to avoid exceptions
        if (_dictionary.ContainsKey(key))
        {
            return false;  // Return false if the key already exists
        }

        // If the key does not exist, add the key-value pair
        Add(key, value);
        return true;  // Return true if successfully added
    }

    // Method to remove a key-value pair from the dictionary
    public void Remove(K key)
    {
        // Later pairs move down by one and their indices are rewritten, so removal costs O(n).
        if (_dictionary.Remove(key, out int index))
        {
            _list.RemoveAt(index);

            // Update the indices in the dictionary after removal
            for (int i = index; i < this._list.Count; i++)
            {
                this._dictionary[this._list[i].Key] = i;
            }
        }
    }

    // Method to clear the dictionary
    public void Clear()
    {
        _dictionary.Clear();
        _list.Clear();
    }

    // Method to rebuild the dictionary from given keys and values arrays
    public void Rebuild(K[] keys, V[] values)
    {
        // Clear the existing data
        this.Clear();

        // Values must be at least as long as keys; duplicate keys keep the last value at the first
        // key's position.
        for (int i = 0; i < keys.Length; i++)
        {
            this.Add(keys[i], values[i]);
        }
    }

    // Method to check if a key exists in the dictionary
    public bool ContainsKey(K key)
    {
        return _dictionary.ContainsKey(key);
    }

    // Method to get a value by key, returns false if the key does not exist
    public bool TryGetValue(K key, out V value)
    {
        if (_dictionary.TryGetValue(key, out int index))
        {
            value = _list[index].Value;
            return true;
        }

        value = default;
        return false;
    }

    public V this[K key]
    {
        get => this._list[this._dictionary[key]].Value;
        // Setting through the indexer never throws: it adds a new key or replaces the value of an
        // existing one.
        set => Add(key, value);
    }

    // Method to try and get the key-value pair at a specific index
    public bool TryGetAtIndex(int index, out KeyValuePair<K, V>? pair)
    {
        // Check if the index is within the valid range
        if (index >= _list.Count || index < 0)
        {
            pair = null;
            return false;
        }

        // Return the key-value pair at the specified index
        pair = _list[index];
        return true;
    }
}
