using UnityEngine;

/// <summary>
/// Inspector attribute: the field is shown only while the named bool field of the same object is
/// true.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public readonly string ConditionalSourceField;

    public ConditionalHideAttribute(string conditionalSourceField)
    {
        ConditionalSourceField = conditionalSourceField;
    }
}
