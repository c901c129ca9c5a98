/*
 * Fires the configured animator trigger every time this component is enabled, including the first
 * activation.
 */
using UnityEngine;

public class SendAnimationTriggerOnEnable : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private string StringToSend;

    private void OnEnable()
    {
        Animator.SetTrigger(StringToSend);
    }

}
