/*
 * ScriptableObject asset that pairs a string key with an AnimationCurve.
 */
using UnityEngine;

public class DefaultCurve : ScriptableObject
{
    public static AnimationCurve Curve(string key)
    {
        return null;
    }

    public string key;
    public AnimationCurve curve;
}
