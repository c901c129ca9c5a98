/*
 * Caches the Animator and AudioSource in Start, then StartAnimation fires the "Play" trigger and
 * plays the sound together.
 */
using UnityEngine;

public class RobotAnimations : MonoBehaviour
{
    Animator anim;
    AudioSource sfx;
    private void Start()
    {
        anim = GetComponent<Animator>();
        sfx = GetComponent<AudioSource>();
    }

    public void StartAnimation()
    {
        Debug.LogError("hit play");
        anim.SetTrigger("Play");
        sfx.Play();
    }
}
