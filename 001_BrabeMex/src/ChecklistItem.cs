/*
 * Asset holding one checklist entry's text, created from the Robotics menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChecklistItem", menuName = "Robotics/ChecklistItem")]
public class ChecklistItem : ScriptableObject
{
    [TextArea(5, 15)]
    public string text;
}
