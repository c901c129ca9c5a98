/*
 * Shrinks a spill while a mop moves across it. When a collider whose rigidbody carries a Mop
 * enters, a coroutine turns the mop's velocity into an amount each frame and passes it to Clean,
 * which lowers spillSize and scales the spill in x and z. Once spillSize reaches cleanThreshold,
 * the spill hides its visual and disables its collider, and ResetSpill restores both. When the mop
 * leaves the trigger, the coroutine stops.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class WaterSpill : MonoBehaviour
{
    public GameObject visual;
    
    public bool isCleanable = true;

    [SerializeField] 
    private float mopVelocityMultiplier = 0.05f;
    
    [Range(0, 1)]
    public float maxSingleFrameCleanValue = 0.05f;

    [Range(0, 1)] 
    [ReadOnly] 
    [SerializeField]
    private float spillSize = 1f;

    [SerializeField] 
    private float cleanThreshold = 0.05f;

    public UnityEvent onCleanedUp;
    public UnityEvent<float> onCleanStay;
    public UnityEvent onCleanExit;
    public UnityEvent onCleanEnter;

    private Mop mop;

    private bool isBeingMopped;

    private IEnumerator cleanRoutine;

    [SerializeField]
    private new Collider collider;
    
    public void SetIsCleanable(bool val)
    {
        isCleanable = val;
    }

    
    private void Awake()
    {
        // Replaces any inspector-assigned collider with this object's own.
        collider = GetComponent<Collider>();
    }

    public void Clean(float amount)
    {
        spillSize -= amount;
        
        onCleanStay?.Invoke(amount);

        transform.localScale = new Vector3(spillSize, 1, spillSize);
        
        // Handles direct calls; while mopping, the coroutine stops earlier whenever cleanThreshold
        // is above zero.
        if (spillSize <= 0)
        {
            CleanedUp();
        }
    }

    private void StopCleaning()
    {
        
        if (!isBeingMopped)
            return;
        
        isBeingMopped = false;
        
        if(cleanRoutine != null)
            StopCoroutine(cleanRoutine);

    }

    private void StartCleaning(Collider other)
    {
        
        if(isBeingMopped)
            return;

        if (!isCleanable)
            return;
        
        // The coroutine runs up to its first yield inside StartCoroutine, so isBeingMopped is
        // already true when this returns and a second enter is ignored.
        cleanRoutine = CleanRoutine(other);
        
        StartCoroutine(cleanRoutine);
    }

    
    public void ResetSpill()
    {
        spillSize = 1f;
        transform.localScale = new Vector3(spillSize, 1, spillSize);
        collider.enabled = true;
        visual.SetActive(true);
    }

    private void CleanedUp()
    {
        onCleanedUp?.Invoke();
        collider.enabled = false;
        visual.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if(!other.attachedRigidbody.TryGetComponent(out mop))
            return;
        onCleanEnter?.Invoke();
        
        StartCleaning(other);
    }

    private void OnTriggerExit(Collider other)
    {
        // Only colliders whose rigidbody carries a Mop stop cleaning.
        if (!other.attachedRigidbody.TryGetComponent(out Mop _))
            return;

        if (mop?.gameObject == other.attachedRigidbody.gameObject)
        {
            mop = null;
        }

        onCleanExit?.Invoke();

        StopCleaning();
    }

    private IEnumerator CleanRoutine(Collider other)
    {
        var axis = transform.right + transform.forward;
        
        isBeingMopped = true;

        while (true)
        {

            if (spillSize <= cleanThreshold)
            {
                CleanedUp();
                isBeingMopped = false;
                break;
            }

            // Vector3.Scale multiplies component by component. For an unrotated spill the axis is
            // (1,0,1), so a mop moving at (2,0,0) with a multiplier of 0.05 gives 0.1, which is
            // clamped to 0.05 removed this frame.
            var vel = Vector3.Scale(other.attachedRigidbody.linearVelocity * mopVelocityMultiplier, axis);

            if (vel != Vector3.zero)
            {
                Clean(Vector3.ClampMagnitude(vel, maxSingleFrameCleanValue).magnitude);
            }
            
            yield return new WaitForEndOfFrame();
        }
    }
}
