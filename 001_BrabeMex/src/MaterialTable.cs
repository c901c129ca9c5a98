/*
 * Each MaterialTable registers its entries in Awake under its type string, in a static dictionary
 * shared by every instance. GetMaterial looks up the type and then the color key, and returns null
 * if either is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MaterialTable : MonoBehaviour
{
    [SerializeField]
    private string type;
    [SerializeField]
    private TableEntry[] tableEntries;

    [Serializable]
    public struct TableEntry
    {
        public string key;
        public Material material;
    }

    private static readonly Dictionary<string, Dictionary<string, Material>> _tables = new();

    private void Awake()
    {
        // A later table with the same type replaces the earlier one's entries entirely.
        _tables[type] = new Dictionary<string, Material>();

        foreach (TableEntry entry in tableEntries)
        {
            // If two entries share a key, the later one wins.
            _tables[type][entry.key] = entry.material;
        }
    }

    public static Material GetMaterial(string typeKey, string colorKey)
    {
        if(_tables != null && 
            _tables.TryGetValue(typeKey, out Dictionary<string, Material> colors) && 
            colors.TryGetValue(colorKey, out Material material))
        {
            return material;
        }

        return null;
    }
}
