/*
 * Starts the police alarm when the player first enters this trigger; on later entries activated is
 * already set, so nothing happens.
 */
using UnityEngine;

public class PoliceAlarmCollider : MonoBehaviour
{
    [SerializeField] private PoliceAlarmTrigger policeAlarmTrigger;
    private bool activated;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if(!activated)
            policeAlarmTrigger.StartAlarm();
            activated = true;
        }
    }
}
