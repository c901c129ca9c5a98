/*
 * Wraps a serialized array so a null backing array acts as empty. Out-of-range reads return
 * default, out-of-range writes are dropped, and Add and RemoveAt build a new array on each call.
 * Implicit conversions let it pass as T[] in either direction. The extension class adds Contains
 * overloads for StringEnum arrays, lists, sets and this wrapper, matching either a StringEnum or a
 * plain string through the == operator, and returns false for a null collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public struct CommaSeparatedArray<T> : IEnumerable<T>
{
    [SerializeField] private T[] items;

    // Bounds-checked indexing (no wrap)
    public T this[int index]
    {
        get
        {
            if (items == null || index < 0 || index >= items.Length)
                return default;
            return items[index];
        }
        set
        {
            // A null array becomes empty first, so a set on an unfilled wrapper is dropped rather
            // than throwing.
            items ??= System.Array.Empty<T>();
            if (index >= 0 && index < items.Length)
                items[index] = value;
        }
    }

    public int Length => items?.Length ?? 0;
    public int Count => Length;

    public T[] Array => items ??= System.Array.Empty<T>();

    // Constructors
    public CommaSeparatedArray(T[] array) => items = array ?? System.Array.Empty<T>();
    public CommaSeparatedArray(IEnumerable<T> collection) => items = collection?.ToArray() ?? System.Array.Empty<T>();

    // Implicit conversions
    public static implicit operator CommaSeparatedArray<T>(T[] array) => new(array);
    public static implicit operator T[](CommaSeparatedArray<T> commaArray) => commaArray.Array;

    public IEnumerator<T> GetEnumerator()
    {
        // A default-constructed struct has null items, so it enumerates as empty instead of
        // throwing.
        if (items == null) yield break;
        foreach (var item in items)
            yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    // Helper methods
    public void Add(T item)
    {
        items ??= System.Array.Empty<T>();
        // Each call resizes, which copies the whole array: three Adds on an empty wrapper give
        // lengths 1, 2 and 3 and copy three times.
        System.Array.Resize(ref items, items.Length + 1);
        items[^1] = item;
    }

    public void RemoveAt(int index)
    {
        if (items == null || index < 0 || index >= items.Length) return;

        // i walks the old array and j the new one, so skipping index shifts later items down by
        // one: removing 1 from [a, b, c] gives [a, c].
        var newArray = new T[items.Length - 1];
        for (int i = 0, j = 0; i < items.Length; i++)
            if (i != index)
                newArray[j++] = items[i];

        items = newArray;
    }

    public void Clear() => items = System.Array.Empty<T>();
}

public static class CommaSeparatedArrayExtensions
{
    public static bool Contains<T>(this CommaSeparatedArray<StringEnum<T>> array, StringEnum<T> value)
        where T : struct, IStringEnum
    {
        return array.Any(item => item == value);   // Uses == operator
    }

    public static bool Contains<T>(this CommaSeparatedArray<StringEnum<T>> array, string value)
        where T : struct, IStringEnum
    {
        return array.Any(item => item == value);   // Uses == with string
    }

    public static bool Contains<T>(this StringEnum<T>[] array, StringEnum<T> value)
        where T : struct, IStringEnum
    {
        // A null array counts as not containing the value.
        return array != null && array.Any(item => item == value);
    }

    public static bool Contains<T>(this StringEnum<T>[] array, string value)
        where T : struct, IStringEnum
    {
        return array != null && array.Any(item => item == value);
    }

    public static bool Contains<T>(this List<StringEnum<T>> list, StringEnum<T> value)
        where T : struct, IStringEnum
    {
        return list != null && list.Any(item => item == value);
    }

    public static bool Contains<T>(this List<StringEnum<T>> list, string value)
        where T : struct, IStringEnum
    {
        return list != null && list.Any(item => item == value);
    }

    /// <summary>Exact match</summary>
    public static bool Contains<T>(this HashSet<StringEnum<T>> set, StringEnum<T> value)
        where T : struct, IStringEnum
    {
        // This overload uses the set's own hashed lookup and equality comparer, not the ==
        // operator the other overloads use.
        return set != null && set.Contains(value);   // HashSet already has Contains
    }

    /// <summary>Uses the custom == operator with string</summary>
    public static bool Contains<T>(this HashSet<StringEnum<T>> set, string value)
        where T : struct, IStringEnum
    {
        // A string can't be hashed against StringEnum items, so this scans every item with ==
        // until one matches.
        return set != null && set.Any(item => item == value);
    }
}
