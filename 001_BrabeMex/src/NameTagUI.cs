/*
 * Holds references to a name tag's text and canvas and exposes them read-only.
 */
using TMPro;
using UnityEngine;

public class NameTagUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI displayText;
    [SerializeField] private Canvas canvasObject;
    
    public TextMeshProUGUI GetDisplayText => displayText;
    
    public Canvas GetCanvas => canvasObject;
}
