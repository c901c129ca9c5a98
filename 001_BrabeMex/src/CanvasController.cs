/*
 * Sets, clears or toggles an Animator bool parameter by name, which suits UI events that pass a
 * string argument.
 */
using UnityEngine;

public class CanvasController : MonoBehaviour
{
    public Animator animator;

    public void SetBoolTrue(string key)
    {
       animator.SetBool(key, true);
    }
    public void SetBoolFalse(string key)
    {
        animator.SetBool(key, false);
    }
    public void ToggleBool(string key)
    {
        animator.SetBool(key, !animator.GetBool(key));
    }
}
