/*
 * Starts inactive; Show activates the object and sets the Animator's "Show" bool, while Hide only
 * clears that bool and leaves the object active until Deactivate.
 */
using UnityEngine;

public class Indicator : MonoBehaviour
{
    Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void Start()
    {
        Deactivate();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        animator.SetBool("Show", true);
    }

    public void Hide()
    {
        animator.SetBool("Show", false);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
