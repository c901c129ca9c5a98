using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that serializes as one: an object of its keys and values (the metrics events send it
/// as their data), and that subclasses name for their own key and value types.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
