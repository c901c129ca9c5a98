/// <summary>
/// Standard implementation of a Bidirectional Map
/// <br></br>
/// This data structure cannot contain duplicate keys or values
/// </summary>
public class BiMap<K, V>
{
    public int Count => _forward.Count;

    public bool ContainsKey(K key) => _forward.ContainsKey(key);
    public bool ContainsValue(V value) => _reverse.ContainsKey(value);

    public V GetValue(K key) => _forward[key];
    public K GetKey(V value) => _reverse[value];

    /// <summary>
    /// Overwriting a key or value removes the old counterpart from the other map, so the two
    /// directions stay in agreement.
    /// </summary>
    public void Set(K key, V value)
    {
        if (_forward.ContainsKey(key)) _reverse.Remove(_forward[key]);
        if (_reverse.ContainsKey(value)) _forward.Remove(_reverse[value]);
        _forward[key] = value;
        _reverse[value] = key;
    }
    public void RemoveByKey(K key)
    {
        // Throws when the key is missing, before anything is removed.
        V value = _forward[key];
        _reverse.Remove(value);
        _forward.Remove(key);
    }
    public void RemoveByValue(V value)
    {
        // Throws when the value is missing, before anything is removed.
        K key = _reverse[value];
        _forward.Remove(key);
        _reverse.Remove(value);
    }

    private readonly LoopDictionary<K, V> _forward = new();
    private readonly LoopDictionary<V, K> _reverse = new();
}
