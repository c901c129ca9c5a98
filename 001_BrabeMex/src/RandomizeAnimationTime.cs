/*
 * Each time the object is enabled, restarts the Animator's current base-layer state at a random
 * normalized time between 0 and 1.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RandomizeAnimationTime : MonoBehaviour
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        var currentState = animator.GetCurrentAnimatorStateInfo(0);
        animator.Play(currentState.fullPathHash, -1, Random.Range(0.0f, 1.0f));
    }
}
