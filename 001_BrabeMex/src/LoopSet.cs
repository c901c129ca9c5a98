using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Set that keeps insertion order and gives each item an index; IndexOf throws for a value that is
/// not in the set.
/// </summary>
public class LoopSet<T> : IEnumerable<T> {

    private readonly List<T> _list = new();
    private readonly Dictionary<T, int> _dictionary = new();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    public int Count => _list.Count;

    public T this[int i] => _list[i];

    public int IndexOf(T value)
    {
        return this._dictionary[value];
    }

    public void Add(T value)
    {
        // Re-adding an equal value keeps its position and stores the new instance.
        if(_dictionary.TryGetValue(value, out int index))
        {
            _dictionary[value] = index;
            _list[index] = value;
            return;
        }

        _dictionary.Add(value, _list.Count);
        _list.Add(value);
    }

    // Method to try add a value to the set
    public bool TryAdd(T value)
    {
        // Check if the value already exists to avoid exceptions
        if (this._dictionary.ContainsKey(value))
        {
            return false;  // Return false if the value already exists
        }

        // If the value does not exist, add it
        Add(value);
        return true;  // Return true if successfully added
    }

    public void Remove(T value)
    {
        // Later items move down by one, so indices from earlier IndexOf calls go stale.
        if (_dictionary.Remove(value, out int index))
        {
            // Update the indices in the dictionary after removal
            _list.RemoveAt(index);

            for (int i = index; i < this._list.Count; i++)
            {
                this._dictionary[this._list[i]] = i;
            }
        }
    }

    // Method to clear the dictionary
    public void Clear()
    {
        _dictionary.Clear();
        _list.Clear();
    }

    public bool Contains(T value)
    {
        return _dictionary.ContainsKey(value);
    }
}
