/*
 * Starts or stops an animation by setting the Animator's Start bool.
 */
using UnityEngine;

public class Cobot : MonoBehaviour
{
    private Animator anim;
    private void Start()
    {
        anim = GetComponent<Animator>();
    }
    public void StartAnimation()
    {
        anim.SetBool("Start", true);
    }
    public void StopAnimation()
    {
        anim.SetBool("Start", false);
    }
}
