/*
 * Drives a two-plate Casimir demo from a stepped lever. Each lever step snaps both plates to one
 * of stepCount precomputed local x positions, mirrored about the centre, tweened with LeanTween,
 * and plays a snap sound. Every frame, Update reads the plate separation and stretches the two
 * inner wave sprites in x relative to the starting separation. It also centres the sprites between
 * the plates at their saved heights and maps the separation to the wave animation frame rate.
 * Start must run first, since it builds the step table, subscribes to the lever and records the
 * baseline values that Update divides by.
 */
using Autohand;
using UnityEngine;

public class CasimirEffectBox : MonoBehaviour
{
    [SerializeField] private PhysicsGadgetSlider lever;
    [SerializeField] private Photon.Pun.PhotonView leverPhotonView;
    [SerializeField] private int stepCount = 7;
    [SerializeField] private Transform leftPlateTransform;
    [SerializeField] private Transform rightPlateTransform;
    
    /// <summary>
    /// Range of the left plate's local x across all steps; the right plate takes the negated value,
    /// and Update also reuses this range to normalise the plate separation.
    /// </summary>
    private const float MIN_X = 0.0149f;
    private const float MAX_X = 0.242f;
    
    [SerializeField] private LeanTweenType plateLerpType;

    [SerializeField] private float animationTime = 0.3f;

    [SerializeField] private SpriteRenderer topInnerWave;
    [SerializeField] private SpriteRenderer bottomInnerWave;
    [SerializeField] private MultiSpriteAnimator waveAnimator;
    private float baseWaveScaleX;
    private float initialPlateDistance;
    private float[] stepPositions; 
    private float topInnerWaveY, bottomInnerWaveY;
    
    // Frame rate
    private const float minFrameRate = 0.01f;
    private const float maxFrameRate = 0.14f;
    
    [SerializeField] private AudioSource snapAudio;
    
    private void Start()
    {
        // Precompute stepping distances from MIN and MAX
        stepPositions = new float[stepCount];
        float span = MAX_X - MIN_X;
        // With the default stepCount of 7, span is 0.2271 and interval is 0.03785, so index 0 is
        // 0.0149 and index 6 is 0.242; stepCount must be at least 2 or the divisor is zero.
        float interval = span / (stepCount - 1);

        for (int i = 0; i < stepCount; i++)
        {
            stepPositions[i] = MIN_X + i * interval;
        }
        
        // Attach lever step events to a method that will move the plates
        foreach (var stepEvent in lever.stepEvents)
        {
            // Every step event runs OnLeverStep on entry, which reads the lever's current step
            // rather than which event fired.
            stepEvent.OnStepEnter.AddListener(OnLeverStep);
        }
        
        // Save wave y position and scale for offset while plates move
        topInnerWaveY = topInnerWave.transform.position.y;
        bottomInnerWaveY = bottomInnerWave.transform.position.y;
        baseWaveScaleX = topInnerWave.transform.localScale.x;
        // Baseline separation that Update divides by to get the wave scale factor.
        initialPlateDistance = Mathf.Abs(leftPlateTransform.position.x - rightPlateTransform.position.x);
    }

    private void Update()
    {
        float currentDistance = Mathf.Abs(leftPlateTransform.position.x - rightPlateTransform.position.x);
        // Example: if the plates started 0.4 apart and are now 0.2 apart, scaleFactor is 0.5 and
        // both waves get half their starting x scale.
        float scaleFactor = currentDistance / initialPlateDistance;
            
        Vector3 scale = topInnerWave.transform.localScale;
        scale.x = baseWaveScaleX * scaleFactor;
        topInnerWave.transform.localScale = scale;
        bottomInnerWave.transform.localScale = scale;
            
        // Move the waves to the midpoint between both plates
        Vector3 midpoint = (leftPlateTransform.position + rightPlateTransform.position) / 2f;
        topInnerWave.transform.position = new Vector3(midpoint.x, topInnerWaveY, midpoint.z);
        bottomInnerWave.transform.position = new Vector3(midpoint.x, bottomInnerWaveY, midpoint.z);
        
        // Change wave animation speed
        float t = Mathf.InverseLerp(MIN_X, MAX_X, currentDistance);
        waveAnimator.SetFrameRate(Mathf.Lerp(minFrameRate, maxFrameRate, t));
    }
    
    private void OnLeverStep()
    {
        // Clamped so a lever step outside the table cannot index past stepPositions.
        int stepIndex = Mathf.Clamp(lever.CurrentStep, 0, stepPositions.Length - 1);
        float newPos = stepPositions[stepIndex];
            
        // LeanTween to smoothly animate the plates
        LeanTween.moveLocalX(leftPlateTransform.gameObject, newPos, animationTime).setEase(plateLerpType);
        // The negated target keeps the plates symmetric about their parent's local origin.
        LeanTween.moveLocalX(rightPlateTransform.gameObject, -newPos, animationTime).setEase(plateLerpType);
        
        // Only the client that owns the lever's PhotonView writes the lab report line; every
        // client still animates the plates and plays the sound.
        if (leverPhotonView && leverPhotonView.IsMine)
        {
            LabReport.Instance.AddWithTimeStamp($"Set Casimir vacuum distance with lever: {lever.CurrentStep}/{lever.stepCount}");
        }
        
        snapAudio.Play();
    }
}
