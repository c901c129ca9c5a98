/*
 * Animates a powder visual from its resting place to a magnetic applicator's tip.
 * MagneticApplicator.SetPowderOnApplicator sets the back-reference and calls MagnetizePowder.
 * FixedUpdate then moves the hidden powder object toward the target until it arrives, puts it back
 * at its start, and tells the applicator to show powder on itself.
 */
using UnityEngine;
using NaughtyAttributes;

public class FingerprintPowder : MonoBehaviour
{
    public bool usesCustomColor;
    [ShowIf("usesCustomColor")] public Color customColor;
    
    /// <summary>
    /// The flying powder visual, hidden except while it is moving.
    /// </summary>
    [SerializeField] private GameObject magnetizedPowderObject;
    
    public MagneticApplicator setMagneticApplicator { get; set; }
    private Transform magnetizedPowderTransform;
    private Rigidbody magnetizedPowderRigidbody;
    private Transform cachedTargetTransform;
    [SerializeField] private float magnetLerpSpeed;
    private Vector3 magnetizationDestination;
    private bool isLerpingPowderToApplicator;
    /// <summary>
    /// Recorded in Start and restored after each flight, so every flight starts from the same
    /// place.
    /// </summary>
    private Vector3 cachedMagnetizedStartingPosition;
    private void Start()
    {
        magnetizedPowderObject.SetActive(false);
        
        magnetizedPowderTransform = magnetizedPowderObject.transform;

        magnetizedPowderRigidbody = magnetizedPowderObject.GetComponent<Rigidbody>();

        cachedMagnetizedStartingPosition = magnetizedPowderTransform.position;
        
        // Without a custom color the powder reports white, although MagneticApplicator reads
        // customColor only when usesCustomColor is true.
        if (!usesCustomColor)
        {
            customColor = Color.white;
        }
    }

    public void MagnetizePowder(Transform locationToLerpTo)
    {
        // Calls that arrive while a flight is running are ignored.
        if (!isLerpingPowderToApplicator)
        {
            cachedTargetTransform = locationToLerpTo;
            
            // The destination is sampled once. If the tip moves during the flight, the powder
            // still goes to the point it had when the call was made.
            magnetizationDestination = locationToLerpTo.position;
            
            magnetizedPowderObject.gameObject.SetActive(true);
            
            isLerpingPowderToApplicator = true;
        }
    }

    private void FixedUpdate()
    {
        if (isLerpingPowderToApplicator)
        {
            // Within 0.01 units the flight counts as finished, so the last step does not need to
            // land exactly on the target.
            if (Vector3.Distance(magnetizedPowderTransform.position, magnetizationDestination) > .01f)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed timestep. With a speed of 2
                // and a step of 0.02 seconds, the powder moves 0.04 units per physics tick.
                float step = magnetLerpSpeed * Time.deltaTime; 
                
                magnetizedPowderTransform.position = Vector3.MoveTowards(magnetizedPowderTransform.position, magnetizationDestination, step);
            }
            else
            {
                magnetizedPowderObject.SetActive(false);

                magnetizedPowderObject.transform.position = cachedMagnetizedStartingPosition;
                
                // Requires setMagneticApplicator to have been set before MagnetizePowder, which
                // SetPowderOnApplicator does.
                setMagneticApplicator.EnablePowderOnApplicator();
            
                isLerpingPowderToApplicator = false;
            } 
        }
    }
}
