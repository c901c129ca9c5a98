/*
 * Defines three marker attributes for serialized fields, each carrying the fixed names of related
 * serialized members: rows and beginDisabled for a section, keyboardKeys for a row, and keyType,
 * characters, buttonOutput, buttonLabel and webViewKeyValue for a key. The names are set only in
 * the parameterless constructors, so any lookup by these strings works only while the serialized
 * fields keep exactly these names.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;
using Autohand;
using UnityEngine.EventSystems;

#region Keyboard Attributes

public class KeyboardSectionAttribute : PropertyAttribute
{
    public readonly string RowsName;
    public readonly string DisabledName;

    public KeyboardSectionAttribute()
    {
        RowsName = "rows";
        DisabledName = "beginDisabled";
    }
}

public class KeyboardRowAttribute : PropertyAttribute
{
    public readonly string KeysName;

    public KeyboardRowAttribute()
    {
        KeysName = "keyboardKeys";
    }
}

public class KeyboardKeyAttribute : PropertyAttribute
{
    public readonly string KeyTypeName;
    public readonly string CharsName;
    public readonly string OutputName;
    public readonly string LabelName;
    public readonly string WebValueName;

    public KeyboardKeyAttribute()
    {
        KeyTypeName = "keyType";
        CharsName =  "characters";
        OutputName = "buttonOutput";
        LabelName = "buttonLabel";
        WebValueName = "webViewKeyValue";
    }
}

#endregion
