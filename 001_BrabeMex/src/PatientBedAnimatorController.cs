using UnityEngine;


/// <summary>
/// This script controls the animations for the patient bed. 
/// It has 15 animations that can be played in sequence, for a total of 15 different positions for the bed.
/// </summary>
public class PatientBedAnimatorController : MonoBehaviour
{
    /// <summary>
    /// Keep within 0 to 14; a higher value steps back down one at a time.
    /// </summary>
    [SerializeField] private int startingState;
    private Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        // The Animator's State integer picks one of 15 bed positions, 0 to 14.
        animator.SetInteger("State", startingState);
    }

    public void PlayNextPositionAnimation()
    {
        // Wraps both ways: next from 14 goes to 0, and previous from 0 goes to 14.
        if(animator.GetInteger("State") + 1 <= 14)
        {
            animator.SetInteger("State", animator.GetInteger("State") + 1);
        }
        else
        {
            animator.SetInteger("State", 0);
        }
    }

    public void PlayPreviousPositionAnimation()
    {
        if(animator.GetInteger("State") - 1 >= 0)
        {
            animator.SetInteger("State", animator.GetInteger("State") - 1);
        }
        else
        {
            animator.SetInteger("State", 14);
        }
    }
}
