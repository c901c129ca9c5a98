/*
 * Fills a whiteboard's two right-to-left text fields, passing a non-empty header and body through
 * TextUtility.NormalizeText and clearing either one when it is null or empty.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;

public class LessonWhiteboard : MonoBehaviour
{
    public RTLTextMeshPro headerText;
    public RTLTextMeshPro bodyText;

    public void SetWhiteboardText(string header, string body)
    {
        headerText.text = string.IsNullOrEmpty(header) ? "" : TextUtility.NormalizeText(header);
        bodyText.text = string.IsNullOrEmpty(body) ? "" : TextUtility.NormalizeText(body);
    }
}
