/*
 * Holds the widgets that WidgetSelect adds and later arranges on the dashboard.
 */
using System.Collections.Generic;
using UnityEngine;

public class WidgetDashboard : MonoBehaviour
{
    public List<GameObject> widgets;
}
