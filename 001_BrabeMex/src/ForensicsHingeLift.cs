/*
 * Animates a hinge-lift fingerprint tape on its first grab and lets it take a fingerprint from a
 * surface its trigger touches. The grab starts a blend-shape sequence that Update advances by
 * lerpSpeed each frame. In stage one the hinge opens fully while the peel tab goes halfway. In
 * stage two the tab finishes, is hidden, the rip sound and particles play and the tape trigger is
 * enabled. When that trigger meets a suitable fingerprint surface, the lift snaps to a fixed
 * offset on it and copies the print's mesh and colour. The next grab then runs stage three, which
 * closes the hinge and shows the copied print. Only local flags drive this; nothing here is sent
 * over the network.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using BrabeMex.Misc;

public class ForensicsHingeLift : MonoBehaviour, TelegramSystem.ILazyTelegram
{
    [Header("Skinned Mesh Renderers")]
    [SerializeField]
    private SkinnedMeshRenderer hingeLiftSkinnedMeshRenderer;
    [SerializeField]
    private SkinnedMeshRenderer peelTabSkinnedMeshRenderer;
    [SerializeField]
    private MeshFilter fingerprintMeshFilter;
    private MeshRenderer fingerprintMeshRenderer;

    [Header("Audio")]
    [SerializeField]
    private AudioSource ripSoundAudioSource; //ripSound
    [SerializeField]
    private AudioSource hingeLiftPeelAudioSource; // hingeLiftPeel
    [SerializeField]
    private AudioSource tapeStickAudioSource;

    [Header("Particle Systems")]
    [SerializeField]
    private ParticleSystem peeltabParticleSystem;

    [SerializeField]
    private float lerpSpeed;

    [SerializeField]
    private TriggerDelegateObject tapeTrigger;

    /// <summary>
    /// Local position and rotation applied relative to the fingerprint surface when the tape
    /// sticks; both surface branches use this same pair.
    /// </summary>
    private Vector3 sodaCanPositionOffset = new Vector3(0.4078f, 0f, -0.1028f);
    private Quaternion sodaCanRotationOffset;
    //rotation to conform to cup 

    //BLENDSHAPE SLIDER VALUES
    //==============
    private const int ZERO_BLENDSHAPE = 0;
    /// <summary>
    /// Blend-shape weights run from 0 to 100, and ZERO_BLENDSHAPE also serves as the blend-shape
    /// index in every SetBlendShapeWeight call.
    /// </summary>
    private const int HALFWAY_BLENDSHAPE = 50;
    private const int FULL_BLENDSHAPE = 100;

    /// <summary>
    /// Current weights of the two meshes, carried from frame to frame by Update.
    /// </summary>
    private float hingeLiftLerpProgress;
    private float peelTabLerpProgress;

    /// <summary>
    /// Update tests these in an if/else-if chain, stage one first, so at most one stage advances
    /// per frame.
    /// </summary>
    private bool isLerpingStageOne;
    private bool isLerpingStageTwo;
    private bool isLerpingStageThree;


    /// <summary>
    /// Once true, the trigger ignores further surfaces, so the tape takes a single print; nothing
    /// here resets it.
    /// </summary>
    private bool hasFingerprint;

    private Grabbable grabComponent;

    private bool hasEnteredStageOne;
    /// <summary>
    /// Set when a print is taken; the next grab then starts stage three, which clears it once the
    /// hinge is back at zero.
    /// </summary>
    private bool hasFingerprintAndNotClosed;

    /// <summary>
    /// Captured in Start and restored on the grab that begins stage three.
    /// </summary>
    private Vector3 startingScale;

    // DEBUG USAGE ONLY
    //================
    [NaughtyAttributes.Button("StageOne")]
    private void Test()
    {
      PlayStageOne();  
    }

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.onGrab.AddListener(OnGrab);
        grabComponent.onRelease.AddListener(OnRelease);
        grabComponent.OnBeforeGrabEvent += OnBeforeGrab;

        tapeTrigger.OnTriggerEnterEvent += OnTapeTriggerEnter;

        sodaCanRotationOffset = Quaternion.Euler(180, -171.09f, -90);

        startingScale = transform.localScale;

        fingerprintMeshRenderer = fingerprintMeshFilter.GetComponent<MeshRenderer>();
        // Gives this renderer its own new material, so the print colour copied later is set on
        // this renderer only.
        Material tempMaterial = new Material(fingerprintMeshRenderer.material);
        fingerprintMeshRenderer.material = tempMaterial;

    }

    /// <summary>
    /// Progress moves by lerpSpeed per frame, not per second, so the speed follows the frame rate;
    /// e.g. a lerpSpeed of 2 takes the hinge to 100 in 50 frames.
    /// </summary>
    private void Update()
    {
        if(isLerpingStageOne)
        {
            //hingeLiftLerp
            if (hingeLiftLerpProgress < FULL_BLENDSHAPE)
            {
                hingeLiftLerpProgress += lerpSpeed;
                hingeLiftSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, hingeLiftLerpProgress);
            }

            //peelTabLerp
            if (peelTabLerpProgress < HALFWAY_BLENDSHAPE)
            {
                peelTabLerpProgress += lerpSpeed;
                peelTabSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, peelTabLerpProgress);
            }

            // The stage ends when both weights are within 0.07 of their targets or past them.
            // Example: with lerpSpeed 3 the hinge stops at 102 and the tab at 51, both differences
            // are negative, so stage two begins. A lerpSpeed of zero or less keeps stage one
            // running.
            if(((HALFWAY_BLENDSHAPE - peelTabLerpProgress) < 0.07f) && ((FULL_BLENDSHAPE - hingeLiftLerpProgress) < 0.07f))
            {
                isLerpingStageOne = false;
                isLerpingStageTwo = true;
            }
        }
        else if(isLerpingStageTwo)
        {
            // Moves the tab from about 50 to 100; on the frame after it reaches 100, the tab is
            // hidden, the rip and particles play and the tape trigger opens for picking up a
            // print.
            if (peelTabLerpProgress < FULL_BLENDSHAPE)
            {
                peelTabLerpProgress += lerpSpeed;
                peelTabSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, peelTabLerpProgress);
            }
            else
            {
                isLerpingStageTwo = false;
                peelTabSkinnedMeshRenderer.gameObject.SetActive(false);
                ripSoundAudioSource.Play();
                peeltabParticleSystem.Play();
                tapeTrigger.gameObject.SetActive(true);
            }
        }
        else
        {
            if (isLerpingStageThree)
            {
                // Counts the hinge back down; once it is at or below zero the copied print mesh is
                // shown and stage three stops for good.
                if (hingeLiftLerpProgress > ZERO_BLENDSHAPE)
                {
                    hingeLiftLerpProgress -= lerpSpeed;
                    hingeLiftSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, hingeLiftLerpProgress);
                }
                else
                {
                    hasFingerprintAndNotClosed = false;
                    isLerpingStageThree = false;
                    fingerprintMeshFilter.gameObject.SetActive(true);
                }

            }
        }



    }

    /// <summary>
    /// Runs before each grab: a Rigidbody is added back if a stuck placement destroyed it and
    /// handed to the grabbable. Any ConfigurableJoint is removed, with Unity's Destroy taking
    /// effect at the end of the frame.
    /// </summary>
    private void OnBeforeGrab(Hand hand, Grabbable grabbable)
    {
        if(GetComponent<Rigidbody>() == null)
        {
            gameObject.AddComponent<Rigidbody>();
            grabbable.body = GetComponent<Rigidbody>();
        }

        if(GetComponent<ConfigurableJoint>())
        {
            Destroy(GetComponent<ConfigurableJoint>());
        }
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // hasEnteredStageOne is never cleared, so the opening sequence plays only on the first
        // grab.
        if(!hasEnteredStageOne && !isLerpingStageOne)
        {
            PlayStageOne();
        }

        // Needs a taken print; stage three runs once, because hasFingerprintAndNotClosed is
        // cleared when the hinge closes.
        if (hasFingerprintAndNotClosed && !isLerpingStageThree)
        {
            // Resets the local scale captured in Start, since parenting to a surface keeps the
            // world scale by changing the local one.
            transform.localScale = startingScale;
            hingeLiftPeelAudioSource.Play();
            tapeTrigger.gameObject.SetActive(true);
            isLerpingStageThree = true;
        }
    }

    private void OnRelease(Hand hand, Grabbable grabbable)
    {

    }

    /// <summary>
    /// Both meshes and progress values are reset to weight zero, so stage one always starts from
    /// the same pose.
    /// </summary>
    private void PlayStageOne()
    {
        peelTabSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, ZERO_BLENDSHAPE);
        hingeLiftSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, ZERO_BLENDSHAPE);
        hingeLiftLerpProgress = ZERO_BLENDSHAPE;
        peelTabLerpProgress = ZERO_BLENDSHAPE;
        isLerpingStageOne = true;
        hasEnteredStageOne = true;
        hingeLiftPeelAudioSource.Play();
    }


    private IEnumerator StageOneCoroutine()
    {
        while (hingeLiftLerpProgress < FULL_BLENDSHAPE)
        {
            if (peelTabLerpProgress < HALFWAY_BLENDSHAPE)
            {
                peelTabLerpProgress += lerpSpeed;
                Debug.LogError(peelTabLerpProgress);
                peelTabSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, peelTabLerpProgress);
            }

            hingeLiftLerpProgress += lerpSpeed;
            hingeLiftSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, hingeLiftLerpProgress);
        }

        yield return new WaitForSeconds(0.2f);

        while (peelTabLerpProgress < FULL_BLENDSHAPE)
        {
            peelTabLerpProgress += lerpSpeed;
            peelTabSkinnedMeshRenderer.SetBlendShapeWeight(ZERO_BLENDSHAPE, peelTabLerpProgress);
        }

        peelTabSkinnedMeshRenderer.gameObject.SetActive(false);

        ripSoundAudioSource.Play();
        peeltabParticleSystem.transform.parent = null;
        peeltabParticleSystem.Play();
    }

    /// <summary>
    /// Only the first suitable surface is used. A FingerprintPlaceSurface needs a placed print and
    /// the SodaCan tag, and the lift is parented only briefly to reach the offset. A
    /// FingerprintSurface needs a print ready for collection, and the lift stays parented there
    /// with its Rigidbody removed.
    /// </summary>
    private void OnTapeTriggerEnter(Collider other)
    {
        if(!hasFingerprint && other.gameObject.IsTaggedAs("FingerprintPlaceSurface"))
        {
            FingerprintPlaceSurface fingerprintPlaceSurface = other.GetComponent<FingerprintPlaceSurface>();

            if (fingerprintPlaceSurface.hasFingerprintPlaced)
            {
                //If it is being held, release from hands
                if (grabComponent.IsHeld())
                {
                    grabComponent.ForceHandsRelease();
                }

                if (fingerprintPlaceSurface.gameObject.IsTaggedAs("SodaCan"))
                {
                    if (grabComponent.IsHeld())
                    {
                        grabComponent.ForceHandsRelease();
                    }

                    // Setting the parent and local pose, then clearing the parent, leaves the lift
                    // at the offset pose in world space but detached from the surface.
                    transform.parent = fingerprintPlaceSurface.transform;
                    transform.localPosition = sodaCanPositionOffset;
                    transform.localRotation = sodaCanRotationOffset;

                    tapeStickAudioSource.Play();
                    hasFingerprintAndNotClosed = true;

                    transform.parent = null;
                    hasFingerprint = true;

                    // The mesh and colour come from the surface's dustableFingerprintSurface and
                    // go onto the lift's hidden print object, which stage three reveals.
                    fingerprintMeshFilter.mesh = fingerprintPlaceSurface.dustableFingerprintSurface.fingerprintObjectMeshFilter.mesh;
                    fingerprintMeshRenderer.material.color = fingerprintPlaceSurface.dustableFingerprintSurface.fingerprintObjectMeshRenderer.material.color;
                }
            }
        }
        else if(!hasFingerprint && other.gameObject.IsTaggedAs("FingerprintSurface"))
        {
            FingerprintSurface fingerprintSurface = other.GetComponent<FingerprintSurface>();
            if (fingerprintSurface.isFingerprintReadyForCollection)
            {
                //If it is being held, release from hands
                if (grabComponent.IsHeld())
                {
                    grabComponent.ForceHandsRelease();
                }

                transform.parent = fingerprintSurface.transform;
                transform.localPosition = sodaCanPositionOffset;
                transform.localRotation = sodaCanRotationOffset;

                tapeStickAudioSource.Play();
                hasFingerprintAndNotClosed = true;

                // With no Rigidbody, physics no longer moves the lift, so it stays on the surface;
                // OnBeforeGrab adds a new one when it is picked up.
                Destroy(GetComponent<Rigidbody>());

                fingerprintMeshFilter.mesh = fingerprintSurface.fingerprintObjectMeshFilter.mesh;
                fingerprintMeshRenderer.material.color = fingerprintSurface.fingerprintObjectMeshRenderer.material.color;

                hasFingerprint = true;

            }
        }
    }

    public void LazyRegister()
    {

    }
}
