/*
 * Runs a grabbable evidence bag that opens and closes by animating a blend shape and holds one
 * piece of evidence, synced over the network. PlayBagBlend sets a target weight, FixedUpdate steps
 * toward it, and reaching the target swaps between the flat and open colliders. While the bag is
 * open and empty, the trigger callback catches a held evidence item or a powder sample and pulls
 * it from the player's hand. It then sends a buffered telegram, so each client runs PlaceEvidence,
 * marks the item collected and forces the bag closed at weight 100. Grabbing and releasing the bag
 * turn the highlight on the item's evidence box on and off.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;
using Autohand;
using Random = UnityEngine.Random;

/// <summary>
/// This script handles the narcotics bag used by players in the forensics lab to collect evidence and open/close
/// </summary>
public class NarcoticsBag : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// Blend shape 0 on this renderer is the bag's open amount: 0 flat, 50 open, 100 closed around
    /// evidence.
    /// </summary>
    [SerializeField] private SkinnedMeshRenderer bagSkinnedMeshRenderer;

    [Header("Trigger")] 
    [SerializeField] private TriggerDelegateObject triggerDelegateObject;

    [Header("Audio")] 
    [SerializeField] private AudioSource bagGrabAudioSource;
    [SerializeField] private AudioSource bagOpenAudioSource;
    [SerializeField] private AudioSource bagCloseAudioSource;

    [SerializeField] private AudioSource powderCollectAudioSource;

    [Header("Colliders")] 
    [SerializeField] private BoxCollider flattenedCollider;
    [SerializeField] private BoxCollider openCollider;

    /// <summary>
    /// Set only when a blend finishes, so it stays false through the whole opening animation and
    /// the trigger ignores evidence until the bag is fully open.
    /// </summary>
    private bool isBagOpen;
    /// <summary>
    /// True while FixedUpdate is stepping the blend; PlayBagBlend also ignores requests while it is
    /// set.
    /// </summary>
    private bool isBlendingBag;
    /// <summary>
    /// Never reset once PlaceEvidence sets it, so the bag takes one item and PlayBagBlend can no
    /// longer open it.
    /// </summary>
    private bool isEvidencePlaced;
    
    /// <summary>
    /// Amount added to or taken from the blend weight each fixed step; ForceBagClosed overwrites it
    /// with 1.
    /// </summary>
    [Header("Blending")] [SerializeField] private float bagBlendSpeed;
    private float bagBlendProgress;

    /// <summary>
    /// SetBagBlendShapeWeights picks the finishing callback from this value: 50 opens, 100 closes
    /// with evidence, anything else closes empty.
    /// </summary>
    private float desiredBagEndBlendProgress;
    
    private Autohand.Grabbable grabComponent;
    private Rigidbody rb;
    private ForensicsCollectionContainer collectionContainerComponent;

    /// <summary>
    /// Reads and writes go through the ForensicsCollectionContainer on this object, so assigning
    /// here changes what the container reports as stached, even before placement is sent.
    /// </summary>
    private ForensicsPhysicalEvidence privateStachedEvidenceRef
    {
        get => collectionContainerComponent.stachedEvidence;
        set => collectionContainerComponent.SetStachedEvidence(value);
    }

    private ForensicsEvidenceBox associatedEvidenceBox;

    /// <summary>
    /// Returns false when the item has no grabbable reference.
    /// </summary>
    private bool IsStachedEvidenceHeld()
    {
        return privateStachedEvidenceRef.grabbable != null && privateStachedEvidenceRef.grabbable.IsHeld();
    }
 
    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;
        triggerDelegateObject.OnTriggerEnterEvent += OnTriggerEnterEvent;
        collectionContainerComponent = GetComponent<ForensicsCollectionContainer>();
        rb = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        // Blending runs per fixed step, so its length depends on the fixed timestep: a speed of 5
        // takes a closed bag from 0 to 50 in 10 steps.
        if (isBlendingBag)
        {
            SetBagBlendShapeWeights();
        }
    }

    private void OnTriggerEnterEvent(Collider other)
    {
        // Only an open bag with nothing placed in it reacts; a closed, opening or filled bag
        // ignores anything entering the trigger.
        if (isBagOpen && !isEvidencePlaced)
        {
            // Evidence is found through the entering collider's rigidbody, so a child collider of
            // the item still counts.
            if (other.attachedRigidbody && other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>())
            {
                privateStachedEvidenceRef = other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>();

                // Items already marked collected by a placement are skipped.
                if (!privateStachedEvidenceRef.isAlreadyCollected)
                {
                    //if is correct evidence
                    if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
                    {
                        // The CORRECT and INCORRECT report lines are written only when this bag
                        // and the item are both held, on the client where the trigger fired.
                        if (grabComponent.IsHeld() && IsStachedEvidenceHeld())
                        {
                            LabReport.Instance.AddWithTimeStamp("Player collected evidence in CORRECT container: " +
                                                                privateStachedEvidenceRef.name + " in " +
                                                                this.gameObject.name);
                        }

                        
                    }
                    else
                    {
                        if (grabComponent.IsHeld() && IsStachedEvidenceHeld())
                        {
                            LabReport.Instance.AddWithTimeStamp("Player collected evidence in INCORRECT container: " +
                                                                privateStachedEvidenceRef.name + " in " +
                                                                this.gameObject.name);
                        }
                        
                    }

                    //Make sure when setting as stache, not already holding it
                    if (privateStachedEvidenceRef.GetComponent<Grabbable>())
                    {
                        Grabbable evidenceGrabbable = privateStachedEvidenceRef.GetComponent<Grabbable>();

                        // Placement happens only for an item still in a hand; an unheld item
                        // entering the bag only sets the stached reference.
                        if (evidenceGrabbable.IsHeld())
                        {
                            if (grabComponent.IsHeld())
                            {
                                // Haptic feedback goes only to the first hand in the bag's holder
                                // list.
                                grabComponent.GetHeldBy()[0].PlayHapticVibration(0.5f, 0.5f);
                            }
                           
                            

                            // Hands are released on this client only; other clients learn of the
                            // placement through the telegram.
                            evidenceGrabbable.ForceHandsRelease();

                            if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                            {
                                associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                                associatedEvidenceBox.SetHighlightActive(true);
                            }
                            
                            PlaceEvidenceNetworked(privateStachedEvidenceRef.PhotonView.ViewID);
                        }
                    }
                }
            } else if (other.gameObject.IsTaggedAs("PowderSample"))
            {
                // Powder samples are found on the collider itself, not its rigidbody, and only the
                // bag needs to be held for them to be placed.
                privateStachedEvidenceRef = other.GetComponent<ForensicsPhysicalEvidence>();

                if (grabComponent.IsHeld())
                {
                    if (grabComponent.IsHeld())
                    {
                        grabComponent.GetHeldBy()[0].PlayHapticVibration(0.5f, 0.5f);
                    }

                    if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                    {
                        associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                        associatedEvidenceBox.SetHighlightActive(true);
                    }
                  
                    
                    // The collect sound plays only on this client, and containsDesiredEvidence is
                    // set here as well as in PlaceEvidence.
                    powderCollectAudioSource.Play();
                    PlaceEvidenceNetworked(privateStachedEvidenceRef.PhotonView.ViewID);
                    if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
                        collectionContainerComponent.containsDesiredEvidence = true;
                }
            }
        }
    }

    private void PlaceEvidenceNetworked(int evidenceViewID)
    {
        // Buffered delivery means clients joining later also replay the placement and see the bag
        // closed with the item inside.
        this.photonView.SendTelegram("PlaceEvidenceInBag", RpcTarget.AllBuffered, evidenceViewID);
    }

    //Have to have int because photonview id passed over network
    private void PlaceEvidence(int evidenceViewID)
    {
        // Each receiving client resolves the sent ID to its own copy of the item.
        privateStachedEvidenceRef =
            PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();
        // Marking the item collected stops the same item from being placed again when it enters a
        // bag trigger.
        privateStachedEvidenceRef.isAlreadyCollected = true;

        if (privateStachedEvidenceRef.gameObject.IsTaggedAs(collectionContainerComponent.desiredEvidenceTag))
        {
            collectionContainerComponent.containsDesiredEvidence = true;
        }


        // Setting this before closing keeps PlayBagBlend from reopening the bag afterwards.
        isEvidencePlaced = true;
        privateStachedEvidenceRef.PlaceInContainer();

        if (privateStachedEvidenceRef.associatedEvidenceBox != null)
        {
            associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
        }

        // The blend is driven to 100, so it ends in OnBagCloseWithEvidenceInside rather than
        // OnBagClose.
        ForceBagClosed();
        rb.mass = 2;
    }

    public void PlayBagBlend()
    {
        // Requests while a blend runs or after evidence is placed are dropped, so repeated calls
        // can't reverse a blend midway.
        if (!isEvidencePlaced && !isBlendingBag)
        {
            //if open
            if (isBagOpen)
            {
                // From open the target is 0 (flat); from closed it is 50 (open). At a speed of 5,
                // either takes 10 fixed steps.
                desiredBagEndBlendProgress = 0;
                bagCloseAudioSource.Play();
            }
            else
            {
                desiredBagEndBlendProgress = 50;
                bagOpenAudioSource.Play();
            }

            isBlendingBag = true;
        }
    }

    private void ForceBagClosed()
    {
        bagCloseAudioSource.Play();

        // The blend restarts at 50 whatever the current weight and moves 1 per step, so reaching
        // 100 takes 50 fixed steps.
        bagBlendSpeed = 1;
        bagBlendProgress = 50;

        desiredBagEndBlendProgress = 100;
        bagCloseAudioSource.Play();
        isBlendingBag = true;
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        //Only play grab sound if it wasn't held that way before, but was put down open
        if (!isBagOpen && !isBlendingBag)
        {
            // The grab sound goes to all clients only when the bag is closed and idle; grabbing an
            // open or blending bag stays silent.
            this.photonView.SendTelegram("PlayBagGrabSound", RpcTarget.All);
        }
        
        
        // Grabbing turns the highlight back on for the box remembered from the last evidence
        // handled.
        if (associatedEvidenceBox != null)
        {
            associatedEvidenceBox.SetHighlightActive(true);
        }
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {
        if (associatedEvidenceBox != null)
        {
            // With two hands on the bag, releasing one keeps the highlight; it turns off only when
            // no hand remains.
            if (grabbable.HeldCount() == 0)
            {
                associatedEvidenceBox.SetHighlightActive(false);
            } 
        }
    }

    /// <summary>
    /// Blends the blendshape weights of the bag to open or close it
    /// </summary>
    private void SetBagBlendShapeWeights()
    {
        // The weight is written before stepping, so the mesh trails by one step. Example: target
        // 50, speed 5, progress 45 writes 45 and moves to 50; the next step finds a difference of
        // 0, writes 50 exactly and calls OnBagOpen.
        if (Mathf.Abs(desiredBagEndBlendProgress - bagBlendProgress) > 0.1f)
        {
            bagSkinnedMeshRenderer.SetBlendShapeWeight(0, bagBlendProgress);
            bagBlendProgress = Mathf.MoveTowards(bagBlendProgress, desiredBagEndBlendProgress, Mathf.Abs(bagBlendSpeed));
        }
        else
        {
            bagBlendProgress = desiredBagEndBlendProgress;
            bagSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredBagEndBlendProgress);
            isBlendingBag = false;

            // The == tests match because bagBlendProgress was just set to the target, which is
            // only ever assigned 0, 50 or 100.
            if (desiredBagEndBlendProgress == 50)
            {
                OnBagOpen();
            }
            else if (desiredBagEndBlendProgress == 100)
            {
                OnBagCloseWithEvidenceInside();
            }
            else
            {
                OnBagClose();
            }
        }
    }

    private void OnBagOpen()
    {
        isBagOpen = true;
        flattenedCollider.gameObject.SetActive(false);
        openCollider.gameObject.SetActive(true);
    }

    private void OnBagClose()
    {
        isBagOpen = false;
        flattenedCollider.gameObject.SetActive(true);
        openCollider.gameObject.SetActive(false);
    }

    private void OnBagCloseWithEvidenceInside()
    {
        // Leaves both collider objects as they were, so whichever was active when the evidence was
        // placed stays active.
        isBagOpen = false;
    }

    #region NETWORKING

    private void PlayBagGrabSound()
    {
        bagGrabAudioSource.Play();
    }

    public void LazyRegister()
    {
        // These names must match the strings passed to SendTelegram; PlaceEvidenceInBag carries
        // the evidence view ID as its int argument.
        Telegram.Register("PlayBagGrabSound", this.photonView, PlayBagGrabSound);
        Telegram.Register<int>("PlaceEvidenceInBag", this.photonView, PlaceEvidence);
    }

    #endregion

}
