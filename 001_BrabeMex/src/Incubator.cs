/*
 * Runs a timed incubator cycle. The button appears only after the mouth culture is both swabbed
 * and collected. Pressing it runs a coroutine that resets and locks the door, blocks grabbing the
 * culture and shows a running status. After five seconds the coroutine restores all of these.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SELSABEXTranslationHandler = VXRLTranslationHandler;

public class Incubator : MonoBehaviour
{
    [SerializeField] private TMPro.TMP_Text screen;
    [SerializeField] private Image check;
    [SerializeField] private Rigidbody doorRB;
    [SerializeField] private GameObject completionScreen;
    [SerializeField] private GameObject button;

    [SerializeField] private MouthCulture culture;
    [SerializeField] private Autohand.Grabbable cultureGrabbable;

    public Transform door;

    private Quaternion originalDoorRotation;

    void Start()
    {
        originalDoorRotation = door.rotation;
    }

    /// <summary>
    /// The door is snapped back to the rotation saved in Start before its rotation is frozen. The
    /// culture stays ungrabbable for the whole wait.
    /// </summary>
    IEnumerator Cycle()
    {
        button.SetActive(false);
        door.rotation = originalDoorRotation;
        cultureGrabbable.enabled = false;
        doorRB.freezeRotation = true;
        SELSABEXTranslationHandler.Translate(screen, "cysavo_healthsci_status_running");
        yield return new WaitForSeconds(5);
        SELSABEXTranslationHandler.Translate(screen, "common_complete");
        doorRB.freezeRotation = false;
        cultureGrabbable.enabled = true;
        button.SetActive(true);
    }

    public void StartCycle()
    {
        StartCoroutine(Cycle());
    }

    /// <summary>
    /// Both flags come from MouthCulture. If either is false, this leaves the button as it is.
    /// </summary>
    public void EnableButton()
    {
        if (culture.swabbed && culture.cultureCollected)
        {
            button.SetActive(true);
        }
    }
}
