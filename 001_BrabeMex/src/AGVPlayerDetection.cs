/*
 * Pauses an AGV while any Player-tagged collider is inside this trigger and resumes it when the
 * last one leaves, firing matching UnityEvents; in lesson 1 it also shows the magnets object for
 * as long as a player is inside.
 */
using UnityEngine;
using UnityEngine.Events;

public class AGVPlayerDetection : MonoBehaviour
{
    [SerializeField] private AGVAI agvAI;
    [SerializeField] private GameObject magnets;

    public UnityEvent OnPlayerDetected;
    public UnityEvent OnPlayerLeft;

    private int playersInside;

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            // Every entry calls DetectHuman, which records the AGV's state only on the first of
            // several overlapping entries.
            playersInside++;
            if(RoboticsLessonManager.Instance.currentLessonNum == 1)
            {
                magnets.SetActive(true);
            }
            agvAI.DetectHuman();
            OnPlayerDetected.Invoke();
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            // Clamped at zero so that an exit without a counted entry cannot drive the count
            // negative.
            playersInside = Mathf.Max(0, playersInside - 1);
            if(playersInside > 0)
            {
                return;
            }
            if(RoboticsLessonManager.Instance.currentLessonNum == 1)
            {
                magnets.SetActive(false);
            }
            // Resumes the AGV only once no Player collider remains inside.
            agvAI.ResumeMovement();
            OnPlayerLeft.Invoke();
        }
    }
     


}
