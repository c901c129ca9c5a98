/*
 * While enabled, hooks the Input System's after-update callback and sets the ParentConstraint's
 * weight to 0 and then back to 1 on every input update. OnDisable removes the hook.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.InputSystem;

public class ForceMonobehaviourUpdate : MonoBehaviour
{

    public ParentConstraint target;
    private Vector3 prevPos = Vector3.zero;
    private Transform source0;
    private System.Type type;

    private void OnEnable()
    {
        InputSystem.onAfterUpdate += UpdateTarget;
        // GetSource(0) requires the constraint to have at least one source when the component is
        // enabled.
        source0 = target.GetSource(0).sourceTransform;
        prevPos = source0.position;
        type = target.GetType();
    }

    private void OnDisable()
    {
        InputSystem.onAfterUpdate -= UpdateTarget;
    }

    void UpdateTarget()
    {
        target.weight = 0f;
        target.weight = 1f;
    }
}
