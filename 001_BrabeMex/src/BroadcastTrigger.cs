/*
 * Reacts to the radio's moving wave object. Entering this trigger switches the radio to the
 * broadcast and shows the question, and leaving it switches the radio back to static.
 */
using Autohand;
using UnityEngine;

public class BroadcastTrigger : MonoBehaviour
{
    [SerializeField] private RadioWaveTrigger radioWaveTrigger;
    [SerializeField] private GameObject BritainQuestion;

    /// <summary>
    /// Only a collider named exactly "Wave" counts.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        if(other.name == "Wave")
        {
            Debug.Log("Trigger Detected");
            radioWaveTrigger.PlayBroadcast();
            BritainQuestion.SetActive(true);
        }
    }

     private void OnTriggerExit(Collider other) {
        if(other.name == "Wave")
        {
            Debug.Log("Trigger Exit");
            radioWaveTrigger.PlayStatic();
        }
    }
}
