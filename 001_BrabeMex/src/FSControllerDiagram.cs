/*
 * Whenever enabled, ping-pongs the trigger model's local rotation toward -8 degrees around X and
 * back, one second each way, forever.
 */
using UnityEngine;

public class FSControllerDiagram : MonoBehaviour
{
    Vector3 indentedTriggerRot = new Vector3(-8f, 0, 0);
    Vector3 originalTriggerRot = Vector3.zero;

    [SerializeField]
    private GameObject triggerObj;

    private void OnEnable()
    {
        AnimateTrigger();
    }

    void AnimateTrigger()
    {
        LeanTween.rotateLocal(triggerObj, indentedTriggerRot, 1f).setEaseInOutSine().setLoopPingPong();
    }
}
