/*
 * Tablet page that lists notifications and keeps an unread counter in the header. HandlePageEvent
 * runs the base handling and then takes notification events only. For each one it picks an icon by
 * notification type, increments the counter, shows the header badge and instantiates an entry
 * under the content transform. The entry text comes from one of two translations created in Awake,
 * chosen by whether the message contains "Adult" or "Child". ClearNotifs resets the counter and
 * hides the badge but leaves existing entries in place.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class HVNotificationsPage : BaseTabletPage
{
    [SerializeField] private GameObject notificationEntryPrefab;
    [SerializeField] private Transform contentTransfom;

    private List<NotificationEntry> notificationEntries = new List<NotificationEntry>();

    [SerializeField] private Sprite caseUpdateSprite;
    [SerializeField] private Sprite caseInfoSprite;
    [SerializeField] private Sprite reportSprite;

    [SerializeField] private TMP_Text unreadNotificationCountInHeader;
    [SerializeField] private GameObject notificationNumberIndentifierInHeader;
    private int unreadNotificationCount = 0;

    /// <summary>
    /// Built once in Awake, so every entry reuses the same two translation objects.
    /// </summary>
    private VXRLTranslation adultCaseNotifTranslation;
    private VXRLTranslation childCaseNotifTranslation;

    private void Awake()
    {
        adultCaseNotifTranslation = new VXRLTranslation("home_visit_switch_to_adult_case");
        childCaseNotifTranslation = new VXRLTranslation("home_visit_switch_to_child_case");
    }

    public override void HandlePageEvent(BaseTabletEvent incomingPageEvent)
    {
        base.HandlePageEvent(incomingPageEvent);

        if(incomingPageEvent is HVNotificationEvent evt)
        {
            // Stays null for any other notification type, and the entry then keeps the icon it was
            // instantiated with.
            Sprite sprite = null;

            HVNotificationType notificationType = evt.notificationType;

            Debug.LogError($"{name} handled Notification Event: {notificationType}");

            if(notificationType == HVNotificationType.CaseUpdate)
            {
                sprite = caseUpdateSprite;
            }
            else if(notificationType == HVNotificationType.CaseInfo)
            {
                sprite = caseInfoSprite;
            }
            else if(notificationType == HVNotificationType.Report)
            {
                sprite = reportSprite;
            }

            //Update notification count. Just used to show off to the user for now
            unreadNotificationCount++;
            // Example: starting from zero, three notifications show 3 in the header until
            // ClearNotifs sets it back to 0.
            unreadNotificationCountInHeader.text = unreadNotificationCount.ToString();

            if (!notificationNumberIndentifierInHeader.activeInHierarchy)
            {
                notificationNumberIndentifierInHeader.SetActive(true);
            }

            CreateNotificationEntry(sprite, evt);
        }
    }

    private void CreateNotificationEntry(Sprite notificationSprite, HVNotificationEvent notificationEvent)
    {
        Debug.LogError($"Instantiate {notificationEvent.notificationType}");
        var entry = Instantiate(notificationEntryPrefab, contentTransfom);
        var entryScript = entry.GetComponent<NotificationEntry>();

        // The check is case-sensitive and tests Adult first, so a message containing both words
        // gets the adult text; a message with neither gets the fixed error string.
        if(notificationEvent.message.Contains("Adult"))
        {
            VXRLTranslationHandler.TranslateImmediate(entryScript.entryText, adultCaseNotifTranslation);
        }
        else if(notificationEvent.message.Contains("Child"))
        {
            VXRLTranslationHandler.TranslateImmediate(entryScript.entryText, childCaseNotifTranslation);
        }
        else
        {
            entryScript.entryText.text = "Error. Failed to translation message";
        }

        if(notificationSprite)
        {
            entryScript.entryIcon.sprite = notificationSprite;
        }
    }

    public void ClearNotifs()
    {
        unreadNotificationCount = 0;
        unreadNotificationCountInHeader.text = unreadNotificationCount.ToString();

        if (notificationNumberIndentifierInHeader.activeInHierarchy)
        {
            notificationNumberIndentifierInHeader.SetActive(false);
        }
    }
}
