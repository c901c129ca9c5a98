/*
 * Turns incoming text message events into visible entries on a tablet page. HandlePageEvent
 * ignores anything but EasyFlow_TextMessage. For a text message it fires TextRecieved, then the
 * closed-page or open-page event according to IsPageOpen, then calls AddTextMessage. That method
 * clones prefabToAdd under layoutParent and passes the data, plus this page, to the clone's
 * EasyFlow_TextMessage_Entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EasyFlow_TextMessagePage : BaseTabletPage
{
    public GameObject prefabToAdd;
    public Transform layoutParent;
    /// <summary>
    /// Indexed by a message's imageID; the entry looks up its sprite here.
    /// </summary>
    public Sprite[] imageAttachments;

    [Header("Fires when a Text event comes in.")]
    public UnityEvent TextRecieved;

    [Header("Fires when a Text event comes in, but only if the page is currently open. Good for sound effects n' stuff.")]
    public UnityEvent TextRecieved_PageOpen;

    [Header("Fires when a Text event comes in, but only if the page is closed. Good for Notifications!")]
    public UnityEvent TextRecieved_PageClosed; 


    public override void HandlePageEvent(BaseTabletEvent incomingPageEvent)
    {
        if (incomingPageEvent is EasyFlow_TextMessage textEvent)
        {
            Debug.LogError(name + " Got a Text! It's from: "+ textEvent.sender);

            TextRecieved.Invoke();

            if (!IsPageOpen)
            {
                TextRecieved_PageClosed.Invoke();
            }

            if (IsPageOpen)
            {
                TextRecieved_PageOpen.Invoke();
            }

            AddTextMessage(textEvent.sender, textEvent.body, textEvent.imageID);
        }
    }


    public void AddTextMessage(string sender, string body, int imageID)
    {
        // Without both references no entry is created, but the UnityEvents above have already
        // fired.
        if (prefabToAdd == null || layoutParent == null)
        {
            Debug.LogWarning("Missing prefab or layout parent reference.");
            return;
        } 

        GameObject newMessage = Instantiate(prefabToAdd, layoutParent);

        // Reset local scale just in case
        newMessage.transform.localScale = Vector3.one;

        // Get the EasyFlow_TextMessage_Entry component on the prefab before initializing it
        EasyFlow_TextMessage_Entry textMsgEntry = newMessage.GetComponent<EasyFlow_TextMessage_Entry>();

        textMsgEntry.InitializeEntry(sender, body, imageID, this);
        // Activating only after initialization means a prefab stored inactive appears with its
        // text already filled.
        newMessage.gameObject.SetActive(true);
    }

}
