/*
 * Page that counts the sample and transcript events it receives and shows each count in its own
 * text field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SampleTabletPage :BaseTabletPage
{
    [SerializeField] private TextMeshProUGUI grabbedCountText;
    [SerializeField] private TextMeshProUGUI transcriptCountText;

    private int grabbedCount;
    private int transcriptCount;
    public override void HandlePageEvent(BaseTabletEvent incomingPageEvent) {
        SampleTabletEvent sampleEvent = incomingPageEvent as SampleTabletEvent;
        if (sampleEvent != null) {
            Debug.LogError($"{name} handled Event: {sampleEvent.eventName} {sampleEvent.eventID} {sampleEvent.message}");
            // Counts are per page instance and start at zero; replayed events count too, so a late
            // joiner's totals include earlier events.
            grabbedCount += 1;
            grabbedCountText.text = grabbedCount.ToString();
        }

        TabletSlideDemoEvent transcriptEvent = incomingPageEvent as TabletSlideDemoEvent;
        if (transcriptEvent != null) {
            Debug.LogError($"{name} handled Transcript Event: {transcriptEvent.slideDescription}");
            transcriptCount += 1;
            transcriptCountText.text = transcriptCount.ToString();
        }
    }
}
