/*
 * Publishes a given GrabCubeEvent on the event bus, for wiring to a UnityEvent.
 */
using UnityEngine;

public class TabletEventManagerTest : MonoBehaviour
{
    public EventAggregatorQueued eventBus;

    public void PublishGrabEvent(GrabCubeEvent grabEvent)
    {
        eventBus.Publish(grabEvent);
    }
}
