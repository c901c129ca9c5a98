/*
 * Advances a LessonSystem step when a Player-tagged collider (if isPlayerCollide) or an object
 * named GameObjectName enters this trigger.
 */
using UnityEngine;

public class IncrementStepOnCollide : MonoBehaviour {
    [SerializeField]
    private LessonSystem lessonSystem;
    [SerializeField]
    private int stepTriggerID;
    [SerializeField]
    private string GameObjectName;

    [SerializeField]
    private bool isPlayerCollide;

    private void OnTriggerEnter(Collider other)
    {
        if (isPlayerCollide && other.tag == "Player")
        {
            lessonSystem.IncrementLessonStep(stepTriggerID);
        }

        // Both checks can pass for one collider, making two increment attempts.
        if (GameObjectName != null && other.name == GameObjectName)
        {
            lessonSystem.IncrementLessonStep(stepTriggerID);
        }
    }
}
