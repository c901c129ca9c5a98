/*
 * Checks the organ card placed on this PlacePointNetworked against the organ this slot describes.
 * A match locks the card, shows the organ's name, sets correct and asks OrganCheckManager to
 * recheck all slots, while a mismatch plays a sound and logs it.
 */
using TMPro;
using UnityEngine;

public class CheckOrgan : MonoBehaviour
{
    public OrganData organData;
    private GameObject matchingOrgan = null;
    private GameObject enteredOrgan = null;
    public TextMeshProUGUI textbox;
    public AudioSource correctOrganSound;
    public AudioSource incorrectOrganSound;
    private PlacePointNetworked placePoint;
    public bool correct = false;

    private void Start()
    {
        placePoint = GetComponent<PlacePointNetworked>();

        VXRLTranslationHandler.Translate(textbox, organData.DescTranslationKey);
    }
    
    public void EnterOrgan()
    {
        // Only the first placed card is evaluated. A wrong card stays recorded as enteredOrgan
        // until RemoveOrgan sees that same object leave.
        if (enteredOrgan == null)
        {
            Autohand.Grabbable grabbed = placePoint.GetPlacedObject();

            enteredOrgan = grabbed.gameObject;
            if (grabbed.gameObject.GetComponent<OrganCardData>().data == organData)
            {
                matchingOrgan = grabbed.gameObject;

                Debug.Log(matchingOrgan.name);

                LabReport.Instance.AddWithTimeStamp("Student correctly identified " + matchingOrgan.name + "\n");

                correctOrganSound.Play();

                grabbed.isGrabbable = false;

                VXRLTranslationHandler.Translate(textbox, organData.OrganTranslationKey);

                correct = true;
                OrganCheckManager.instance.CheckAllOrgans();
            }
            else
            {
                incorrectOrganSound.Play();

                LabReport.Instance.AddWithTimeStamp("Student incorrectly matched " + grabbed.gameObject.GetComponent<OrganCardData>().data.Organ + 
                    " to " + organData.Organ + "\n");
            }
        }
    }

    public void RemoveOrgan()
    {
        // Compares against the object the place point now reports, clearing both fields only when
        // it is the recorded card.
        if (placePoint.GetPlacedObject().gameObject == enteredOrgan)
        {
            enteredOrgan = null;
            matchingOrgan = null;
        }
    }
}
