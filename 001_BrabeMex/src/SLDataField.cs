/*
 * Reads a named public field from a Unity object by reflection and returns it either as display
 * text or as a float.
 */
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class SLDataField
{
    public string fieldName;
    public Object obj;
    [HideInInspector] public FieldInfo field;

    public void GetField()
    {
        // Type.GetField with only a name finds public instance or static fields; if the name is
        // not found, field is null.
        field = obj.GetType().GetField(fieldName);
    }

    public string GetFieldInfo()
    {
        if(field != null)
        {
            object objField = field.GetValue(obj);
            if (objField is float)
                return ((float)objField).ToString("0.00");
            else if (objField is System.DateTime)
                return ((System.DateTime)objField).ToShortDateString();
            else
                return objField != null ? objField.ToString() : "Null";
        }
        return "Null";
    }

    public float GetFloatField()
    {
        object objField = field.GetValue(obj);
        if (objField is float)
            return (float)objField;
        else
            return 0.0f;
    }
}
