/*
 * Moves the scene to the next patient in the order laceration, abrasion, contusion, sting, hiding
 * the patient named by injury and showing the one after it.
 */
using UnityEngine;

public class ChangeInjury : MonoBehaviour
{
    [SerializeField] GameObject lacerationPatient;
    [SerializeField] GameObject abrasionPatient;
    [SerializeField] GameObject contusionPatient;
    [SerializeField] GameObject stingPatient;

    /// <summary>
    /// Matching is exact and case-sensitive; any other string, including Sting, changes nothing.
    /// </summary>
    public void ChangePatient(string injury)
    {
        if (injury == "Laceration")
        {
            lacerationPatient.SetActive(false);
            abrasionPatient.SetActive(true);
        }

        if (injury == "Abrasion")
        {
            abrasionPatient.SetActive(false);
            contusionPatient.SetActive(true);
        }

        if (injury == "Contusion")
        {
            contusionPatient.SetActive(false);
            stingPatient.SetActive(true);
        }
    }
}
