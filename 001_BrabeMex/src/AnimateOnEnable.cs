/*
 * Mirrors this object's enabled state into the animator's isShowing flag.
 */
using UnityEngine;

public class AnimateOnEnable : MonoBehaviour
{
    public Animator anim;

    void OnEnable()
    {
        anim.SetBool("isShowing", true);
    }

    void OnDisable()
    {
        anim.SetBool("isShowing", false);
    }
}
