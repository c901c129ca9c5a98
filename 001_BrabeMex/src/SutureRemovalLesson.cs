using UnityEngine;

//this script controls the suture removal lesson and the mode of removal
public class SutureRemovalLesson : MonoBehaviour
{
    [SerializeField]
    //this is the gauze dressing at the beginning of the skit
    GameObject dressing;
    [SerializeField]
    //this is the button that controls mode of suture removal 
    GameObject ContinuousButton;
    [SerializeField]
    //this is the button that controls mode of suture removal
    GameObject IntermittentButton;
    [SerializeField]
    //this holds the lesson system
    LessonSystem lessonSystem;

    //determie if the game has activiated the suture removal buttons again after the tutorail phase
    bool buttonsActivated = false;
    // Start is called before the first frame update
    void Start()
    {
        //make sure that the buttons are not active
        ContinuousButton.SetActive(false);
        // The buttons stay hidden until the lesson reaches step 2.
        IntermittentButton.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        //if we havent reacted the button in the tutorial phase
       if (!buttonsActivated)
        {
            //and if we are currently on the tutorial step that asks us to call over the nurse we actvate those buttons
            if (lessonSystem.step == 2)
            {
                dressing.SetActive(false);
                ContinuousButton.SetActive(true);
                IntermittentButton.SetActive(true);
            }
            //when we expext the complete button to be pressed
            if(lessonSystem.step == 4)
            {
                //deactivate the removal mode buttons
                ContinuousButton.SetActive(false);
                IntermittentButton.SetActive(false);
                //we dont want to reactivate the buttons again
                buttonsActivated = true;
            }
        }
    }
}
