/*
 * Advances a contusion lesson when the right item enters this trigger. SetMode chooses whether the
 * trigger expects the ice compress or the gauze. When the gauze enters in Gauze mode, the trigger
 * also shows the patient's dressing and switches the patient model to "Contusion".
 */
using UnityEngine;


public class Contusion_InjuryTrigger : MonoBehaviour
{
    [SerializeField] LessonSystem lessonSystem;
    [SerializeField] ChangeInjury changeInjury;

    [SerializeField] int StepTrigger1;
    [SerializeField] int StepTrigger2;

    [SerializeField] GameObject patientDressing;
    

    [SerializeField] Medical_LookingForMode lookingForMode;

    public enum Medical_LookingForMode
    {
        Ice,
        Gauze,
    }


    /// <summary>
    /// 1 selects Ice and 2 selects Gauze; 0 and any other value fall back to Ice.
    /// </summary>
    public void SetMode(int mode)
    {
        switch (mode)
        {
            case 1:
                lookingForMode = Medical_LookingForMode.Ice;
                break;
            case 2:
                lookingForMode = Medical_LookingForMode.Gauze;
                break;
            default:
                lookingForMode = Medical_LookingForMode.Ice;
                break;
        }
    }

    /// <summary>
    /// Component.name and gameObject.name return the same GameObject name. The two checks are
    /// independent ifs, and each also requires its mode.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
                if (other.name == "Ice Compress" && lookingForMode == Medical_LookingForMode.Ice)
                {
                     lessonSystem.IncrementLessonStep(StepTrigger1);
                }
                if (other.gameObject.name == "Sterile Gauze" && lookingForMode == Medical_LookingForMode.Gauze)
                {
                     lessonSystem.IncrementLessonStep(StepTrigger2);
                    patientDressing.SetActive(true);
                    changeInjury.ChangePatient("Contusion");
                }
                
    }
}
