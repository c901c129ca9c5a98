/*
 * Moves the local player to a target transform when Teleport is called, optionally crossfading the
 * ambient audio through HVACAudioManager. The BoxCollider is switched off during the jump and back
 * on two seconds later, so the trigger cannot fire again straight after arrival.
 */
using UnityEngine;
using TMPro;

public class HVACPlayerTeleporter : MonoBehaviour
{
    [SerializeField] private Transform teleport_to;
    [SerializeField] private TextMeshProUGUI teleport_txt;
    private Collider trigger;
    [SerializeField] private bool shouldCrossfadeAudio;
    [SerializeField] private bool has_two_tp_points;

    private void Start()
    {
        trigger = GetComponent<BoxCollider>();
    }
    public void Teleport()
    {
        if (shouldCrossfadeAudio)
        {
            HVACAudioManager.Instance.TriggerCrossfade();
        }

        trigger.enabled = false;
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(teleport_to.position, teleport_to.rotation);
        StartCoroutine(WaitToEnable());
    }

    private System.Collections.IEnumerator WaitToEnable()
    {
        yield return new WaitForSeconds(2f);
        // Resets the trigger count on this object's EventTrigger, if one is present, before the
        // collider is re-enabled.
        EventTrigger eventTrigger = GetComponent<EventTrigger>();
        if (eventTrigger != null)
        {
            eventTrigger.ForceResetTriggerCount();
        }
        trigger.enabled = true;
    }

    public void SetTeleportPoint(Transform point)
    {
        teleport_to = point;
    }

    public void SetText(string text)
    {
        // The label changes only when has_two_tp_points is set.
        if (has_two_tp_points)
        {
            teleport_txt.text = text;
        }
    }
}
