using TMPro;
using UnityEngine;

/// <summary>
/// Toggles a green strikethrough around TextMeshPro text.
/// </summary>
public class ToggleStrikethrough : MonoBehaviour
{
    public void ToggleStrikethroughFunction(TextMeshProUGUI textObject)
    {
        //get the current text:
        string currentText = textObject.text;

        //create a new string to save our changes
        string newText = currentText;

        //check if we have already striked through the text
        if (currentText.Contains("<s>") && currentText.Contains("</s>"))
        {
            //if we have, just get rid of it. We are done.
            newText = currentText.Replace("<color=green><s>", "").Replace("</s></color>", "").Replace("<s>", "").Replace("</s>", "");
        }
        else
        {
            //if we don't have, Let's add it
            newText = "<color=green><s>" + currentText + "</s></color>";
        }

        //reassign
        textObject.text = newText;
    }
}
