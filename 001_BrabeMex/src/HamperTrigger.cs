/*
 * Handles objects dropped into the hamper. The wash cloth is moved back to Spawntransform with its
 * flags and material reset. Anything else is announced through onTriggerDispose and, if it is an
 * active Grabbable, released from the hands, hidden and counted as a lesson step.
 */
using System;
using Autohand;
using UnityEngine;

public class HamperTrigger : MonoBehaviour
{
    [SerializeField] private Transform Spawntransform;
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private int goggles_StepTriggerID;
    [SerializeField] private int mask_StepTriggerID;
    [SerializeField] private int pants_StepTriggerID;
    [SerializeField] private int gown_StepTriggerID;
    [SerializeField] private int shoes_StepTriggerID;
    [SerializeField] private int left_glove_StepTriggerID;
    [SerializeField] private int right_glove_StepTriggerID;

    public event EventHandler onTriggerDisposeWashCloth;
    public event Action<Collider> onTriggerDispose;

    private void OnTriggerEnter(Collider other) {

        //Reset the wash cloth back into the pan and reset the state of the cloth
        if(other.name == "WashCloth") {
            onTriggerDisposeWashCloth?.Invoke(this, EventArgs.Empty);
            other.gameObject.transform.position = Spawntransform.position;
            var clothTrigger = other.GetComponent<WashClothTrigger>();
            clothTrigger.isWet = false;
            clothTrigger.hasSoap = false;
            clothTrigger.meshRenderer.material = clothTrigger.baseMaterial;
            // Returning here keeps the cloth out of the dispose path, so it never counts as a
            // step.
            return;
        }

        //Dispose the PPE items once they're placed on the trigger
        onTriggerDispose?.Invoke(other);
        Grabbable grabbable = other.GetComponent<Grabbable>();
        if (grabbable != null){
            // Only a still-active object counts, so one already hidden by an earlier entry does
            // not advance the lesson again.
            if(other.gameObject.activeSelf){
                Debug.Log("Other: " + other.name);
                grabbable.ForceHandsRelease();
                other.gameObject.SetActive(false);
                lessonSystem.IncrementLessonStep();
                }
        }
    }
}
