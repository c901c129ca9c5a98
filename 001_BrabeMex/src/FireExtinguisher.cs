using Autohand;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grabbable extinguisher that sprays only after its pin is pulled and the handle is squeezed,
/// timing spray and sweep against the fire it is hitting.
/// </summary>
public class FireExtinguisher : MonoBehaviour
{
    public ExtinguisherPin.OnPinPullDelegate OnPinPull;

    public ExtinguisherType ExtinguisherType;
    public Grabbable grabComponent;

    [SerializeField] ExtinguisherPin pin;

    [SerializeField] ParticleSystem foamParticle;
    [SerializeField] Transform handleTop;

    bool isSpraying = false;


    [SerializeField] TriggerDelegateObject handleHandPlacementTrigger;
    bool isReadyToUse = false;

    float timeSinceLastFireHit = 0;
    /// <summary>
    /// Only the first 3 seconds of a spray without a fire target are tracked; the counter resets to
    /// 0 whenever a target is set.
    /// </summary>
    float fireLossThreshold = 3f;   //How long before allowing player still to could be on fire out if they stop spraying

    //For tracking sweeping score
    [HideInInspector] public float timeSpentSpraying;  // Total time spent spraying
    [HideInInspector] public float timeSpentSweeping;  // Time spent sweeping across the fire
    float lastNozzleLocalPositionX = 0f;
    float lastNozzleLocalRotationY = 0f;

    float extinguishMultiplier;
    public float ExtinguishMultiplier
    {
        get
        {
            return extinguishMultiplier;
        }
    }

    public bool HasBeenGrabbed
    {
        get
        {
            return hasBeenGrabbed;
        }
    }

    [HideInInspector] public Fire currentTargetFire;
    [SerializeField] Transform nozzleHead;

    [Button("Handle Down")]
    void HandleDown()
    {
        LeanTween.rotateLocal(handleTop.gameObject, new Vector3(-14f, 0f, 0f), handleDownAnimationTime).setEase(handleDownTweenType);
    }

    [Button("Handle Up")]
    void HandleUp()
    {
        LeanTween.rotateLocal(handleTop.gameObject, new Vector3(0f, 0f, 0f), handleUpAnimationTime).setEase(handleUpTweenType);
    }

    Coroutine sweepingCoroutine;

    [SerializeField] LeanTweenType handleDownTweenType;
    [SerializeField] float handleDownAnimationTime;

    [SerializeField] LeanTweenType handleUpTweenType;
    [SerializeField] float handleUpAnimationTime;

    [SerializeField] AudioSource extinguisherAudio;

    float lastNozPos;

    void Start()
    {
        grabComponent = GetComponent<Grabbable>();

        grabComponent.OnGrabEvent += OnGrab;
        grabComponent.OnReleaseEvent += OnRelease;
        grabComponent.OnSqueezeEvent += OnSqueeze;
        grabComponent.OnUnsqueezeEvent += OnUnSqueeze;
        lastNozzleLocalPositionX = nozzleHead.localPosition.x;

        //Set Extinguish Multiplier after testing
        switch (ExtinguisherType)
        {
            case ExtinguisherType.DryPowder:
                extinguishMultiplier = 0.9f;
                break;

            case ExtinguisherType.C02:
                extinguishMultiplier = 1.2f;
                break;

            case ExtinguisherType.Water:
                extinguishMultiplier = 0.8f;
                break;

            case ExtinguisherType.Foam:
                extinguishMultiplier = 1.7f;
                break;
        }

        // The pin stays ungrabbable until the extinguisher itself is grabbed in OnGrab.
        DisablePinGrabbing();
    }

    void Update()
    {
        if (isSpraying)
        {
            timeSinceLastFireHit += Time.deltaTime;
            // Once past the threshold the check runs again only when a fire target clears the
            // counter.
            if(timeSinceLastFireHit < fireLossThreshold || currentTargetFire)
            {
                if (currentTargetFire)
                {
                    timeSinceLastFireHit = 0;
                    //Track time spent spraying
                    timeSpentSpraying += Time.deltaTime;
                    TrackSweeping();
                }
                else
                {
                    currentTargetFire = null;
                }
            }
        }
    }

    public void SetupForTutorial()
    {
        pin.OnPinPull += OnPinPulled;
    }

    void OnPinPulled()
    {
        Debug.LogError("Pin pull");
        OnPinPull?.Invoke();
    }

    bool hasBeenGrabbed = false;

    void OnGrab(Hand hand, Grabbable grabbable)
    {
        hasBeenGrabbed = true;
        if (pin.IsPinPulled)
        {
            isReadyToUse = true;
        }

        EnablePinGrabbing();

        pin.OnExtinguisherGrabbed();
    }

    void OnRelease(Hand hand, Grabbable grabbable)
    {
        // Readiness is cleared only when no hand is left holding it, so releasing one of two hands
        // keeps it usable.
        if (grabComponent.HeldCount(true, true, true) == 0)
        {
            isReadyToUse = false;
            pin.OnExtinguisherReleased(grabComponent);
        }
    }

    void OnSqueeze(Hand hand, Grabbable grabbable)
    {
        SqueezeHandle();
    }

    public void SqueezeHandle()
    {
        // Readiness is checked again here because the pin may be pulled after the extinguisher was
        // grabbed.
        if (pin.IsPinPulled)
        {
            isReadyToUse = true;
        }

        if (isReadyToUse && !isSpraying)
        {
            StartSpraying();
        }

    }

    void StartSpraying()
    {
        extinguisherAudio.Play();

        isSpraying = true;
        foamParticle.Play();
        // The position baseline is taken at spray start so the first frame does not count movement
        // made while not spraying; the rotation baseline is not reset here.
        lastNozzleLocalPositionX = nozzleHead.localPosition.x;
        LeanTween.rotateLocal(handleTop.gameObject, new Vector3(-14f, 0f, 0f), 0.5f).setEaseInOutQuad();
    }

    void OnUnSqueeze(Hand hand, Grabbable grabbable)
    {
        UnSqueezeHandle();
    }

    public void UnSqueezeHandle()
    {
        if (isSpraying)
        {
            StopSpraying();
        }
    }

    void StopSpraying()
    {
        extinguisherAudio.Stop();
        isSpraying = false;
        foamParticle.Stop();
        LeanTween.rotateLocal(handleTop.gameObject, new Vector3(0f, 0f, 0f), 0.5f).setEaseInOutQuad();

        if (sweepingCoroutine != null)
        {
            StopCoroutine(sweepingCoroutine);
            sweepingCoroutine = null;
        }

        // Clearing the target ends per-fire sweep tracking until new hits set it again.
        currentTargetFire = null;
    }

    IEnumerator SweepingCoroutine()
    {
        while (isSpraying)
        {
            //Track time spent spraying
            timeSpentSpraying += Time.deltaTime;
            TrackSweeping();

            //Wait for the next frame
            yield return null;
        }
    }

    void TrackSweeping()
    {
        //Track sweeping based on combined localPosition.x and localEulerAngle.y offsets from the last position of the extinguisher nozzle
        // Calculate the change in local position and rotation of the nozzle
        float currentNozzleLocalPositionX = nozzleHead.localPosition.x;
        float localPositionDelta = Mathf.Abs(currentNozzleLocalPositionX - lastNozzleLocalPositionX);

        Vector3 currentNozzleEulerAngles = nozzleHead.localEulerAngles;
        // DeltaAngle handles wrap-around, so 359° to 1° counts as 2° rather than 358°.
        float localRotationDelta = Mathf.Abs(Mathf.DeltaAngle(currentNozzleEulerAngles.y, lastNozzleLocalRotationY));

        // Define acceptable delta thresholds for position and rotation
        float positionThreshold = 0.005f;  // Adjust as needed
        float rotationThreshold = 1f;  // Adjust as needed

        // Check if the change in either local position or local rotation exceeds the thresholds
        if (localPositionDelta >= positionThreshold || localRotationDelta > rotationThreshold)
        {
            // Increment sweeping time
            timeSpentSweeping += Time.deltaTime;

            // Update Fire sweeping info
            if (currentTargetFire)
            {
                // Passes this frame's share, which the fire adds on top of its own totals.
                currentTargetFire.AddSweepingTime(Time.deltaTime, Time.deltaTime);
            }
        }
        else if (currentTargetFire)
        {
            // A frame sprayed on the fire without sweeping still counts as spraying time.
            currentTargetFire.AddSweepingTime(0f, Time.deltaTime);
        }

        // Update the last known local position and rotation for future comparisons
        lastNozzleLocalPositionX = currentNozzleLocalPositionX;
        lastNozzleLocalRotationY = currentNozzleEulerAngles.y;
    }


    public void ResetSweepingTracking()
    {
        timeSpentSpraying = 0;
        timeSpentSweeping = 0;
    }

    public void ForceRelease()
    {
        grabComponent.ForceHandsRelease();
    }

    public void DisablePinAndExtinguisherGrabbing()
    {
        grabComponent.handType = HandType.none;        
        pin.DisableGrabbing();
    }

    public void EnablePinAndExtinguisherGrabbing()
    {
        Debug.LogError("Enable pin and extinguisher grabbing");
        grabComponent.handType = HandType.both;        
        pin.EnableGrabbing();
    }

    void DisablePinGrabbing()
    {
        pin.DisableGrabbing();
    }

    void EnablePinGrabbing()
    {
        Debug.LogError("Enable pin grabbing");
        pin.EnableGrabbing();
    }

    public void EnableGrabbing()
    {
        grabComponent.handType = HandType.both;
    }

    public void DisableGrabbing()
    {
        grabComponent.handType = HandType.none;
    }

}
