/*
 * Controls a collapsible cardboard evidence box that players grab to expand and then fill with
 * evidence containers. Grabbing it sends a buffered telegram to every client to scale it up, open
 * its flaps and enable its trigger. Evidence entering the trigger is scored and released on the
 * owner's side, then a second buffered telegram makes every client run PlaceEvidence and
 * AddContainerToBox. These place the item at a slot anchor or the centre and count slots. When the
 * box is full, or a non-box item goes in, WrapUpBox shrinks the contents, closes the flaps and
 * hands each item to PlaceInContainer. The current item is kept on the sibling
 * ForensicsCollectionContainer through privateStachedEvidenceRef.
 */
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Pun.Demo.PunBasics;
using System.Collections.Generic;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;
using BrabeMex.VRLab1;

public class ForensicsCollectionCardboardBox : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// Degrees each flap turns about its local axis when opening; CloseFlaps turns it by the
    /// negated value. Flaps 1 and 3 turn about the right axis, flaps 2 and 4 about forward.
    /// </summary>
    private float flap1OpenRotationAdd = 220;
    private float flap2OpenRotationAdd = -254;
    private float flap3OpenRotationAdd = -215;
    private float flap4OpenRotationAdd = 220;
    [SerializeField] private float expandToNormalSizeTime = 2;
    [SerializeField] private LeanTweenType scaleType;
    [SerializeField] private GameObject flap1;
    [SerializeField] private GameObject flap2;
    [SerializeField] private GameObject flap3;
    [SerializeField] private GameObject flap4;
    [Header("Trigger")]
    [SerializeField] private TriggerDelegateObject triggerDelegateObject;
    [Header("Audio")]
    [SerializeField] private AudioSource boxOpenAudioSource;
    [SerializeField] private AudioSource boxCloseAudioSource;
    [SerializeField] private AudioSource boxInsertAudioSource;

    /// <summary>
    /// Slot anchors in box-local space. Only their x and z are used, because each item supplies its
    /// own height through localYPosInBox. Small anchors are taken in order by
    /// smallContainersInBoxIndex, large ones by bigContainersInBoxIndex.
    /// </summary>
    [SerializeField] private Transform[] smallContainerPositionsInBox;
    [SerializeField] private Transform[] largeContainerPositionsInBox;
    /// <summary>
    /// Filled in Start in flap order 1 to 4. WrapUpBox disables them and ResetFlapRotations turns
    /// them back on.
    /// </summary>
    private Collider[] flapColliders;

    private Grabbable grabComponent;
    private bool isNormalSize;
    private List<ForensicsPhysicalEvidence> evidenceObjsInBox;
    private Rigidbody rb;

    private Vector3 desiredNormalScale;
    private ForensicsCollectionContainer collectionContainerComponent;

    /// <summary>
    /// Reads and writes the stashed evidence on the sibling ForensicsCollectionContainer, so the
    /// item being handled is stored on that component, not in this class.
    /// </summary>
    private ForensicsPhysicalEvidence privateStachedEvidenceRef
    {
        get
        {
            return collectionContainerComponent.stachedEvidence;
        }
        set
        {
            collectionContainerComponent.SetStachedEvidence(value);
        }
    }

    //Needed to have forward reference for associated evidence box on startup
    //to ensure highlight is set to false when the box is put on the display case
    private ForensicsEvidenceBox associatedEvidenceBox;

    /// <summary>
    /// Capacity in slots: a small container costs 1 and a large one 2. For example, small, small,
    /// large brings the count to 1, 2 and then 4, and the third insert closes the box.
    /// </summary>
    private int maxNumSlots = 4;
    private int smallContainersInBoxIndex;
    private int bigContainersInBoxIndex;

    private int currentNumSlotsConsumed;

    /// <summary>
    /// Inspector buttons call the local methods directly, so they act only on this client and send
    /// no telegram.
    /// </summary>
    [Button("Expand")]
    private void Expand()
    {
        ExpandToNormalSize();
    }

    [Button("CloseFlaps")]
    private void Close()
    {
        CloseFlaps();
    }

    private void Start()
    {
        // Subscribes to the Grabbable events here, so the component must be on the same object.
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;

        collectionContainerComponent = GetComponent<ForensicsCollectionContainer>();

        triggerDelegateObject.OnTriggerEnterEvent += OnTriggerEnterEvent;
        rb = GetComponent<Rigidbody>();
        // The trigger stays inactive until ExpandToNormalSize runs, so nothing can be collected
        // while the box is still collapsed.
        triggerDelegateObject.gameObject.SetActive(false);

        // The expanded scale is fixed here; only the tween duration and easing come from the
        // Inspector.
        desiredNormalScale = new Vector3(0.39f, 0.39f, 0.39f);
        evidenceObjsInBox = new List<ForensicsPhysicalEvidence>();

        flapColliders = new Collider[4];
        flapColliders[0] = flap1.GetComponent<Collider>();
        flapColliders[1] = flap2.GetComponent<Collider>();
        flapColliders[2] = flap3.GetComponent<Collider>();
        flapColliders[3] = flap4.GetComponent<Collider>();
    }

    /// <summary>
    /// Runs on whichever client sees the trigger contact, and all the checks happen locally. Only
    /// the owner of this box's PhotonView releases the hands and sends the buffered placement, so
    /// each insert reaches every client once through PlaceEvidence.
    /// </summary>
    private void OnTriggerEnterEvent(Collider other)
    {
        if (isNormalSize && other.attachedRigidbody && other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>())
        {
            // Assigned before the isAlreadyCollected check, so even an item that is already
            // collected becomes the stashed reference.
            privateStachedEvidenceRef = other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>();

            if (!privateStachedEvidenceRef.isAlreadyCollected)
            {
                bool properEvidenceAddedToContainer = false;

                if (privateStachedEvidenceRef.GetComponent<Grabbable>())
                {
                    Grabbable grabbableComponent = privateStachedEvidenceRef.GetComponent<Grabbable>();

                    // Vibrates the first hand holding the box, if any.
                    if (grabComponent.IsHeld())
                    {
                        grabComponent.GetHeldBy()[0].PlayHapticVibration(.5f, .5f);
                    }

                    // A tag match with the container's desiredEvidenceTag means this is the right
                    // container: 25 points instead of 5.
                    if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
                    {
                        collectionContainerComponent.containsDesiredEvidence = true;
                        properEvidenceAddedToContainer = true;

                        // Points and report lines need either the evidence or the box to be held;
                        // an item that enters while neither is held is still collected but scores
                        // nothing.
                        if (privateStachedEvidenceRef.grabbable.IsHeld() || grabComponent.IsHeld())
                        {
                            LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in proper evidence container - Cardboard Box.");
                            LabReport.Instance.SessionPointsTotal += 25;
                            LabReport.Instance.AddWithTimeStamp($"|+25pts| for collecting evidence in proper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                        }
                    }
                    else
                    {
                        if (privateStachedEvidenceRef.grabbable.IsHeld() || grabComponent.IsHeld())
                        {
                            LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in incorrect evidence container - Cardboard Box. Correct container was: " + privateStachedEvidenceRef.correctContainerDisplayName);

                            LabReport.Instance.SessionPointsTotal += 5;
                            LabReport.Instance.AddWithTimeStamp($"|+5pts| for collecting evidence in improper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                        }
                    }

                    if (photonView.IsMine)
                    {
                        if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                        {
                            associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                            associatedEvidenceBox.SetHighlightActive(true);
                        }

                        grabbableComponent.ForceHandsRelease();

                        PlaceEvidenceNetworked(properEvidenceAddedToContainer, privateStachedEvidenceRef.PhotonView.ViewID);
                    }
                }
            }
        }
    }

    private void PlaceEvidenceNetworked(bool isProperEvidence, int evidenceViewID)
    {
        // AllBuffered, so clients that join later replay the insert and rebuild the same contents.
        photonView.SendTelegram("PlaceEvidenceInBag", RpcTarget.AllBuffered, isProperEvidence, evidenceViewID);
    }

    /// <summary>
    /// Telegram handler run on every client, including the sender. It repeats the tag check so that
    /// each client sets containsDesiredEvidence itself.
    /// </summary>
    private void PlaceEvidence(bool isProperEvidence, int evidenceViewID)
    {
        privateStachedEvidenceRef = PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();

        privateStachedEvidenceRef.isAlreadyCollected = true;

        if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
        {
            collectionContainerComponent.containsDesiredEvidence = true;
        }

        if (privateStachedEvidenceRef.associatedEvidenceBox != null)
        {
            associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
        }


        // Each inserted item adds 2 to the box's mass.
        rb.mass += 2;

        AddContainerToBox();
    }

    private void AddContainerToBox()
    {
        // The item is recorded in this box's list for the wrap-up and also in the container
        // component's list and count.
        evidenceObjsInBox.Add(privateStachedEvidenceRef);
        privateStachedEvidenceRef.DeactivatePhysics();
        privateStachedEvidenceRef.transform.parent = transform;

        boxInsertAudioSource.Play();

        collectionContainerComponent.multiplePhysicalEvidence.Add(privateStachedEvidenceRef);
        collectionContainerComponent.numEvidenceInContainer++;


        // Evidence not flagged as box evidence is centred at height 0.336 and closes the box at
        // once, so it is the only item the box holds.
        if (!privateStachedEvidenceRef.isBoxEvidence)
        {
            privateStachedEvidenceRef.transform.localPosition = new Vector3(0, 0.336f, 0);

            WrapUpBox();

            return;
        }

        // numSlotsConsumed chooses the anchor set. With any other value the position and slot
        // count stay unchanged, but the rotation below is still applied.
        if (privateStachedEvidenceRef.numSlotsConsumed == 1)
        {
            privateStachedEvidenceRef.transform.localPosition = new Vector3(
                smallContainerPositionsInBox[smallContainersInBoxIndex].transform.localPosition.x,
                privateStachedEvidenceRef.localYPosInBox,
                smallContainerPositionsInBox[smallContainersInBoxIndex].transform.localPosition.z);

            currentNumSlotsConsumed++;
            smallContainersInBoxIndex++;
        }
        else if (privateStachedEvidenceRef.numSlotsConsumed == 2)
        {
            privateStachedEvidenceRef.transform.localPosition = new Vector3(
            largeContainerPositionsInBox[bigContainersInBoxIndex].transform.localPosition.x,
                privateStachedEvidenceRef.localYPosInBox,
                largeContainerPositionsInBox[bigContainersInBoxIndex].transform.localPosition.z);

            currentNumSlotsConsumed += 2;
            bigContainersInBoxIndex++;
        }

        privateStachedEvidenceRef.transform.localRotation = Quaternion.Euler(privateStachedEvidenceRef.localRotInBox);

        // Uses >= so a large container that takes the count from 3 to 5 also closes the box.
        if (currentNumSlotsConsumed >= maxNumSlots)
        {
            WrapUpBox();
        }
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Expansion is requested only while the box is still collapsed; isNormalSize becomes true
        // when the telegram handler runs.
        if (!isNormalSize)
        {
            ExpandToNormalSizeNetworked();
        }

        if (associatedEvidenceBox != null)
        {
            associatedEvidenceBox.SetHighlightActive(true);
        }
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {
        //if nothing is still grabing the grabbable turn the highlight off
        if (associatedEvidenceBox != null && grabbable.HeldCount() == 0)
        {
            associatedEvidenceBox.SetHighlightActive(false);
        }
    }

    private void ExpandToNormalSizeNetworked()
    {
        // Buffered, so late joiners also see the expanded box.
        photonView.SendTelegram(nameof(ExpandToNormalSize), RpcTarget.AllBuffered);
    }

    private void ExpandToNormalSize()
    {
        boxOpenAudioSource.Play();
        // The trigger is enabled and isNormalSize is set straight away, so evidence can be taken
        // in while the 0.39 scale tween is still running.
        triggerDelegateObject.gameObject.SetActive(true);
        LeanTween.scale(gameObject, desiredNormalScale, expandToNormalSizeTime).setEase(scaleType);
        isNormalSize = true;
        OpenFlaps();
    }

    private void OpenFlaps()
    {
        // Each flap starts 0.35 s after the previous one and turns for 0.7 s, so all four are open
        // at 1.75 s.
        LeanTween.rotateAroundLocal(flap4, Vector3.forward, flap4OpenRotationAdd, 0.7f);
        LeanTween.delayedCall(0.35f, () =>
        {
            LeanTween.rotateAroundLocal(flap2, Vector3.forward, flap2OpenRotationAdd, .7f);
        });
        LeanTween.delayedCall(0.7f, () =>
        {
            LeanTween.rotateAroundLocal(flap1, Vector3.right, flap1OpenRotationAdd, .7f);
        });
        LeanTween.delayedCall(1.05f, () =>
        {
            LeanTween.rotateAroundLocal(flap3, Vector3.right, flap3OpenRotationAdd, .7f);
        });
    }

    private void CloseFlaps()
    {
        // Same order and timing as OpenFlaps with negated angles. The last flap finishes at 1.75 s
        // and then triggers ResetFlapRotations.
        LeanTween.rotateAroundLocal(flap4, Vector3.forward, -flap4OpenRotationAdd, .7f);
        LeanTween.delayedCall(0.35f, () =>
        {
            LeanTween.rotateAroundLocal(flap2, Vector3.forward, -flap2OpenRotationAdd, .7f);
        });
        LeanTween.delayedCall(0.7f, () =>
        {
            LeanTween.rotateAroundLocal(flap1, Vector3.right, -flap1OpenRotationAdd, .7f);
        });
        LeanTween.delayedCall(1.05f, () =>
        {
            LeanTween.rotateAroundLocal(flap3, Vector3.right, -flap3OpenRotationAdd, .7f).setOnComplete(() =>
            {
                ResetFlapRotations();
            });
        });
    }

    private void ResetFlapRotations()
    {
        // Snaps each flap to the identity rotation after the relative closing tweens, then
        // re-enables the colliders that WrapUpBox turned off.
        flap1.transform.localRotation = Quaternion.identity;
        flap2.transform.localRotation = Quaternion.identity;
        flap3.transform.localRotation = Quaternion.identity;
        flap4.transform.localRotation = Quaternion.identity;

        foreach (Collider collider in flapColliders)
        {
            collider.enabled = true;
        }
    }

    /// <summary>
    /// Disables the flap colliders and the trigger first, so nothing more can be inserted. It
    /// shrinks every item to zero over 0.5 s and calls DeactivateAllEvidenceInside after the same
    /// delay while the flaps close.
    /// </summary>
    private void WrapUpBox()
    {
        foreach (Collider collider in flapColliders)
        {
            collider.enabled = false;
        }

        triggerDelegateObject.gameObject.SetActive(false);
        boxCloseAudioSource.Play();

        float scaleDownTime = .5f;

        foreach (ForensicsPhysicalEvidence evidence in evidenceObjsInBox)
        {
            LeanTween.scale(evidence.gameObject, Vector3.zero, scaleDownTime);
        }

        LeanTween.delayedCall(scaleDownTime, DeactivateAllEvidenceInside);

        CloseFlaps();
    }

    private void DeactivateAllEvidenceInside()
    {
        // Calls PlaceInContainer on every item added to this box, once the shrink tween has had
        // its 0.5 s.
        foreach(ForensicsPhysicalEvidence evidence in evidenceObjsInBox)
        {
            evidence.PlaceInContainer();
        }
    }

    public void LazyRegister()
    {
        // The names must match the strings passed to SendTelegram. The placement handler is
        // wrapped as Action<bool, int> to match the two arguments it is sent.
        Telegram.Register(nameof(ExpandToNormalSize), photonView, ExpandToNormalSize);
        Telegram.Register("PlaceEvidenceInBag", photonView, new System.Action<bool, int>(PlaceEvidence));
    }
}
