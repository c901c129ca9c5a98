/*
 * Advances a laceration lesson through four modes chosen by SetMode: wet washcloth, hand, stitches
 * and dressing. Each trigger entry checks the entering collider against the current mode and
 * requests the step for that mode. The stitches object is destroyed once applied, and the dressing
 * switches the patient to "Laceration".
 */
using UnityEngine;


public class InjuryTrigger : MonoBehaviour
{
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private ChangeInjury changeInjury;

    [SerializeField] private Medical_LookingForMode lookingForMode;

    public enum Medical_LookingForMode
    {
        WashCloth,
        Hand,
        Stitches,
        Dressing,
    }

    [SerializeField] private int StepTrigger1;
    [SerializeField] private int StepTrigger2;
    [SerializeField] private int StepTrigger3;
    [SerializeField] private int StepTrigger4;

    [SerializeField] private GameObject patientDressing;

    /// <summary>
    /// 1 to 4 map to the modes in declaration order; any other value, including 0, falls back to
    /// WashCloth.
    /// </summary>
    public void SetMode(int mode)
    {
        switch (mode)
        {
            case 1:
                lookingForMode = Medical_LookingForMode.WashCloth;
                break;
            case 2:
                lookingForMode = Medical_LookingForMode.Hand;
                break;
            case 3:
                lookingForMode = Medical_LookingForMode.Stitches;
                break;
            case 4:
                lookingForMode = Medical_LookingForMode.Dressing;
                break;
            default:
                lookingForMode = Medical_LookingForMode.WashCloth;
                break;
        }
    }


    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "WashCloth" && lookingForMode == Medical_LookingForMode.WashCloth)
        {
            // A washcloth that is not wet counts for nothing, even in WashCloth mode.
            if (other.gameObject.GetComponent<WashClothTrigger>().isWet)
            {
                lessonSystem.IncrementLessonStep(StepTrigger1);
            }
        }

        // Either a Player or a Hand tag counts as touching the wound.
        if (other.gameObject.tag == "Player" || other.gameObject.tag == "Hand")
        {
            if (lookingForMode == Medical_LookingForMode.Hand)
            {
                lessonSystem.IncrementLessonStep(StepTrigger2);
            }
        }

        if (other.gameObject.name == "Stitches" && lookingForMode == Medical_LookingForMode.Stitches)
        {
            lessonSystem.IncrementLessonStep(StepTrigger3);
            // Destroying the stitches object keeps it from being applied a second time.
            Destroy(other.gameObject);
            
        }

        if (other.gameObject.name == "Sterile Dressing" && lookingForMode == Medical_LookingForMode.Dressing)
        {
            lessonSystem.IncrementLessonStep(StepTrigger4);
            changeInjury.ChangePatient("Laceration");
        }
    }
}
