/*
 * Turns a shrunken box into a working evidence container and puts a held piece of physical
 * evidence into it, keeping all clients in step through named telegrams. A grab while the box is
 * small sends ExpandToNormalSize to all clients, which grows the box and switches on its trigger.
 * Held evidence entering that trigger is scored in the LabReport, pulled from the hand and passed
 * by Photon view ID to PlaceEvidence on all clients. The stached evidence lives in the sibling
 * ForensicsCollectionContainer, and isNormalSize and isEvidencePlaced gate the trigger.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class ForensicsGunBox : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private LeanTweenType scaleType;

    [Header("Trigger")]
    [SerializeField]
    private TriggerDelegateObject triggerDelegateObject;

    [Header("Audio")]
    [SerializeField]
    private AudioSource boxOpenAudioSource;
    [SerializeField]
    private AudioSource boxCloseAudioSource;
    [SerializeField]
    private AudioSource zipAudioSource;
    [SerializeField]
    private GameObject lid;
    [SerializeField]
    private GameObject gunPlaceholder;

    private Grabbable grabComponent;
    /// <summary>
    /// Set only by ExpandToNormalSize; the trigger ignores evidence while it is false.
    /// </summary>
    private bool isNormalSize;
    /// <summary>
    /// Set by PlaceEvidence and never cleared here, so once a placement has run the trigger accepts
    /// no further evidence.
    /// </summary>
    private bool isEvidencePlaced;
    private Rigidbody rb;
    private ForensicsCollectionContainer collectionContainerComponent;
    /// <summary>
    /// Taken from the evidence's associatedEvidenceBox; grabbing the box turns its highlight on,
    /// and releasing it turns the highlight off.
    /// </summary>
    private ForensicsEvidenceBox associatedEvidenceBox;

    /// <summary>
    /// Seconds the LeanTween scale-up in ExpandToNormalSize takes.
    /// </summary>
    [SerializeField]
    private float lerpTime = 2f;

    // DEBUG USAGE ONLY
    //================
    [NaughtyAttributes.Button]   
    private void Expand()
    {
        ExpandToNormalSize();
    }

    // ACCESSORS
    //==========
    private ForensicsPhysicalEvidence PrivateStachedEvidenceRef
    {
        // Reads and writes go straight to the ForensicsCollectionContainer, so this box keeps no
        // copy of its own and the container must be fetched in Start before any use.
        get
        {
            return collectionContainerComponent.stachedEvidence;
        }
        set
        {
            collectionContainerComponent.SetStachedEvidence(value);
        }
    }

    //METHODS
    //=======
    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;

        collectionContainerComponent = GetComponent<ForensicsCollectionContainer>();
        // The trigger starts inactive and only ExpandToNormalSize switches it on, so nothing can
        // be stached before the box has grown.
        triggerDelegateObject.OnTriggerEnterEvent += OnTriggerEnterEvent;
        triggerDelegateObject.gameObject.SetActive(false);

        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Points are added only on a client where both the box and the evidence are held at that
    /// moment. Placement needs only the evidence to be held, and it goes through the network so
    /// every client runs PlaceEvidence.
    /// </summary>
    private void OnTriggerEnterEvent(Collider other)
    {
        //Attempt to stach object
        if (isNormalSize && !isEvidencePlaced && other.attachedRigidbody && other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>())
        {
            // The container's reference is replaced on every qualifying entry, before the
            // collected and held checks below, even when nothing ends up placed.
            PrivateStachedEvidenceRef = other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>();
            //If object is not collected yet
            if (PrivateStachedEvidenceRef.isAlreadyCollected == false)
            {
                //Check if container contains the desired evidence. If so, set flag.
                if (PrivateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
                {
                    // A tag match scores 25 points and a mismatch 5; each report line then shows
                    // the new total, e.g. a total of 40 becomes 65 for a match.
                    collectionContainerComponent.containsDesiredEvidence = true;

                    //If being held, add to report
                    if (grabComponent.IsHeld() && IsStachedEvidenceHeld())
                    {
                        LabReport.Instance.AddWithTimeStamp($"Collected evidence: |{PrivateStachedEvidenceRef.GetEvidenceDisplayName}| in proper evidence container - Handgun Box.");

                        //Add score and add score to report.
                        LabReport.Instance.SessionPointsTotal += 25;
                        LabReport.Instance.AddWithTimeStamp($"|+25pts| for collecting evidence in proper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                    }
                }
                else
                {
                    collectionContainerComponent.containsDesiredEvidence = false;

                    if (grabComponent.IsHeld() && IsStachedEvidenceHeld())
                    {
                        LabReport.Instance.AddWithTimeStamp($"Collected evidence: |{PrivateStachedEvidenceRef.GetEvidenceDisplayName}| in incorrect evidence container - Handgun Box. Correct container was: {PrivateStachedEvidenceRef.correctContainerDisplayName}");

                        //Add score and add score to report.
                        LabReport.Instance.SessionPointsTotal += 5;
                        LabReport.Instance.AddWithTimeStamp($"|+5pts| for collecting evidence in improper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                    }
                }

                if (PrivateStachedEvidenceRef.GetComponent<Grabbable>())
                {
                    Grabbable stachedObjectGrabable = PrivateStachedEvidenceRef.GetComponent<Grabbable>();
                    //If object is being held.
                    if (stachedObjectGrabable.IsHeld())
                    {
                        //If box is being held, give a quick buzz to let player know they are holding the correct
                        if (grabComponent.IsHeld()) 
                        {
                            // Vibrates only the first hand in the GetHeldBy list.
                            grabComponent.GetHeldBy()[0].PlayHapticVibration(0.5f, 0.5f);
                        }

                        //Force release from hands
                        stachedObjectGrabable.ForceHandsRelease();

                        if (PrivateStachedEvidenceRef.associatedEvidenceBox != null)
                        {
                            associatedEvidenceBox = PrivateStachedEvidenceRef.associatedEvidenceBox;
                            associatedEvidenceBox.SetHighlightActive(true);
                        }

                        // Sends the locally computed tag result together with the view ID; each
                        // receiver recomputes containsDesiredEvidence from the tag in
                        // PlaceEvidence anyway.
                        PlaceEvidenceNetworked(collectionContainerComponent.containsDesiredEvidence, PrivateStachedEvidenceRef.PhotonView.ViewID);
                    }
                }
            }
        }
    }

    private void PlaceEvidenceNetworked(bool hasGun, int evidenceViewID)
    {
        // The name string must equal the one registered in LazyRegister; RpcTarget.AllBuffered is
        // Photon's target for all clients, including those who join later.
        photonView.SendTelegram("PlaceEvidenceInBag", RpcTarget.AllBuffered, hasGun, evidenceViewID);
    }

    private bool IsStachedEvidenceHeld()
    {
        // False when the evidence has no grabbable, so such evidence never earns points.
        return PrivateStachedEvidenceRef.grabbable != null && PrivateStachedEvidenceRef.grabbable.IsHeld();
    }

    /// <summary>
    /// Runs on each client from the telegram and resolves the evidence through PhotonView.Find, so
    /// that view ID must exist there. hasGun picks what closes the box: the gun placeholder with a
    /// zip sound, or the lid.
    /// </summary>
    private void PlaceEvidence(bool hasGun, int evidenceViewID)
    {
        //Check collected flag for object
        PrivateStachedEvidenceRef = PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();
        PrivateStachedEvidenceRef.isAlreadyCollected = true;

        if (hasGun)
        {
            gunPlaceholder.SetActive(true);
            zipAudioSource.Play();
        }
        else
        {
            lid.SetActive(true);
        }

        collectionContainerComponent.containsDesiredEvidence =
            PrivateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag);

        boxCloseAudioSource.Play();

        //set flag to true
        isEvidencePlaced = true;

        //Call PlaceInContainer() on forensics evidence
        PrivateStachedEvidenceRef.PlaceInContainer();

        //Store matched up highlightable container
        if (PrivateStachedEvidenceRef.associatedEvidenceBox != null)
        {
            associatedEvidenceBox = PrivateStachedEvidenceRef.associatedEvidenceBox;
        }

        rb.mass = 5;
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Only grabs made while the box is still small send the expand telegram; once
        // ExpandToNormalSize has run, isNormalSize stops further sends.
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
        if (associatedEvidenceBox != null)
        {
            // The highlight stays on while any holder remains and is cleared only when
            // HeldCount(true, true, true) returns zero.
            if (grabbable.HeldCount(true, true, true) == 0)
            {
                associatedEvidenceBox.SetHighlightActive(false);
            }
        }
    }

    ////NETWORKED METHODS 
    ////================
    private void ExpandToNormalSizeNetworked()
    {
        // Buffered, so clients joining later also run ExpandToNormalSize and see the box at full
        // size.
        photonView.SendTelegram(nameof(ExpandToNormalSize), RpcTarget.AllBuffered);
    }

    ////NON-PN METHODS
    ////==============
    private void ExpandToNormalSize()
    {
        boxOpenAudioSource.Play();
        triggerDelegateObject.gameObject.SetActive(true);
        lid.SetActive(false);
        // Tweens from the placed scale to a scale of one over lerpTime seconds, eased by
        // scaleType.
        LeanTween.scale(gameObject, Vector3.one, lerpTime).setEase(scaleType);
        isNormalSize = true;
    }

    /// <summary>
    /// Binds both telegram names to this photonView so incoming telegrams reach ExpandToNormalSize
    /// and PlaceEvidence.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register(nameof(ExpandToNormalSize), photonView, ExpandToNormalSize);
        // The explicit Action<bool, int> fixes the parameter types that PlaceEvidenceNetworked
        // sends: the hasGun flag and the evidence's view ID.
        Telegram.Register("PlaceEvidenceInBag", photonView, new System.Action<bool, int>(PlaceEvidence));
    }
}
