/*
 * Plays the AGV animation that matches the attached modules. With both attached, it sets bool 2
 * and reports the AGV animation as done to the lesson manager, which rechecks lesson three and
 * programming. Driving alone sets 1, and detection alone sets 2.
 */
using UnityEngine;

public class LittleAGV : MonoBehaviour
{
    public bool drivingAttached, detectAttached;
    public Animator anim;

    // Start is called before the first frame update
    void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void Play()
    {
        // The else-if chain means exactly one branch runs per call.
        if (drivingAttached && detectAttached)
        {
            anim.SetBool("2", true);
            RoboticsLessonManager.Instance.agvAnimationComplete = true;
            RoboticsLessonManager.Instance.CheckLessonThreeComplete();
            RoboticsLessonManager.Instance.CheckProgrammingComplete();
           
        }
        else if (drivingAttached)
        {
            anim.SetBool("1", true);
        }
        else if (detectAttached)
        {
            anim.SetBool("2", true);
        }
    }
}
