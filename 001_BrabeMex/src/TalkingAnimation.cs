/*
 * Blends animator layer 1 in at half weight while talking and out to zero when stopped.
 */
using UnityEngine;

public class TalkingAnimation : MonoBehaviour
{
    Animator animator;

    void Awake()
    {
        animator = this.GetComponent<Animator>();    
    }

    public void StartTalking()
    {
        animator.SetLayerWeight(1, 0.5f);
    }

    public void StopTalking()
    {
        animator.SetLayerWeight(1, 0.0f);
    }
}
