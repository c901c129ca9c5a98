using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsPage : MonoBehaviour
{
   [SerializeField] private List<NotificationEntry> notificationEntries;
    [SerializeField] private TextMeshProUGUI unreadNotificationCountInHeader;
    [SerializeField] private GameObject notificationNumberIndentifierInHeader;
    private int unreadNotificationCount;
    [SerializeField] Sprite witnessNotificationSprite;
    [SerializeField] Sprite caseInfoNotificationSprite;
    public void OnOpenPage()
    {
        unreadNotificationCount = 0;
        unreadNotificationCountInHeader.text = "0";
        notificationNumberIndentifierInHeader.SetActive(false);
    }
    /// <summary>
    /// Other notification types keep the icon's previous sprite.
    /// </summary>
    public void RecieveNotification(NotificationType notificationType, int notificationIndex, string notificationMessage)
    {
        // The index must be within notificationEntries; repeating an index overwrites the slot and
        // still counts as unread.
        NotificationEntry notificationEntry = notificationEntries[notificationIndex];
        if (notificationType == NotificationType.WitnessTestimony)
        {
            notificationEntry.entryIcon.sprite = witnessNotificationSprite;
        }
        else if(notificationType == NotificationType.CaseInfo)
        {
            notificationEntry.entryIcon.sprite = caseInfoNotificationSprite;
        }
        notificationEntry.entryText.text = notificationMessage;

        notificationEntry.gameObject.SetActive(true);

        unreadNotificationCount++;
        unreadNotificationCountInHeader.text = unreadNotificationCount.ToString();
        // activeInHierarchy is false while the page's parent is hidden, so SetActive(true) may run
        // again; that is harmless.
        if (!notificationNumberIndentifierInHeader.activeInHierarchy)
        {
            notificationNumberIndentifierInHeader.SetActive(true);
        }
    }
}
