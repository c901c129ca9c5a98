using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A named source of values for the bar graph, looked up by its name.
/// </summary>
public class SLDataObject : MonoBehaviour
{
    public string objName;
    public List<SLDataField> fields;
    // Start is called before the first frame update
    void Start()
    {
        // Field lookups are resolved at start so reads later on find them ready.
        foreach(SLDataField field in fields)
        {
            field.GetField();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Returns the first field with this exact name, or null when there is none.
    /// </summary>
    public SLDataField GetDataField(string fieldName)
    {
        foreach(SLDataField field in fields)
        {
            if (fieldName == field.fieldName)
                return field;
        }
        return null;
    }
}
