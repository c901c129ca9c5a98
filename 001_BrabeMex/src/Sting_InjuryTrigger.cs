/*
 * Advances the lesson when the right item touches this trigger. A WashCloth that is both wet and
 * soaped advances StepTrigger1 in WashCloth mode, and an Ice Compress advances StepTrigger2 in Ice
 * mode. SetMode chooses which item counts, and the mode can also be set in the inspector.
 */
using UnityEngine;

public class Sting_InjuryTrigger : MonoBehaviour
{
    [SerializeField]
    LessonSystem lessonSystem;

    [SerializeField]
    ChangeInjury changeInjury;

    [SerializeField]
    int StepTrigger1;

    [SerializeField]
    int StepTrigger2;

    [SerializeField]
    Medical_LookingForMode lookingForMode;

    public void SetMode(int mode)
    {
        // Mode 1 and any unknown value select WashCloth; only 2 selects Ice.
        switch (mode)
        {
            case 1:
                lookingForMode = Medical_LookingForMode.WashCloth;
                break;

            case 2:
                lookingForMode = Medical_LookingForMode.Ice; 
                break;                      
                              
            default:                        
                lookingForMode = Medical_LookingForMode.WashCloth;
                break;
        }

    }

    public enum Medical_LookingForMode
    {                
        WashCloth,
        Ice,
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "WashCloth")
        {
            // Any object named WashCloth must carry a WashClothTrigger. Both of its flags must be
            // true before the mode is checked.
            if (other.gameObject.GetComponent<WashClothTrigger>().isWet == true && other.gameObject.GetComponent<WashClothTrigger>().hasSoap == true)
            {
                if (lookingForMode == Medical_LookingForMode.WashCloth)
                {
                    lessonSystem.IncrementLessonStep(StepTrigger1);
                }
            }
        }
        if (other.gameObject.name == "Ice Compress")
        {

            if (lookingForMode == Medical_LookingForMode.Ice)
            {
                lessonSystem.IncrementLessonStep(StepTrigger2);
            }
        }
    }
}
