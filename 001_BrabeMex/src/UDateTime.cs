using System;
using UnityEngine;

/// <summary>
/// A DateTime that the inspector and JsonUtility can save: the sim's records keep their dates in
/// it. Converts to and from System.DateTime implicitly.
/// </summary>
[Serializable]
public class UDateTime
{
    public DateTime dateTime;

    public static implicit operator DateTime(UDateTime udt)
    {
        return udt.dateTime;
    }

    public static implicit operator UDateTime(DateTime dt)
    {
        return new UDateTime() { dateTime = dt };
    }
}
