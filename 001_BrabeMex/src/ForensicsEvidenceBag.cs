/*
 * Handles a flat evidence bag that opens when grabbed and closes itself around one piece of
 * evidence. A grab sends an unbuffered telegram to all clients that plays the opening sound and
 * starts a blend. FixedUpdate then steps the bag's blend shapes each physics tick until the bag is
 * open, the colliders are swapped and the godray shows. After that, only the master client turns a
 * trigger contact into a buffered placement telegram. Every client then runs PlaceEvidence, which
 * scores the item, collects it, hides the godray and plays the closing blend.
 */
using Autohand;
using Photon.Pun;
using Photon.Pun.Demo.PunBasics;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;
using BrabeMex.VRLab1;

public class ForensicsEvidenceBag : MonoBehaviourPun, ILazyTelegram
{
    [Header("Refs")]
    [SerializeField] private TriggerDelegateObject triggerDelegateObject;
    [SerializeField] private Transform placeOffset;
    [SerializeField] private SkinnedMeshRenderer bagSkinnedMeshRenderer;
    [SerializeField] private BoxCollider flattenedCollider;
    [SerializeField] private BoxCollider openClosedCollider;
    /// <summary>
    /// Blend weight added per FixedUpdate. PlayOpenBagBlend and PlayCloseBagBlend force its sign,
    /// so only its magnitude matters. At 2, opening moves shape 0 from 100 down to 0 in 50 steps
    /// and finishes on the next tick.
    /// </summary>
    [SerializeField] private float bagBlendSpeed;
    public bool isInEvidenceBox {get;set;}

    private Rigidbody rb;
    [SerializeField] private ParticleSystem godrayParticle;

    [Header("Audio")]
    [SerializeField] private AudioSource grabAudioSource;
    [SerializeField] private AudioSource openAudioSource;

    public Grabbable grabComponent {get; private set;}

    private bool isBagOpen;

    private float desiredBagEndBlendProgress;
    private float bagBlendProgress;
    private bool isBlendingBagOpen;
    private bool isBlendingBagClosed;

    /// <summary>
    /// Set when the closing blend starts, which blocks any further placement into this bag.
    /// </summary>
    public bool isEvidenceInBag {get;set;}
    public ForensicsCollectionContainer collectionContainerComponent { get; private set; }

    private ForensicsPhysicalEvidence privateStachedEvidenceRef {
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

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();

        triggerDelegateObject.OnTriggerEnterEvent += PlaceObjectInBag;

        grabComponent.onGrab.AddListener(OnGrab);
        grabComponent.onRelease.AddListener(OnRelease);

        rb = GetComponent<Rigidbody>();
        collectionContainerComponent = GetComponent<ForensicsCollectionContainer>();
    }

    private void FixedUpdate()
    {
        // Opening takes precedence if both flags are set; each flag clears itself when its blend
        // reaches its target.
        if(isBlendingBagOpen)
        {
            SetOpenBagBlendShapeWeights();
        }
        else if(isBlendingBagClosed)
        {
            SetClosedBagBlendShapeWeights();
        }  
    }
    
    public void PlaceObjectInBag(Collider other)
    {
        // Accepts evidence only once the bag is fully open and still empty. Only the master client
        // sends the placement, so one contact yields one telegram.
        if(isBagOpen && !isEvidenceInBag &&
            other.attachedRigidbody && other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>() 
            && PhotonNetwork.IsMasterClient)
        {
            PlaceEvidenceNetworked(other.attachedRigidbody.gameObject.GetPhotonView().ViewID);
        }
    }

    private void PlaceEvidenceNetworked(int evidenceViewID)
    {
        // AllBuffered, so late joiners also collect the item.
        photonView.SendTelegram("PlaceEvidenceInBag", RpcTarget.AllBuffered, evidenceViewID);
    }

    /// <summary>
    /// Telegram handler run on every client. An item already marked collected is ignored entirely.
    /// </summary>
    private void PlaceEvidence(int evidenceViewID)
    {
        privateStachedEvidenceRef = PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();

        if(!privateStachedEvidenceRef.isAlreadyCollected)
        {
            // Points are given only when the bag or the evidence is being held.
            if(grabComponent.IsHeld() || privateStachedEvidenceRef.grabbable.IsHeld())
            {
                // Evidence marked special does not belong in a bag: 5 points instead of 25, and
                // containsDesiredEvidence stays false.
                if(!privateStachedEvidenceRef.isSpecialEvidence)
                {
                    LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in proper evidence container - Evidence Bag.");

                    LabReport.Instance.SessionPointsTotal += 25;
                    LabReport.Instance.AddWithTimeStamp($"|+25pts| for collecting evidence in proper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                }
                else
                {
                    LabReport.Instance.AddWithTimeStamp("Collected evidence: |" + privateStachedEvidenceRef.GetEvidenceDisplayName + "| in incorrect evidence container - Evidence Bag. Correct container was: " + privateStachedEvidenceRef.correctContainerDisplayName);

                    LabReport.Instance.SessionPointsTotal += 5;
                    LabReport.Instance.AddWithTimeStamp($"|+5pts| for collecting evidence in improper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                }
            }
            
            if (privateStachedEvidenceRef.GetComponent<Grabbable>())
            {
                Grabbable grabbableComponent = privateStachedEvidenceRef.GetComponent<Grabbable>();

                if (grabbableComponent.IsHeld())
                {
                    // Vibrates the bag's first holding hand only if someone is holding it.
                    if (grabComponent.GetHeldBy().Count > 0)
                    {
                        grabComponent.GetHeldBy()[0].PlayHapticVibration(.5f, .5f);
                    }

                    grabbableComponent.ForceHandsRelease();

                    if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                    {
                        associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                        associatedEvidenceBox.SetHighlightActive(true);
                    }
                }

                // Reached for any evidence with a Grabbable, held or not. It marks the item
                // collected and passes it to PlaceInContainer.
                privateStachedEvidenceRef.isAlreadyCollected = true;
                privateStachedEvidenceRef.PlaceInContainer();

                if (privateStachedEvidenceRef.associatedEvidenceBox != null)
                {
                    associatedEvidenceBox = privateStachedEvidenceRef.associatedEvidenceBox;
                }
                
                if(!privateStachedEvidenceRef.isSpecialEvidence)
                {
                    collectionContainerComponent.containsDesiredEvidence = true;
                }

                godrayParticle.Clear();
                godrayParticle.gameObject.SetActive(false);

                PlayCloseBagBlend();

                // The mass is set to 6 outright, not increased.
                rb.mass = 6f;
            }
        }
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Skipped while the bag is open or opening. The telegram goes to all current clients and
        // is not buffered.
        if(!isBagOpen && !isBlendingBagOpen)
        {
            photonView.SendTelegram("ActivateEvidenceBag", RpcTarget.All);
        }

        if (associatedEvidenceBox != null)
        {
            associatedEvidenceBox.SetHighlightActive(true);
        }

        // The godray plays on grab only while no evidence is stashed.
        if(privateStachedEvidenceRef == null)
        {
            godrayParticle.Play();
        }
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {
        //if nothing is still grabing the grabbable turn the highlight off
        if(associatedEvidenceBox != null && grabbable.HeldCount() == 0)
        {
            associatedEvidenceBox.SetHighlightActive(false);
        }

        godrayParticle.Clear();
        godrayParticle.Stop();
    }

    private void ActivateBag()
    {
        grabAudioSource.Play();
        PlayOpenBagBlend();
    }

    private void SetOpenBagBlendShapeWeights()
    {
        // Writes blend shape 0 while the weight counts down from 100 toward 0. At the target it
        // marks the bag open, swaps the flattened collider for the open one and shows the godray.
        if(bagBlendProgress > desiredBagEndBlendProgress)
        {
            bagSkinnedMeshRenderer.SetBlendShapeWeight(0, bagBlendProgress);
            bagBlendProgress += bagBlendSpeed;
        }
        else
        {
            bagBlendProgress = desiredBagEndBlendProgress;
            bagSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredBagEndBlendProgress);
            isBlendingBagOpen = false;
            isBagOpen = true;
            flattenedCollider.gameObject.SetActive(false);
            openClosedCollider.gameObject.SetActive(true);

            godrayParticle.gameObject.SetActive(true);

            godrayParticle.Play();
        }
    }

    private void SetClosedBagBlendShapeWeights()
    {
        // The closing blend uses blend shape 1 and counts up from 0 to 100, then stops the godray.
        if(bagBlendProgress < desiredBagEndBlendProgress)
        {
            bagSkinnedMeshRenderer.SetBlendShapeWeight(1, bagBlendProgress);
            bagBlendProgress += bagBlendSpeed;
        }
        else
        {
            bagBlendProgress = desiredBagEndBlendProgress;
            bagSkinnedMeshRenderer.SetBlendShapeWeight(1, desiredBagEndBlendProgress);
            isBlendingBagClosed = false;
            godrayParticle.Stop();
        }
    }

    private void PlayOpenBagBlend()
    {
        openAudioSource.Play();

        // Forces the step negative, so the weight decreases from 100.
        if(bagBlendSpeed > 0)
        {
            bagBlendSpeed *= -1;
        }

        desiredBagEndBlendProgress = 0;
        bagBlendProgress = 100;
        isBlendingBagOpen = true;
    }

    private void PlayCloseBagBlend()
    {
        openAudioSource.Play();

        if(bagBlendSpeed < 0)
        {
           bagBlendSpeed *= -1; 
        }

        desiredBagEndBlendProgress = 100;
        bagBlendProgress = 0;
        isBlendingBagClosed = true;
        isEvidenceInBag = true;
    }

    public void LazyRegister()
    {
        // The names must match the strings sent in OnGrab and PlaceEvidenceNetworked.
        // PlaceEvidence is wrapped as Action<int> for its single argument.
        Telegram.Register("ActivateEvidenceBag", photonView, ActivateBag);
        Telegram.Register("PlaceEvidenceInBag", photonView, new System.Action<int>(PlaceEvidence));
    }
}
