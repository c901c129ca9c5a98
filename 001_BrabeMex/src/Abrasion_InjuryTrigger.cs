/*
 * Advances a lesson as the abrasion-care steps are done in order on a trigger volume. SetMode
 * picks which supply is expected next. OnTriggerEnter compares the entering object's GameObject
 * name with that mode and reports the matching step ID to the LessonSystem. The dressing step also
 * swaps the visible patient to the next injury through ChangeInjury.
 */
using UnityEngine;

public class Abrasion_InjuryTrigger : MonoBehaviour
{
    [SerializeField] private Medical_LookingForMode lookingForMode;
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private ChangeInjury changeInjury;
    [SerializeField] private int StepTrigger1;
    [SerializeField] private int StepTrigger2;
    [SerializeField] private int StepTrigger3;
    [SerializeField] private int StepTrigger4;

    [SerializeField] private GameObject patientDressing;

    /// <summary>
    /// Modes 1 to 4 select wash cloth, gauze, antiseptic and dressing; any other number, including
    /// 0, falls back to wash cloth.
    /// </summary>
    public void SetMode(int mode)
    {
        switch (mode)
        {
            default: lookingForMode = Medical_LookingForMode.WashCloth; break;
            case 1: lookingForMode = Medical_LookingForMode.WashCloth; break;
            case 2: lookingForMode = Medical_LookingForMode.Gauze; break;
            case 3: lookingForMode = Medical_LookingForMode.Antiseptic; break;
            case 4: lookingForMode = Medical_LookingForMode.Dressing; break;
        }
    }

    private void OnTriggerEnter(Collider other)
    {

        // The cloth counts only when its WashClothTrigger reports both wet and soaped; the name is
        // compared first, so the component is read only for an object named WashCloth.
        if (other.gameObject.name == "WashCloth" && other.gameObject.GetComponent<WashClothTrigger>().isWet && other.gameObject.GetComponent<WashClothTrigger>().hasSoap && lookingForMode == Medical_LookingForMode.WashCloth)
        {
            lessonSystem.IncrementLessonStep(StepTrigger1);
        }

        if (other.gameObject.name == "Sterile Gauze" && lookingForMode == Medical_LookingForMode.Gauze)
        {
            lessonSystem.IncrementLessonStep(StepTrigger2);
        }

        if (other.gameObject.name == "Antiseptic" && lookingForMode == Medical_LookingForMode.Antiseptic)
        {
            lessonSystem.IncrementLessonStep(StepTrigger3);
        }

        if (other.gameObject.name == "Sterile Dressing" && lookingForMode == Medical_LookingForMode.Dressing)
        {
            lessonSystem.IncrementLessonStep(StepTrigger4);
            changeInjury.ChangePatient("Abrasion");
        }
    }

    public enum Medical_LookingForMode
    {
        WashCloth,
        Gauze,
        Antiseptic,
        Dressing
    };

}
