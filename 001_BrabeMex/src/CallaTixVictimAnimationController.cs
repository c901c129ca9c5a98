/*
 * Drives an Animator on the same GameObject through its "sitting" bool and "MoveSpeed" float, and
 * reapplies the inspector's sitting value each time the component is enabled.
 */
using UnityEngine;

public class CallaTixVictimAnimationController : MonoBehaviour
{
    Animator animator;
    [SerializeField] bool sitting = false;
    private void Awake()
    {
        if (animator == null)
            animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        SetSitting(sitting);
    }

    public void SetSitting(bool val)
    {
        animator.SetBool("sitting", val);
    }

    public void SetMovingSpeed(float val)
    {
        animator.SetFloat("MoveSpeed", val);
    }
}
