/*
 * Keeps an icon and a text for one notification; InitializeEntry replaces both field references
 * with the objects passed in, not their contents.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationEntry : MonoBehaviour
{
    public Image entryIcon;
    public TextMeshProUGUI entryText;
    public void InitializeEntry(Image incomingImage, TextMeshProUGUI incomingText)
    {
        entryIcon = incomingImage;
        entryText = incomingText;
    }
}
