/*
 * Shows incoming messages in a fixed list of entry slots picked by index and counts unread ones
 * for a header badge; opening the page resets the count to zero and hides the badge.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MessagesPage : MonoBehaviour
{
    [SerializeField] private List<MessageEntry> messageEntries;
    [SerializeField] private TextMeshProUGUI unreadMessageCountInHeader;
    [SerializeField] private GameObject messageNumberIndentifierInHeader;
    private int unreadMessagesCount;

    public void OnOpenPage()
    {
        unreadMessagesCount = 0;
        unreadMessageCountInHeader.text = "0";
        messageNumberIndentifierInHeader.SetActive(false);
    }
    public void RecieveNotification(int notificationIndex, string notificationMessage, string nameOfSender)
    {
        // The index picks an existing slot, so it must lie within messageEntries; a repeated index
        // overwrites that slot and still adds one to the unread count.
        MessageEntry messageEntry = messageEntries[notificationIndex];
        messageEntry.InitializeEntry(notificationMessage, nameOfSender);
        messageEntry.gameObject.SetActive(true);

        unreadMessagesCount++;
        unreadMessageCountInHeader.text = unreadMessagesCount.ToString();
        if (!messageNumberIndentifierInHeader.activeInHierarchy)
        {
            messageNumberIndentifierInHeader.SetActive(true);
        }
    }
}
