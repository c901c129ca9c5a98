/*
 * When DisableTheLock is called, opens the chest by firing its animator trigger and hiding the
 * lock object.
 */
using UnityEngine;

public class DisableLock : MonoBehaviour
{
    [SerializeField] private GameObject theLock;
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject japanQuestion;
    public void DisableTheLock()
    {
        animator.SetTrigger("OpenChest");
        theLock.SetActive(false);
    }
}
