/*
 * Drives a networked drug-test bag through a fixed sequence. Grabbing it while closed opens it by
 * blend shape. While open, it takes powder evidence by trigger or a pill through its place point.
 * Either closes it and fixes the result color. A squeeze after closing breaks the tubes on all
 * clients, raises the fluid and starts shake detection. Enough shaking logs the test in the
 * LabReport and tells all clients to fade the fluid from white to the drug's color. A recognised
 * drug tags the bag positive and adds physical evidence once the fade ends.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Events;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;

public class UniversalReagentSystem : MonoBehaviourPun, ILazyTelegram
{
    [Header("Child References")]
    [SerializeField] private SkinnedMeshRenderer bagSkinnedMeshRenderer;
    [SerializeField] private SkinnedMeshRenderer fluidSkinnedMeshRenderer;
    [SerializeField] private GameObject powderInBag;
    [SerializeField] private GameObject tubesInsideBag;
    [SerializeField] private PlacePoint placePoint;
    [SerializeField] private ParticleSystem fluidFinishParticles;
    [SerializeField] private Rigidbody rigidBody;
    [Header("PlacePoint Offsets")]
    [SerializeField] private Transform pillPlaceTransform;
    /// <summary>
    /// Supplies grab and squeeze events; the squeeze listener is attached only when the bag
    /// finishes closing.
    /// </summary>
    private Grabbable grabComponent;

    [Header("Audio")]
    [SerializeField] private AudioSource bagGrabAudioSource;
    [SerializeField] private AudioSource bagOpenAudioSource;
    [SerializeField] private AudioSource bagCloseAudioSource;
    [SerializeField] private AudioSource glassBreakAudio;
    [SerializeField] private AudioSource fluidFinishAudio;
    [SerializeField] private AudioSource powderPourAudio;

    [Header("Colors")]
    [SerializeField] private Color heroinEvidenceFluidColor;
    [SerializeField] private Color cocaineEvidenceFluidColor;
    [SerializeField] private Color fentynlEvidenceFluidColor;
    [SerializeField] private Color methEvidenceFluidColor;
    /// <summary>
    /// Target color for the fluid fade; white when the drug type is not recognised.
    /// </summary>
    private Color currentSetFluidColor;
    private Color newSetColor;
    private bool isBagOpen = false;
    private bool isBlendingBag = false;
    private bool isBlendingFluidSize = false;

    [Header("Blending")]
    [SerializeField] private float bagBlendSpeed;
    /// <summary>
    /// Blend shape weight in the range 0 to 100: 0 is closed, 100 is open.
    /// </summary>
    private float bagBlendProgress = 0;
    private float desiredBagEndBlendProgress;
    [SerializeField] private float fluidBlendSpeed;
    /// <summary>
    /// Fluid weight starts at 100 and counts down to desiredFluidEndBlendProgress, which stays 0.
    /// </summary>
    private float fluidBlendProgress = 100f;
    private float desiredFluidEndBlendProgress;
    [SerializeField] private float colorLerpRate;
    private bool isLerpingColor;
    /// <summary>
    /// Fade position from white (0) to the target color (1), advanced by colorLerpRate each frame.
    /// </summary>
    private float lerpAlpha = 0;
    private Vector3 rbForceVector;
    private float rbCurrentForce = 0;
    /// <summary>
    /// Only the x scale of the powder shrinks while the fluid rises.
    /// </summary>
    private float powderSizeProgress = 1f;
    private Vector3 powderSizeVector = new Vector3(1,1,1);
    [SerializeField] private float powderBlendSpeed;
    /// <summary>
    /// Grows by 0.01 per physics step above the force threshold and never decays, so the steps need
    /// not be consecutive.
    /// </summary>
    private float timeShaken = 0;

    private Material fluidMaterial;
    private Material powderInBagMaterial;
    [SerializeField] private float requiredShakeForce;

    private bool isEvidencePlaced = false;
    private bool isListeningForShake = false;
    private bool hasDrugEvidence = false;

    // Most recently placed drug evidence, reported to the LabReport when the shake completes.
    private ForensicDrugEvidence placedEvidence;

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.onGrab.AddListener(OnGrab);

        // Replaces the serialized reference with this object's own Rigidbody, which the shake
        // check reads.
        rigidBody = GetComponent<Rigidbody>();

        placePoint.OnPlace.AddListener(OnPlaceEvidence);
        // The place point is hidden until the bag finishes opening.
        placePoint.gameObject.SetActive(false);
        
        // Renderer.material returns a per-renderer instance, so the color fade affects only this
        // bag.
        fluidMaterial = fluidSkinnedMeshRenderer.material;
        powderInBagMaterial = powderInBag.GetComponent<MeshRenderer>().material;
    }

    public void LazyRegister()
    {
        // Handlers must be registered under the same names SendTelegram uses.
        Telegram.Register("BreakTubes", photonView, BreakTubes);
        Telegram.Register("FinishShake", photonView, FinishShake);
        Telegram.Register("PlayBagGrab", photonView, PlayBagGrab);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isBagOpen && other.gameObject.IsTaggedAs("Powder"))
        {
            ForensicDrugEvidence fde = other.GetComponent<ForensicDrugEvidence>();
            // Also sets hasDrugEvidence as a side effect, so it must run before the check below.
            currentSetFluidColor = DetermineFluidColorBasedOnDrugType(fde);
            placedEvidence = fde;

            if (hasDrugEvidence)
            {
                gameObject.AddComponent<Tags>().AddTag("URSPositive");
            }

            // Remove Evidence from the world and place it in the bag
            fde.gameObject.SetActive(false);
            powderInBag.SetActive(true);

            // Set State
            isEvidencePlaced = true;

            // Starts the close; reaching 0 calls OnBagClose, which enables the squeeze that breaks
            // the tubes.
            desiredBagEndBlendProgress = 0f;
            bagCloseAudioSource.Play();
            powderPourAudio.Play();

            isBlendingBag = true;
        }
    }

    private void Update()
    {
        if (isBlendingBag)
        {
            SetBagBlendShapeWeights();
        }
        if(isBlendingFluidSize)
        {
            PlayFluidRiseBlend();
        }
        if(isLerpingColor)
        {
            PlayFluidColorLerp();
        }
    }

    private void FixedUpdate()
    {
        if (isListeningForShake)
        {
            // Estimates force as momentum per step, m·v/dt: mass 1, speed 0.5 and dt 0.02 give 25.
            // Counting 0.01 per qualifying step, passing 1 takes just over 100 steps, about 2
            // seconds at a 0.02 step.
            rbForceVector = rigidBody.linearVelocity * rigidBody.mass / Time.fixedDeltaTime;
            rbCurrentForce = rbForceVector.magnitude;

            if (rbCurrentForce > requiredShakeForce)
            {
                timeShaken += 0.01f;
            }

            if (timeShaken > 1f)
            {
                isListeningForShake = false;
                FinishShakeNetworked();
            }
        }
    }

    private void FinishShakeNetworked()
    {
        // Scoring happens only on the client running this and only when evidence was recorded; the
        // telegram below is sent either way.
        if (placedEvidence)
        {
            LabReport.Instance.AddWithTimeStamp("Completed drug test with the Universal Reagent Kit. Type of drug tested -  " + placedEvidence.drugType);
            LabReport.Instance.SessionPointsTotal += 30;
            LabReport.Instance.AddWithTimeStamp($"|+30 pts for completing drug test. Total player score: {LabReport.Instance.SessionPointsTotal}");
        }

        // Every client starts the color fade and stops listening.
        photonView.SendTelegram("FinishShake", RpcTarget.All);
    }

    private void FinishShake()
    {
        isLerpingColor = true;
        isListeningForShake = false;
    }

    #region Bag methods
    
    public void PlayBagBlend()
    {
        // Once evidence is in, the bag stays shut, and a grab while a blend runs is ignored, so
        // the target cannot change mid-blend.
        if (!isEvidencePlaced && !isBlendingBag)
        {
            // Toggles the direction: open closes and closed opens.
            if (isBagOpen)
            {
                desiredBagEndBlendProgress = 0f;
                bagCloseAudioSource.Play();
            }
            else
            {
                desiredBagEndBlendProgress = 100f;
                bagOpenAudioSource.Play();
            }

            isBlendingBag = true;
        }
    }

    private void SetBagBlendShapeWeights()
    {
        // Steps toward the target by a fixed amount each frame, without passing it, and snaps
        // within 0.1. A zero speed never gets there.
        if(Mathf.Abs(desiredBagEndBlendProgress - bagBlendProgress) > 0.1)
        {
            // The weight is written before stepping, so each frame shows the previous value; the
            // exact target is written when the blend settles.
            bagSkinnedMeshRenderer.SetBlendShapeWeight(0, bagBlendProgress);
            bagBlendProgress = Mathf.MoveTowards(bagBlendProgress, desiredBagEndBlendProgress, Mathf.Abs(bagBlendSpeed));
        }
        else
        {
            bagBlendProgress = desiredBagEndBlendProgress;
            bagSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredBagEndBlendProgress);
            isBlendingBag = false;

            // Only a target of 100 counts as open; any other settled target counts as closed.
            if(desiredBagEndBlendProgress == 100f)
            {
                OnBagOpen();
            }
            else
            {
                OnBagClose();
            }
        }
    }

    private void OnPlaceEvidence(PlacePoint placePoint, Grabbable grabbable)
    {
        // Only tagged pills are accepted here; other items placed are ignored by this handler.
        if (grabbable.gameObject.IsTaggedAs("Pill"))
        {
            currentSetFluidColor = fentynlEvidenceFluidColor;
            // The pill tests positive as fentanyl, reported like a powder when the shake completes.
            placedEvidence = grabbable.GetComponent<ForensicDrugEvidence>();
            hasDrugEvidence = true;
            gameObject.AddComponent<Tags>().AddTag("URSPositive");
            isEvidencePlaced = true;

            // Snaps the pill to the fixed pose inside the bag.
            grabbable.gameObject.transform.position = pillPlaceTransform.position;
            grabbable.gameObject.transform.rotation = pillPlaceTransform.rotation;

            desiredBagEndBlendProgress = 0f;
            bagOpenAudioSource.Play();

            isBlendingBag = true;
        }
    }

    #endregion

    #region Shake methods

    /// <summary>
    /// Squeeze handler; both parameters are unused and only the telegram is sent.
    /// </summary>
    private void BreakTubesNetworked(Hand hand, Grabbable grabbable)
    {
        photonView.SendTelegram("BreakTubes", RpcTarget.All);
    }

    private void BreakTubes()
    {
        // Ignored until evidence is in, so squeezing an empty closed bag does nothing.
        if (isEvidencePlaced)
        {
            glassBreakAudio.Play();

            tubesInsideBag.SetActive(false);
            // Removed after the first break so later squeezes send no more telegrams.
            grabComponent.onSqueeze.RemoveListener(BreakTubesNetworked);

            fluidSkinnedMeshRenderer.gameObject.SetActive(true);
            isBlendingFluidSize = true;

            // Starts FixedUpdate's force counting on every client.
            isListeningForShake = true;
        }

    }

    #endregion

    private void OnBagOpen()
    {
        isBagOpen = true;
        placePoint.gameObject.SetActive(true);
    }

    private void OnBagClose()
    {
        isBagOpen = false;
        placePoint.gameObject.SetActive(false);
        grabComponent.onSqueeze.AddListener(BreakTubesNetworked);
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // Grabbing only opens a closed, idle bag; an open bag is not closed by a grab.
        if (!isBagOpen && !isBlendingBag)
        {
            photonView.SendTelegram("PlayBagGrab", RpcTarget.All);
        }
    }

    private void PlayBagGrab()
    {
        PlayBagBlend();
        bagGrabAudioSource.Play();
    }

    private void PlayFluidRiseBlend()
    {
        // Each frame lowers the fluid weight by fluidBlendSpeed and shrinks the powder until its
        // scale falls to about 0.01. Once the weight reaches 0 or below, it snaps to the end value
        // and hides the powder with a zero scale.
        if (fluidBlendProgress > 0)
        {
            if (powderSizeProgress > 0.01f)
            {
                powderSizeProgress -= powderBlendSpeed;
                powderSizeVector.x = powderSizeProgress;
            }
            powderInBag.transform.localScale = powderSizeVector;
            fluidSkinnedMeshRenderer.SetBlendShapeWeight(0, fluidBlendProgress);
            fluidBlendProgress -= fluidBlendSpeed;
        }
        else
        {
            fluidBlendProgress = desiredFluidEndBlendProgress;
            fluidSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredFluidEndBlendProgress);
            isBlendingFluidSize = false;
            powderInBag.transform.localScale = Vector3.zero;
        }
    }

    private void PlayFluidColorLerp()
    {
        // With a rate of 0.02 the fade takes about 51 frames; Color.Lerp clamps the last step to
        // the target color.
        if (lerpAlpha <= 1f)
        {
            lerpAlpha += colorLerpRate;
            newSetColor = Color.Lerp(Color.white, currentSetFluidColor, lerpAlpha);
            //Set Color
            powderInBagMaterial.color = newSetColor;
            fluidMaterial.color = newSetColor;
        }
        else
        {
            fluidFinishAudio.Play();
            isLerpingColor = false;

            // Physical evidence is added only for a recognised drug; white results end with just
            // the sound.
            if (hasDrugEvidence)
            {
                gameObject.AddComponent<ForensicsPhysicalEvidence>().Init();
            }
        }
    }

    private Color DetermineFluidColorBasedOnDrugType(ForensicDrugEvidence evidence)
    {
        // Assumed positive first, then cleared in the final branch for any unlisted drug type,
        // which returns white.
        hasDrugEvidence = true;

        if (evidence.drugType == ForensicDrugEvidenceType.Fentanyl)
        {
            return fentynlEvidenceFluidColor;
        }
        else if (evidence.drugType == ForensicDrugEvidenceType.Heroin)
        {
            return heroinEvidenceFluidColor;
        }
        else if (evidence.drugType == ForensicDrugEvidenceType.Cocaine)
        {
            return cocaineEvidenceFluidColor;
        }
        else if (evidence.drugType == ForensicDrugEvidenceType.Meth)
        {
            return methEvidenceFluidColor;
        }
        else
        {
            hasDrugEvidence = false;
        }

        return Color.white;
    }
}
