/*
 * On each enable, sets the named animator bool to ValueToGiveToBool; SetAnimatorBool can also be
 * called directly with any value.
 */
using UnityEngine;

public class SetAnimatorBoolWhenEnabled : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private string BoolNameToFire;
    [SerializeField]
    private bool ValueToGiveToBool;
    [SerializeField]
    private GameObject targetToFindAnimator;

    void OnEnable()
    {
        SetAnimatorBool(ValueToGiveToBool);
    }

    public void SetAnimatorBool(bool value)
    {
        // With no Animator assigned, the first Animator in targetToFindAnimator or its children is
        // looked up and cached for later calls.
        if (Animator == null)
        {
            Animator = targetToFindAnimator.GetComponentInChildren<Animator>();
            Animator.SetBool(BoolNameToFire, value);
        }else
        {
            Animator.SetBool(BoolNameToFire, value);
        }
        
    }
}
