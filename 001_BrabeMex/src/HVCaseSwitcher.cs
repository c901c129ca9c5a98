/*
 * Turns a player entering one of two trigger zones into a case switch on the shared event bus.
 * Start subscribes to both triggers, and only colliders tagged Player call SwitchToAdultCase or
 * SwitchToChildCase, which can also be called directly. Each switch publishes the case-switch
 * event and then its notification. The currentCase check drops repeats, so re-entering the zone of
 * the active case publishes nothing.
 */
using UnityEngine;

public class HVCaseSwitcher : MonoBehaviour
{
    [SerializeField] private EventAggregatorQueued eventBus;

    [SerializeField] private HVCaseSwitchEvent switchToAdultCaseEvent;
    [SerializeField] private HVCaseSwitchEvent switchToChildCaseEvent;

    [SerializeField] private HVNotificationEvent adultNotification; 
    [SerializeField] private HVNotificationEvent childNotification;

    [SerializeField] private TriggerDelegateObject adultCaseTrigger;
    [SerializeField] private TriggerDelegateObject childCaseTrigger;

    /// <summary>
    /// Starts at the default value of HVCaseType, so a first switch to the case that value names is
    /// dropped.
    /// </summary>
    private HVCaseType currentCase;

    private void Start()
    {
        adultCaseTrigger.OnTriggerEnterEvent += AdultTriggerEnter;
        childCaseTrigger.OnTriggerEnterEvent += ChildTriggerEnter;
    }

    private void AdultTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            SwitchToAdultCase();
        }
    }

    private void ChildTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            SwitchToChildCase();
        }
    }

    public void SwitchToAdultCase()
    {
        if(currentCase == HVCaseType.Adult)
        {
            return;
        }

        eventBus.Publish(switchToAdultCaseEvent);
        eventBus.Publish(adultNotification);

        currentCase = HVCaseType.Adult;
    }

    public void SwitchToChildCase()
    {
        if (currentCase == HVCaseType.Child)
        {
            return;
        }

        eventBus.Publish(switchToChildCaseEvent);
        eventBus.Publish(childNotification);

        currentCase = HVCaseType.Child;

    }
}
