/*
 * Marks whether a slot is free; WidgetSelect claims it by clearing empty.
 */
using UnityEngine;

public class WidgetSlot : MonoBehaviour
{
    public bool empty = true;
}
