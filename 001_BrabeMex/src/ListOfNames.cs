/*
 * An asset holding a list of names, from which GetRandomName picks one.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ListOfNames", menuName = "BrabeMex/ListOfNames")]
public class ListOfNames : ScriptableObject
{
    public List<string> names = new List<string>();

    public string GetRandomName()
    {
        // The int overload of Random.Range excludes the maximum, giving indexes 0 to Count-1. An
        // empty list throws.
        return names[Random.Range(0, names.Count)];
    }
}
