/*
 * Holds a tool on the gauge while it stays inside the trigger. It accepts only a rigidbody whose
 * UseReferenceTag matches gagueToolRefTag, and only when no tool is already held. The accepted
 * tool is made kinematic, its transform is recorded, and a MatchTransform snaps it to
 * matchForTool. On exit it becomes non-kinematic again and the slot is freed.
 */
using UnityEngine;

public class TirePressureGague : MonoBehaviour
{
    [SerializeField]
    private ReferenceTag gagueToolRefTag;
    private TransformWrapper initTransform;

    private GameObject currentTool;

    [SerializeField]
    private Transform matchForTool;

    // Update is called once per frame
    void Update()
    {
    }

    void OnTriggerEnter(Collider col) {
        if (currentTool != null) {
            return;
        }

        if (col.attachedRigidbody == null) {
            return;
        }

        if (col.attachedRigidbody.gameObject == currentTool) {
            return;
        }

        if (!col.attachedRigidbody.TryGetComponent<UseReferenceTag>(out UseReferenceTag tag)) {
            return;
        }

        if (tag.refTag != gagueToolRefTag) {
            return;
        }

        currentTool = col.attachedRigidbody.gameObject;
        col.attachedRigidbody.isKinematic = true;
        this.initTransform = new TransformWrapper(col.attachedRigidbody.transform);

        // A newly added MatchTransform is set to match both position and rotation. A
        // MatchTransform already on the tool keeps its own settings.
        if (!col.attachedRigidbody.TryGetComponent<MatchTransform>(out var match)) {
            match = col.attachedRigidbody.gameObject.AddComponent<MatchTransform>();
            match.matchPosition = true;
            match.matchRotation = true;
        }

        match.Match(matchForTool);
    }

    void OnTriggerExit(Collider col) {
        if (col.attachedRigidbody == null) {
            return;
        }

        // Exits of other colliders are ignored, so a second object passing through does not
        // release the held tool.
        if (col.attachedRigidbody.gameObject != currentTool) {
            return;
        }

        col.attachedRigidbody.isKinematic = false;
        currentTool = null;
    }
}
