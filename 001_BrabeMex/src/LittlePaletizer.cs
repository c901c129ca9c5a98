/*
 * Sets Animator bools for the attached modules. With both attached, it tells the lesson manager
 * the palletizer animation is done and rechecks completion.
 */
using UnityEngine;

public class LittlePaletizer : MonoBehaviour
{
    public bool rotateAttached, liftAttached;

    public Animator anim;

    // Start is called before the first frame update
    void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void Play()
    {
        if (rotateAttached && liftAttached)
        {
            anim.SetBool("3", true);
            RoboticsLessonManager.Instance.palletizerAnimationComplete = true;
            RoboticsLessonManager.Instance.CheckLessonThreeComplete();
            RoboticsLessonManager.Instance.CheckProgrammingComplete();
        }
        // These checks are independent, so with both attached, bools 3, 2 and 1 are all set.
        if (rotateAttached)
        {
            anim.SetBool("2", true);
        }
        if (liftAttached)
        {
            anim.SetBool("1", true);
        }
        
    }
}
