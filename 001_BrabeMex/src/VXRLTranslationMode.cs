/*
 * Translation modes; InspectorName gives two of the members spaced labels in the Unity Inspector.
 */
using UnityEngine;

public enum VXRLTranslationMode
{
    Key,
    Format,
    [InspectorName("Plain Text")] PlainText,
    [InspectorName("Param Stack")] ParamStack,
    Hardcoded

}
