/*
 * Relays UnityEvent calls to the Animator: SetBool sets the parameter named by boolName, and
 * SetTrigger fires whichever trigger name it is given.
 */
using UnityEngine;

public class AnimatorUnityEventHandler : MonoBehaviour
{
    public Animator animator;
    public string boolName = "myBool";

    public void SetBool(bool value)
    {
        animator.SetBool(boolName, value);
    }

    public void SetTrigger(string value)
    {
        animator.SetTrigger(value);
    }
}
