/*
 * Holds one message row's sender and body text fields and fills them from two strings.
 */
using TMPro;
using UnityEngine;

public class MessageEntry : MonoBehaviour
{
    public TextMeshProUGUI senderText;
    public TextMeshProUGUI entryText;
    public void InitializeEntry(string entryText, string senderText)
    {
        this.entryText.text = entryText;
        this.senderText.text = senderText;
    }
}
