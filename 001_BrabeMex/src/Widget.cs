/*
 * Holds a widget's name, which WidgetSelect sets from its prefab.
 */
using UnityEngine;

public class Widget : MonoBehaviour
{
    public string widgetName;
}
