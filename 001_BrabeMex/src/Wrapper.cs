using System;

/// <summary>
/// Holds one value as a field, so that JsonUtility, which cannot write a bare list at the top
/// level, writes it inside an object.
/// </summary>
[Serializable]
public class Wrapper<T>
{
    public T Items;

    public Wrapper(T items)
    {
        Items = items;
    }
}
