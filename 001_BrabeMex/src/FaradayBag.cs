/*
 * Drives a networked evidence bag whose shape is the first blend shape on a skinned mesh: weight 0
 * when flat, 33 when open and 100 when closed around evidence. Grabbing a closed bag tells every
 * client to blend it open. While the bag is open, held evidence that has not been collected and
 * enters the trigger is released from the hand, scored on this client and announced with a
 * buffered telegram. On each client, PlaceEvidence then blends the bag shut, and FixedUpdate steps
 * the blend until the target is reached. LazyRegister must bind both telegram names.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class FaradayBag : MonoBehaviourPun, ILazyTelegram {
    [SerializeField]
    private SkinnedMeshRenderer bagSkinnedMeshRenderer;

    [Header("Trigger")]
    [SerializeField] 
    private TriggerDelegateObject triggerDelegateObject;

    [Header("Audio")]
    [SerializeField]
    private AudioSource bagGrabAudioSource;
    [SerializeField]
    private AudioSource bagOpenAudioSource;
    [SerializeField]
    private AudioSource bagCloseAudioSource;

    [Header("Colliders")]
    [SerializeField]
    private BoxCollider flattenedCollider;
    [SerializeField]
    private BoxCollider openCollider;

    private bool isBagOpen;
    private bool isBlendingBag;

    [Header("Blending")]
    [SerializeField]
    private float bagBlendSpeed;
    private float bagBlendProgress;
    private float desiredBagEndBlendProgress;
    /// <summary>
    /// Once this is true, no further evidence is accepted and PlayBagBlend does nothing, so the bag
    /// stays shut.
    /// </summary>
    private bool isEvidencePlaced;
    
    private Grabbable grabComponent;
    private Rigidbody rb;
    
    private ForensicsCollectionContainer collectionContainerComponent;
    private ForensicsEvidenceBox associatedEvidenceBox;

    // Shortened reference to collection container component.
    private ForensicsPhysicalEvidence privateStachedEvidenceRef {
        // Reads and writes go through collectionContainerComponent, which Start assigns, so this
        // property can only be used after Start.
        get {
            return this.collectionContainerComponent.stachedEvidence;
        }
        set {
            this.collectionContainerComponent.SetStachedEvidence(value);
        }
    }


    private void Start() {
        this.grabComponent = this.GetComponent<Grabbable>();
        this.grabComponent.OnGrabEvent += OnGrab;
        this.grabComponent.OnReleaseEvent += OnRelease;
        
        this.triggerDelegateObject.OnTriggerEnterEvent += OnTriggerEnterEvent;

        this.collectionContainerComponent = this.GetComponent<ForensicsCollectionContainer>();
        this.rb = this.GetComponent<Rigidbody>();
    }

    private void FixedUpdate() {
        if (this.isBlendingBag) {
            this.SetBagBlendShapeWeights();
        }
    }

    private void OnTriggerEnterEvent(Collider other) {
        // Evidence is accepted only while the bag is fully open and empty, only if it was not
        // collected before, and only if a hand holds it as it enters.
        if (this.isBagOpen && !this.isEvidencePlaced) {
            if (other.attachedRigidbody && other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>()) {
                this.privateStachedEvidenceRef = other.attachedRigidbody.GetComponent<ForensicsPhysicalEvidence>();
                if (this.privateStachedEvidenceRef.isAlreadyCollected == false) {
                    if (this.privateStachedEvidenceRef.GetComponent<Grabbable>()) {
                        var grabbable = this.privateStachedEvidenceRef.GetComponent<Grabbable>();
                        if (grabbable.IsHeld()) {
                            if (this.grabComponent.IsHeld()) {
                                this.grabComponent.GetHeldBy()[0].PlayHapticVibration(0.5f, 0.5f);
                            }
                            grabbable.ForceHandsRelease();

                            if (this.privateStachedEvidenceRef.associatedEvidenceBox != null) {
                                this.associatedEvidenceBox = this.privateStachedEvidenceRef.associatedEvidenceBox;
                                this.associatedEvidenceBox.SetHighlightActive(true);
                            }
                            
                            // AllBuffered runs PlaceEvidence on every client, this one included,
                            // and Photon keeps the call for players who join later, so their bag
                            // also ends up closed with the evidence inside.
                            this.PlaceEvidenceNetworked(this.privateStachedEvidenceRef.PhotonView.ViewID);    
                            
                            // Scoring happens only on the client whose trigger fired: +25 when the
                            // evidence carries the container's desired tag and +5 otherwise, each
                            // logged to the lab report with the new total.
                            if (this.privateStachedEvidenceRef.gameObject.IsTaggedAs(this.collectionContainerComponent.desiredEvidenceTag)) {
                                LabReport.Instance.AddWithTimeStamp($"Collected evidence: |{this.privateStachedEvidenceRef.GetEvidenceDisplayName}| in proper evidence container - Faraday Bag.");
                                LabReport.Instance.SessionPointsTotal += 25;
                                LabReport.Instance.AddWithTimeStamp($"|+25pts| for collecting evidence in proper container. Total player score: {LabReport.Instance.SessionPointsTotal}");
                                this.collectionContainerComponent.containsDesiredEvidence = true;
                            }
                            else {
                                LabReport.Instance.AddWithTimeStamp($"Collected evidence: |{this.privateStachedEvidenceRef.GetEvidenceDisplayName}| in incorrect evidence container - Faraday Bag. Correct container was: {this.privateStachedEvidenceRef.correctContainerDisplayName}");
                                LabReport.Instance.SessionPointsTotal += 5;
                                LabReport.Instance.AddWithTimeStamp($"|+5pts| for collecting evidence in improper container. Total player score: {LabReport.Instance.SessionPointsTotal}");

                            }
                        }
                    }
                }
            }
        }
    }

    private void PlaceEvidenceNetworked(int evidenceViewID) {
        this.photonView.SendTelegram("PlaceEvidenceInBag", RpcTarget.AllBuffered, evidenceViewID);
    }

    private void PlaceEvidence(int evidenceViewID) {
        // The evidence is looked up by view ID because this runs on every client, and each client
        // resolves its own copy of the object.
        this.privateStachedEvidenceRef = PhotonView.Find(evidenceViewID).GetComponent<ForensicsPhysicalEvidence>();
        this.privateStachedEvidenceRef.isAlreadyCollected = true;
        this.privateStachedEvidenceRef.PlaceInContainer();
        
        this.isEvidencePlaced = true;
        if (this.privateStachedEvidenceRef.gameObject.IsTaggedAs(this.collectionContainerComponent.desiredEvidenceTag)) {
            this.collectionContainerComponent.containsDesiredEvidence = true;
        }
        
        if (this.privateStachedEvidenceRef.associatedEvidenceBox != null) {
            this.associatedEvidenceBox = this.privateStachedEvidenceRef.associatedEvidenceBox;
        }
        
        // ForceBagClosed starts the blend at 33 and targets 100, so when the blend finishes it
        // calls OnBagCloseWithEvidenceInside.
        this.ForceBagClosed();

        this.rb.mass = 4;
    }
    
    public void PlayBagBlend() {
        // Ignored while a blend is running and after evidence is placed; otherwise the target
        // flips between 0 and 33 depending on whether the bag is open.
        if (!this.isEvidencePlaced && !this.isBlendingBag) {
            if (this.isBagOpen) {
                //Blend to closed position.
                this.desiredBagEndBlendProgress = 0;
                this.bagCloseAudioSource.Play();
            }
            else {
                // Blend to open position.
                this.desiredBagEndBlendProgress = 33;
                this.bagOpenAudioSource.Play();
            }

            this.isBlendingBag = true;
        }
    }

    private void ForceBagClosed() {
        this.bagCloseAudioSource.Play();
        
        // At speed 1 per physics step, the weight goes from 33 to 100 in about 67 steps; this
        // replaces the serialized speed from then on.
        this.bagBlendSpeed = 1;
        this.bagBlendProgress = 33;
        this.desiredBagEndBlendProgress = 100;
        this.bagCloseAudioSource.Play();

        this.isBlendingBag = true;
    }

    private void OnGrab(Hand hand, Grabbable grabbable) {
        // Only grabbing a closed, idle bag sends PlayBagGrab to all clients, which opens the bag
        // and plays the grab sound; grabbing an open bag leaves it open.
        if (!this.isBagOpen && !this.isBlendingBag) {
            this.photonView.SendTelegram("PlayBagGrab", RpcTarget.All);
        }

        if (this.associatedEvidenceBox != null) {
            this.associatedEvidenceBox.SetHighlightActive(true);
        }
    }

    private void OnRelease(Hand hand, Grabbable grabbable) {
        if (this.associatedEvidenceBox != null && grabbable.HeldCount(true) == 0) {
            this.associatedEvidenceBox.SetHighlightActive(false);
        }
    }


    private void SetBagBlendShapeWeights() {
        // Example: at progress 99 with target 100 and speed 1, the gap of 1 applies weight 99 and
        // moves progress to 100; on the next step the gap is 0, so the weight snaps to 100 and the
        // blend ends. The applied weight always lags progress by one step.
        if (Mathf.Abs(this.desiredBagEndBlendProgress - this.bagBlendProgress) > .2f) {
            this.bagSkinnedMeshRenderer.SetBlendShapeWeight(0, this.bagBlendProgress);
            this.bagBlendProgress = Mathf.MoveTowards(this.bagBlendProgress, this.desiredBagEndBlendProgress, Mathf.Abs(this.bagBlendSpeed));
        }
        else {
            this.bagBlendProgress = this.desiredBagEndBlendProgress;
            this.bagSkinnedMeshRenderer.SetBlendShapeWeight(0, this.desiredBagEndBlendProgress);
            this.isBlendingBag = false;

            // The target decides which handler runs: 33 opens the bag, 100 means evidence is
            // inside, and any other value, in practice 0, flattens it.
            if (this.desiredBagEndBlendProgress == 33) {
                this.OnBagOpen();
            }
            else if (this.desiredBagEndBlendProgress == 100) {
                this.OnBagCloseWithEvidenceInside();
            }
            else {
                this.OnBagClose();
            }
        }
    }
    
    private void OnBagOpen() {
        this.isBagOpen = true;
        this.flattenedCollider.gameObject.SetActive(false);
        this.openCollider.gameObject.SetActive(true);
    }

    private void OnBagClose() {
        this.isBagOpen = false;
        this.flattenedCollider.gameObject.SetActive(true);
        this.openCollider.gameObject.SetActive(false);
    }
    
    private void OnBagCloseWithEvidenceInside() {
        // Unlike OnBagClose, this leaves the colliders as they were while the bag was open.
        this.isBagOpen = false;
    }
    
    private void PlayBagGrab() {
        this.PlayBagBlend();
        this.bagGrabAudioSource.Play();
    }

    public void LazyRegister() {
        // These names must match the strings passed to SendTelegram; the int payload carries the
        // evidence's view ID.
        Telegram.Register("PlayBagGrab", this.photonView, PlayBagGrab);
        Telegram.Register<int>("PlaceEvidenceInBag", this.photonView, this.PlaceEvidence);
    }
}
