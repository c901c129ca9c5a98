/*
 * Holds inspector-assigned label and description text meshes plus a description string, with no
 * behaviour.
 */
using UnityEngine;

public class ToolLesson : MonoBehaviour
{
    [SerializeField] 
    private TMPro.TextMeshPro tmpLabel;
    
    [SerializeField] 
    private TMPro.TextMeshPro tmpDescription;
    
    [TextArea(5,5)]
    [SerializeField] 
    private string description;
}
