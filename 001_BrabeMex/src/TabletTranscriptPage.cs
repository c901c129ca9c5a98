/*
 * Transcript page that fills its preset entries in order, one per slide event, showing the slide
 * description and activating the entry.
 */
using UnityEngine;
using UnityEngine.Events;

public class TabletTranscriptPage :BaseTabletPage
{
    [SerializeField] private NotificationEntry[] entries;
    int entryIndex;
    public override void HandlePageEvent(BaseTabletEvent incomingPageEvent) {

        TabletSlideDemoEvent transcriptEvent = incomingPageEvent as TabletSlideDemoEvent;
        if (transcriptEvent != null) {
            Debug.LogError($"{name} handled Transcript Event: {transcriptEvent.slideDescription}");
            entries[entryIndex].entryText.text = transcriptEvent.slideDescription;
            entries[entryIndex].gameObject.SetActive(true);
            // Each event takes the next entry, and entries are never reused.
            entryIndex++;
        }
    }
}
