/*
 * Plays the obstacle's move animation and disables its box collider so the way is clear.
 */
using Autohand;
using UnityEngine;

public class RemoveObstacle : MonoBehaviour
{
    Animator animator;
    BoxCollider boxCollider;
    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        boxCollider = GetComponent<BoxCollider>();
    }

    /// <summary>
    /// Uses the components cached in Start, so this must run after Start.
    /// </summary>
    public void RemoveTheObstacle()
    {
        animator.SetTrigger("MoveObstacle");
        boxCollider.enabled = false;
    }
}
