/*
 * While this hand's trigger overlaps an object carrying one of the listed tool tags, the hand's
 * XRDirectInteractor has a selection and nothing is held yet, the object the interactor reports as
 * first selected is stored in currentGrabbed and pinned to this hand. The pinning is a coroutine
 * that copies the hand's position and rotation onto it every frame until isHolding is cleared
 * elsewhere, as ToolDropManager's drop methods do.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Filtering;
using UnityEngine.XR.Content.Interaction;
using System.Collections;

public class LockToHand : MonoBehaviour
{
    public bool isHolding;
    public GameObject currentGrabbed;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The stored object is the interactor's first selection, which need not be the collider that
    /// caused this trigger call.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag.Equals("Tools_Ducky") ||
            other.gameObject.tag.Equals("Tools_Scalpel") ||
            other.gameObject.tag.Equals("Tools_Scissors") ||
            other.gameObject.tag.Equals("Tools_BoneScissors") ||
            other.gameObject.tag.Equals("Tools_Probe") ||
            other.gameObject.tag.Equals("Tools_Forceps") ||
            other.gameObject.tag.Equals("Tools_RevealGlass"))
        {

            if (GetComponent<XRDirectInteractor>().hasSelection == true && isHolding == false && !other.gameObject.tag.Equals("DontLockToHand"))
            {
                // Stopping earlier coroutines first keeps two tracking loops from moving the same
                // or different objects at once.
                StopAllCoroutines();
                currentGrabbed = GetComponent<XRDirectInteractor>().firstInteractableSelected.transform.gameObject;
                StartCoroutine("TrackPosition");
                print("!! HAS SELECTION !!");
            }
        }
    }

    IEnumerator TrackPosition()
    {
        // Setting isHolding here, on the coroutine's first step, is what stops later trigger
        // frames from restarting tracking.
        isHolding = true;
        while (isHolding)
        {
            currentGrabbed.transform.position = this.transform.position;
            currentGrabbed.transform.rotation = this.transform.rotation;
            print("!! IS HOLDING !!");
            yield return null;
        }
    }
}
