/*
 * Spins blood samples for waitTime seconds and then splits each one into layers. StartCycle
 * launches Cycle, which hides the button, disables the placed objects, resets and freezes the
 * door, and shows a translated running text. After the wait, SeperateSamples calls Switch on every
 * placed sample; then the door is released, the objects are re-enabled and the button is shown
 * again. EnableButton shows the button only while some slot holds an object placed in it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Centrifuge : MonoBehaviour
{
    [SerializeField] private Autohand.PlacePoint[] slots;
    [SerializeField] private TMP_Text screen;
    [SerializeField] private Image check;
    [SerializeField] private Rigidbody doorRB;

    [SerializeField] public Transform door;
    public GameObject button;
    private Quaternion doorOriginalRotation;

    private void Start()
    {
        doorOriginalRotation = door.rotation;
    }

    /// <summary>
    /// Each placed object must carry a BloodSample component, since the GetComponent result is used
    /// without a check.
    /// </summary>
    public void SeperateSamples()
    {
        foreach (Autohand.PlacePoint slot in slots)
        {
            if (slot.placedObject != null)
            {
                slot.placedObject.GetComponent<BloodSample>().Switch();
            }
        }
    }

    /// <summary>
    /// Spin time in seconds, 50 unless set in the inspector.
    /// </summary>
    [SerializeField] private float waitTime = 50f;

    private IEnumerator Cycle()
    {
        button.SetActive(false);

        foreach (Autohand.PlacePoint slot in slots)
        {
            if (slot.placedObject != null)
            {
                slot.placedObject.enabled = false;
            }
        }

        door.rotation = doorOriginalRotation;

        doorRB.freezeRotation = true;

        VXRLTranslationHandler.Translate(screen, "cysavo_healthsci_status_running");

        yield return new WaitForSeconds(waitTime);

        SeperateSamples();
        VXRLTranslationHandler.Translate(screen, "common_complete");
        doorRB.freezeRotation = false;

        foreach (Autohand.PlacePoint slot in slots)
        {
            if (slot.placedObject != null)
            {
                slot.placedObject.enabled = true;
            }
        }

        button.SetActive(true);
    }

    public void StartCycle()
    {
        StartCoroutine(Cycle());
    }

    /// <summary>
    /// StopAllCoroutines also ends a Cycle in progress on this component, so that cycle's steps
    /// after the wait do not run.
    /// </summary>
    public void EnableButton()
    {
        // Stop any old coroutine and update the button state after a frame
        StopAllCoroutines();
        StartCoroutine(CheckSlotsAndSetButtonState());
    }

    private IEnumerator CheckSlotsAndSetButtonState()
    {
        yield return new WaitForEndOfFrame();
        bool hasObject = false;
        foreach (Autohand.PlacePoint slot in slots)
        {
            if (slot.placedObject != null && slot.placedObject.placePoint == slot)
            {
                hasObject = true;
                break;
            }
        }

        if (hasObject)
        {
            Debug.Log("An object was found in a slot. Enabling button.");
            button.SetActive(true);
        }
        else
        {
            Debug.Log("All slots are empty. Disabling button.");
            button.SetActive(false);
        }
    }
}
