/*
 * Fills one message entry's sender and body text and shows an attached sprite from the page's
 * imageAttachments. A negative or out-of-range image ID disables the image instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EasyFlow_TextMessage_Entry : MonoBehaviour
{
    public TextMeshProUGUI entryTextSender;
    public TextMeshProUGUI entryTextBody;
    public Image attachedImage;

    public bool performOnEnable = true;

    // Called by the page after the Text event comes in
    public void InitializeEntry(string incomingTextSender, string incomingTextBody, int incomingImageID, EasyFlow_TextMessagePage page)
    {
        entryTextSender.text = incomingTextSender;
        entryTextBody.text = incomingTextBody;

        
        // If no image was sent, disable the image
        if (incomingImageID < 0)
        {
            attachedImage.enabled = false;
            Debug.LogError("IMAGE DOESN'T EXIST");
            return;
        }

        // With three attachments, ID 2 passes and ID 3 fails; a null page or array also disables
        // the image.
        if (page == null || page.imageAttachments == null || incomingImageID >= page.imageAttachments.Length)
        {
            attachedImage.enabled = false;
            Debug.LogWarning("No image attachment at index: " + incomingImageID);
            return;
        }

        Debug.LogError("IMAGE EXISTS");

        attachedImage.sprite = page.imageAttachments[incomingImageID];
    }

}
