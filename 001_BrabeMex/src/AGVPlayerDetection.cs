using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Pauses the AGV while a Player-tagged collider is inside the trigger. The magnets toggle only
/// during lesson 1.
/// </summary>
public class AGVPlayerDetection : MonoBehaviour
{
    [SerializeField] private AGVAI agvAI;
    [SerializeField] private GameObject magnets;

    public UnityEvent OnPlayerDetected;
    public UnityEvent OnPlayerLeft;

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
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
            if(RoboticsLessonManager.Instance.currentLessonNum == 1)
            {
                magnets.SetActive(false);
            }
            // The first exit resumes the AGV, even if another Player collider is still inside.
            agvAI.ResumeMovement();
            OnPlayerLeft.Invoke();
        }
    }
     


}
