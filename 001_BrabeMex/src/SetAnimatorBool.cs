/*
 * Sets named bool parameters on this object's Animator to true or false, with the Animator looked
 * up in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SetAnimatorBool : MonoBehaviour
{
    public Animator anim;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void SetBoolTrue(string name)
    {
        anim.SetBool(name, true);
    }

    public void SetBoolFalse(string name)
    {
        anim.SetBool(name, false);
    }
}
