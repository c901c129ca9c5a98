/*
 * Sets a TextMeshPro label's text and color, white by default, and unregisters itself from its
 * receiver when destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BrabeMexTextController : MonoBehaviour
{
    public TextMeshProUGUI text;
    public int num;
    public ITextMeshReceiver Receiver;

    public void SetText(string textIn, Color color)
    {   
        text.text = textIn;
        text.color = color;
    }

    public void SetText(string textIn) {
        SetText(textIn, Color.white);
    }

    private void OnDestroy()
    {
        // Passing null for this slot number lets the receiver drop its reference to the destroyed
        // label.
        Receiver?.RegisterTextMesh(null, num);
    }
    
}
