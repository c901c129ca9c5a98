/*
 * Scene-wide singleton that tracks progress through four robotics lessons. Each Check method reads
 * that lesson's flags or breadboards through Instance and ticks the matching clipboard check
 * marks. When every condition holds, it shows the lesson's continue UI, resets currentLessonNum to
 * 0 and writes a timestamped lab report entry. The checks only read the public flags, so a flag
 * set after its check is seen only on the next check.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoboticsLessonManager : MonoBehaviour
{

    public static RoboticsLessonManager Instance { get; private set; }

    [SerializeField] private AutohandTeleporter autohandTeleporter;

    [SerializeField] private ClipboardContentManager clipboardContentManager;
    [SerializeField] private List<PlacePointParticle> lessonOnePlacepoints;
    [SerializeField] private GameObject lessonOneCompleteUI;

    public List<Breadboard> lessonTwoBreadboards;
    [SerializeField] private WirePuzzle lessonTwoWirePuzzle;
    [SerializeField] private GameObject lessonTwocontinueUI;


    public List<Breadboard> lessonThreeBreadboards;
    [SerializeField] private GameObject agvArrow;
    [SerializeField] private GameObject[] lessonThreeExtras;
    [SerializeField] private GameObject Lesson3AGVSlideshow;
    [SerializeField] private GameObject lessonThreecontinueUI;

    public List<Breadboard> lessonFourBreadboards;
    [SerializeField] private GameObject lessonFourcontinueUI;

    public int currentLessonNum = 0;

    public bool agvAnimationComplete { get; set; }
    public bool palletizerAnimationComplete { get; set; }

    public bool lessonFourRobotComplete { get; set; }

    public bool LessonFourMovementComplete { get; set; }

    /// <summary>
    /// A second instance destroys only this component, not its GameObject, and the first registered
    /// instance stays as Instance.
    /// </summary>
    void Awake()
    {
        if( Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    public void CheckLessonOneComplete()
    {
        bool isComplete = true;
        // Check mark i matches place point i. Any unfinished point keeps isComplete false, but
        // later finished points still get their marks.
        for(int i = 0; i < Instance.lessonOnePlacepoints.Count; i++)
        {
            if(!Instance.lessonOnePlacepoints[i].segmentComplete)
                isComplete = false;
            else
                Instance.clipboardContentManager.ActivateCheckMarkAtIndex(i);
        }
        if(isComplete)
        {
            Instance.lessonOneCompleteUI.gameObject.SetActive(true);
            Instance.currentLessonNum = 0;
            LabReport.Instance.AddWithTimeStamp("Player completed Lesson 1: Types of Robots");
        }
    }

    public void CheckLessonTwoComplete()
    {
        bool isComplete = true;
        for(int i = 0; i < Instance.lessonTwoBreadboards.Count; i++)
        {
            if(!Instance.lessonTwoBreadboards[i].isComplete)
                isComplete = false;
            else
                Instance.clipboardContentManager.ActivateCheckMarkAtIndex(i);
        }
        if(isComplete)
        {
            Instance.lessonTwocontinueUI.SetActive(true);

            Instance.currentLessonNum = 0;
            LabReport.Instance.AddWithTimeStamp("Player completed Lesson 2: Introduction to Breadboards");
        }
    }

    public void CheckLessonThreeComplete()
    {
        bool isComplete = true;

        // Lesson three check marks 0 and 1 follow the AGV and palletizer flags, so breadboard i
        // ticks mark i + 2; breadboard 0 ticks mark 2.
        for(int i = 0; i < Instance.lessonThreeBreadboards.Count; i++)
        {
            if(!Instance.lessonThreeBreadboards[i].isComplete)
                isComplete = false;
            else
                Instance.clipboardContentManager.ActivateCheckMarkAtIndex(i + 2);
        }

        if(Instance.agvAnimationComplete)
            Instance.clipboardContentManager.ActivateCheckMarkAtIndex(0);

        if(Instance.palletizerAnimationComplete)
            Instance.clipboardContentManager.ActivateCheckMarkAtIndex(1);

        // Lesson three needs all breadboards plus both animation flags; with an empty breadboard
        // list, only the two flags matter.
        if(isComplete && Instance.palletizerAnimationComplete && Instance.agvAnimationComplete)
        {
            Instance.lessonThreecontinueUI.SetActive(true);
            Instance.currentLessonNum = 0;
            LabReport.Instance.AddWithTimeStamp("Player completed Lesson 3: Repair the AGV and Conveyor Belt");
        }
    }

    public void CheckLessonFourComplete()
    {
        bool isComplete = true;

        // Each completed lesson-four breadboard ticks check mark 1, while marks 0 and 2 follow the
        // robot and movement flags.
        for(int i = 0; i < Instance.lessonFourBreadboards.Count; i++)
        {
            if(!Instance.lessonFourBreadboards[i].isComplete)
                isComplete = false;
            else
                Instance.clipboardContentManager.ActivateCheckMarkAtIndex(1);
        }

        if(Instance.lessonFourRobotComplete)
        {
            Instance.clipboardContentManager.ActivateCheckMarkAtIndex(0);
        }

        if(Instance.LessonFourMovementComplete)
        {
            Instance.clipboardContentManager.ActivateCheckMarkAtIndex(2);
        }

        if(isComplete && lessonFourRobotComplete && LessonFourMovementComplete)
        {
            Instance.lessonFourcontinueUI.SetActive(true);
            Instance.currentLessonNum = 0;
            LabReport.Instance.AddWithTimeStamp("Player completed Lesson 4: Build a Brick Bot");
        }
    }

    public void CheckProgrammingComplete()
    {
        // Acts only when both animation flags are set, and does the same again on every later
        // call.
        if(Instance.agvAnimationComplete && Instance.palletizerAnimationComplete)
        {
            // Deactivating before activating means an arrow that is already active still gets
            // OnDisable and OnEnable on its components.
            Instance.agvArrow.gameObject.SetActive(false);
            Instance.agvArrow.SetActive(true);
            Instance.Lesson3AGVSlideshow.SetActive(true);

        }
    }
}
