/*
 * Inspector property attribute carrying one flag for its drawer to read.
 */
using UnityEngine;

public class TagSelectorAttribute : PropertyAttribute
{
    public bool UseDefaultTagFieldDrawer;
}
