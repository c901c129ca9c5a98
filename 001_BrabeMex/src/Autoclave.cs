/*
 * Runs a fixed five-second sterilizing cycle on whatever sits in its place points, and keeps the
 * start button visible only while some slot holds an object. StartCycle launches Cycle, which
 * hides the button and disables each placed object's component. It also snaps the door back to its
 * starting rotation and freezes the door body's rotation while the screen shows a translated
 * running text. When the wait ends it shows the completed text, releases the door, turns on the
 * particle effect, re-enables the placed objects and shows the button again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class Autoclave : MonoBehaviour
{
    [SerializeField] private ParticleSystem ps;
    [SerializeField] private TMP_Text screen;
    [SerializeField] private Autohand.PlacePoint[] slots;
    [SerializeField] private Image check;

    [SerializeField] private Rigidbody doorRB;

    [SerializeField] public Transform door;
    public GameObject button;
    private Quaternion doorOriginalRotation;
    private Coroutine checkSlotsRoutine;

    private void Start()
    {
        // Captured once at start; every cycle restores the door to this rotation.
        doorOriginalRotation = door.rotation;
    }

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

        VXRLTranslationHandler.Translate(screen, "cysavo_healthsci_status_running");
        doorRB.freezeRotation = true;
        yield return new WaitForSeconds(5f);
        VXRLTranslationHandler.Translate(screen, "common_complete");
        doorRB.freezeRotation = false;

        ps.gameObject.SetActive(true);

        // Slots are read again here, so an object placed during the wait is enabled as well.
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
    /// Only the previous slot check is stopped, so any running Cycle completes normally.
    /// </summary>
    public void EnableButton()
    {
        // Stop any old check coroutine and update the button state after a frame
        if (checkSlotsRoutine != null)
        {
            StopCoroutine(checkSlotsRoutine);
        }
        checkSlotsRoutine = StartCoroutine(CheckSlotsAndSetButtonState());
    }

    private IEnumerator CheckSlotsAndSetButtonState()
    {
        yield return new WaitForEndOfFrame();
        bool hasObject = false;
        foreach (Autohand.PlacePoint slot in slots)
        {
            // An object counts only when the slot holds it and the object also names this slot as
            // its place point.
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
