using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Moves two sperm along waypoint paths, each segment with its own timing, sounds and particles.
/// Sperm one reaching segment 18 starts sperm two 12 s later. LockMembrane shrinks sperm two and
/// flashes the membrane colour.
/// </summary>
public class FertilizationAnimationManager : MonoBehaviour
{
    public delegate void OnFertilizationTwoBeginDelegate();

    /// <summary>
    /// Invoked the moment sperm one starts segment 18, just after OnFertilizationOneEnd and 12 s
    /// before sperm two starts.
    /// </summary>
    public OnFertilizationTwoBeginDelegate OnFertilizationTwoBegin;

    public OnFertilizationTwoBeginDelegate OnFertilizationOneEnd;

    [SerializeField] private string shaderProperty = "FRESNEL_COLOR_GLOW";
    [SerializeField] private float colorLerpDuration = 2f; // Duration for the color transition
    [SerializeField] private int blackToRedCycles = 3; // Number of black-to-red cycles

    [SerializeField] Material undulationMaterial; // Reference to the material

    [SerializeField] private Color innerMembraneStartColor;

    /// <summary>
    /// Both sperm grow from zero to this local scale before they move.
    /// </summary>
    private Vector3 targetScale = new Vector3(0.07774807f, 0.07774807f, 0.07774807f);
    [Header("General Settings")]
    [SerializeField] private float scaleDuration = 1f;
    [SerializeField] private float totalMoveDuration = 10f; // Total duration for the sperm to travel the path
    [SerializeField] private LeanTweenType spermScalingType;

    [Header("Speed Modifiers")]
    [SerializeField, Tooltip("Percentage of total duration for points 0-14 (e.g., 0.6 = 60%)")]
    private float speedBuildupPercentage = 0.6f;
    /// <summary>
    /// The code applies this share to segments 15, 16 and 17 as half, full and double, 3.5 times in
    /// total. With 10 s and 0.3 that gives 1.5, 3 and 6 s.
    /// </summary>
    [SerializeField, Tooltip("Percentage of total duration for points 15-16 (e.g., 0.3 = 30%)")]
    private float slowDownPercentage = 0.3f;
    /// <summary>
    /// Split evenly over the segments from 18 on.
    /// </summary>
    [SerializeField, Tooltip("Percentage of total duration for points 17-20 (e.g., 0.1 = 10%)")]
    private float finalApproachPercentage = 0.1f;

    [Header("Easing Types")]
    [SerializeField] private LeanTweenType easeType = LeanTweenType.linear;
    [SerializeField] private LeanTweenType startEaseType = LeanTweenType.linear;
    [SerializeField] private LeanTweenType point18EaseType = LeanTweenType.easeInBack;
    [SerializeField] private LeanTweenType endEaseType = LeanTweenType.easeOutBack;

    [Header("Audio")]
    [SerializeField]
    AudioSource ascendingToneGood;
    [SerializeField]
    AudioSource ascendingTonePanic;
    [SerializeField]
    AudioSource demolishSound;
    [SerializeField]
    AudioSource spermSwimSpermOne;
    [SerializeField]
    AudioSource spermSwimSpermTwo, positiveFeedbackAudio;

    [Header("Sperm One Settings")]
    [SerializeField] private GameObject spermOne;
    [SerializeField] private Transform[] pathPointsSpermOne; // Waypoints for sperm one
    [SerializeField] private ParticleSystem swimParticlesSpermOne;
    [SerializeField] private ParticleSystem fertilizationParticlesSpermOne;

    [Header("Sperm Two Settings")]
    [SerializeField] private GameObject spermTwo;
    [SerializeField] private Transform[] pathPointsSpermTwo; // Waypoints for sperm two
    [SerializeField] private ParticleSystem swimParticlesSpermTwo;
    [SerializeField] private ParticleSystem fertilizationParticlesSpermTwo;

    private Animator spermAnimatorOne, spermAnimatorTwo;

    /// <summary>
    /// Created once in Start and reused by every wait.
    /// </summary>
    private WaitForSeconds waitTimeForSecondAnim;



    [Button]
    public void BeginFertilizationOne()
    {
        BeginFertilization(spermOne, pathPointsSpermOne, swimParticlesSpermOne, fertilizationParticlesSpermOne, spermAnimatorOne, spermSwimSpermOne);
    }

    [Button]
    public void BeginFertilizationTwo()
    {
        BeginFertilization(spermTwo, pathPointsSpermTwo, swimParticlesSpermTwo, fertilizationParticlesSpermTwo, spermAnimatorTwo, spermSwimSpermTwo);
    }

    void Start()
    {
        
        waitTimeForSecondAnim = new WaitForSeconds(12f);
        // Reset both spermatozoa and set their initial state
        ResetFertilization(spermOne, pathPointsSpermOne, swimParticlesSpermOne, fertilizationParticlesSpermOne, out spermAnimatorOne, spermSwimSpermOne);
        ResetFertilization(spermTwo, pathPointsSpermTwo, swimParticlesSpermTwo, fertilizationParticlesSpermTwo, out spermAnimatorTwo, spermSwimSpermOne);
        // Overrides the default colour that both resets just wrote.
        undulationMaterial.SetColor(shaderProperty, innerMembraneStartColor);
    }

    /// <summary>
    /// The reset overwrites the spermAnimator argument with the Animator read from the sperm, so
    /// the field passed in is never updated. The sperm grows from zero scale, and movement starts
    /// only after scaleDuration.
    /// </summary>
    public void BeginFertilization(GameObject sperm, Transform[] pathPoints, ParticleSystem swimParticles, ParticleSystem fertilizationParticles, Animator spermAnimator, AudioSource spermSwimSound)
    {
        // Ensure sperm is reset
        ResetFertilization(sperm, pathPoints, swimParticles, fertilizationParticles, out spermAnimator, spermSwimSound);

        // Verify path points are assigned
        if (pathPoints.Length < 2)
        {
            // This check runs after the reset, so a short path leaves the sperm hidden at zero
            // scale.
            Debug.LogWarning("Path points must have at least two points!");
            return;
        }

        // Set initial position and rotation
        if (pathPoints.Length > 0)
        {
            sperm.transform.position = pathPoints[0].position;
            sperm.transform.rotation = pathPoints[0].rotation;
            // Which sperm this is decides the rotation flip and which tone plays.
            if (sperm == spermTwo)
            {
                sperm.transform.rotation = AdjustRotationForSpermTwo(sperm.transform.rotation);
                ascendingTonePanic.Play();
            }
            else
            {
                ascendingToneGood.Play();
            }
        }

        // The reset deactivated the sperm, so it has to be active again before its Animator plays.
        sperm.SetActive(true); // Enable sperm
        spermAnimator.Play("Swim"); // Start swimming animation
        swimParticles?.Play(); // Start swimming particles
        spermSwimSound.Play();
        // Scale sperm to target size
        LeanTween.scale(sperm, targetScale, scaleDuration).setEase(spermScalingType).setOnComplete(() =>
        {
            // Begin movement along the path after scaling
            MoveAlongPath(sperm, pathPoints, swimParticles, fertilizationParticles, spermAnimator, spermSwimSound);
        });
    }

    public void ResetFertilizationSpermTwo()
    {
        ResetFertilization(spermTwo, pathPointsSpermTwo, swimParticlesSpermTwo, fertilizationParticlesSpermTwo, out spermAnimatorTwo, spermSwimSpermTwo);
    }

    /// <summary>
    /// Hides the sperm, sets scale to zero, cancels every tween on it, including the rotation
    /// tween, and resets the shared membrane colour. That colour is reset whichever sperm is
    /// passed.
    /// </summary>
    private void ResetFertilization(GameObject sperm, Transform[] pathPoints, ParticleSystem swimParticles, ParticleSystem fertilizationParticles, out Animator spermAnimator, AudioSource spermSwimSound)
    {
        // Reset scale
        sperm.transform.localScale = Vector3.zero;

        spermSwimSound.Stop();

        // Cancel all LeanTween animations for the sperm
        LeanTween.cancel(sperm);

        // Reset shader color
        Color defaultColor = new Color(0f, 0.30980393f, 0.4509804f, 1f);
        undulationMaterial.SetColor(shaderProperty, defaultColor);

        // Stop and clear particle systems
        swimParticles?.Stop();
        swimParticles?.Clear();
        fertilizationParticles?.Stop();
        fertilizationParticles?.Clear();

        // Reset position and rotation to the first path point
        if (pathPoints.Length > 0)
        {
            sperm.transform.position = pathPoints[0].position;
            sperm.transform.rotation = pathPoints[0].rotation;
        }

        sperm.transform.localScale = Vector3.zero;
        sperm.SetActive(false);

        spermAnimator = sperm.GetComponent<Animator>();
        // Rebind returns the Animator to its default state. The speed is restored because segments
        // 16 and 17 raise it to 3 and 4.
        spermAnimator.Rebind();
        spermAnimator.speed = 1f;
    }

    /// <summary>
    /// Durations are sized from sperm one's path for both sperm, so sperm two's path must not have
    /// more points.
    /// </summary>
    private void MoveAlongPath(GameObject sperm, Transform[] pathPoints, ParticleSystem swimParticles, ParticleSystem fertilizationParticles, Animator spermAnimator, AudioSource spermSwimSound)
    {
        // Calculate durations based on percentages
        float speedBuildupDuration = totalMoveDuration * speedBuildupPercentage;
        float slowDownDuration = totalMoveDuration * slowDownPercentage;
        float finalApproachDuration = totalMoveDuration * finalApproachPercentage;

        // Create an array of durations for each segment
        float[] segmentDurations = new float[pathPointsSpermOne.Length - 1];
        for (int i = 0; i < segmentDurations.Length; i++)
        {
            // Example with 10 s, shares 0.6/0.3/0.1 and 21 points: segments 0–14 take 0.4 s each,
            // 15 takes 1.5 s, 16 takes 3 s, 17 takes 6 s, and 18–19 take 1/3 s each, about 17.2 s
            // in all.
            if (i < 15)
                segmentDurations[i] = speedBuildupDuration / 15; // Left, Left, Left
            else if (i == 15)
                segmentDurations[i] = slowDownDuration / 2; // Left (Even slower)
            else if (i == 16)
                segmentDurations[i] = slowDownDuration; // Left (Slowest)
            else if (i == 17)
                segmentDurations[i] = slowDownDuration * 2; // Center (Stop and Slow)
            else
                segmentDurations[i] = finalApproachDuration / (pathPointsSpermOne.Length - 18); // Final approach
        }

        // Start moving to the first segment
        MoveToNextPoint(0, sperm, pathPoints, swimParticles, fertilizationParticles, spermAnimator, segmentDurations, spermSwimSound);
    }

    private void MoveToNextPoint(int currentIndex, GameObject sperm, Transform[] pathPoints, ParticleSystem swimParticles, ParticleSystem fertilizationParticles, Animator spermAnimator, float[] segmentDurations, AudioSource spermSwimSound)
    {
        // Reaching the last point plays this sperm's own fertilization particles.
        if (currentIndex >= pathPoints.Length - 1)
        {
            Debug.Log("Sperm has reached the egg!");
            fertilizationParticles?.Play(); // Trigger fertilization particles
            return;
        }

        Transform currentPoint = pathPoints[currentIndex];
        Transform nextPoint = pathPoints[currentIndex + 1];

        // Determine the easing type for the transition
        LeanTweenType easingType = easeType;
        // Index 18 is reached only on paths of at least 20 points. At 18 the sperm shrinks over 3
        // s while still moving, and for sperm one this starts sperm two.
        if (currentIndex == 0)
            easingType = startEaseType;
        else if (currentIndex == 16)
        {
            Debug.LogError("PLAY FIRST");
            spermAnimator.speed = 3f;
            easingType = point18EaseType;
        }
        else if (currentIndex == 17)
        {
            Debug.LogError("PLAY SECOND");
            PlayFertilizationParticles(currentIndex);
            // The sound plays only if the sperm is still active in the scene.
            if(sperm.activeInHierarchy)
                demolishSound.Play();
            spermSwimSound.Stop();
            spermAnimator.speed = 4f;
            easingType = endEaseType;
        }
        else if (currentIndex == 18)
        {
            Debug.LogError("PLAY THIRD");
            PlayFertilizationParticles(currentIndex);
            if (sperm == spermOne)
            {
                EndFirstFertilization();
            }
            LeanTween.scale(sperm, Vector3.zero, 3f).setOnComplete(() =>
            {
                sperm.SetActive(false);
            });
        }

        // Move to the next point
        LeanTween.move(sperm, nextPoint.position, segmentDurations[currentIndex])
            .setEase(easingType)
            .setOnComplete(() =>
            {
                // Recursive call to move to the next point
                MoveToNextPoint(currentIndex + 1, sperm, pathPoints, swimParticles, fertilizationParticles, spermAnimator, segmentDurations, spermSwimSound);
            });

        // Add dynamic rotation interpolation
        bool inverseRotation = false;
        // Sperm two's path rotations are flipped, the same as its start rotation.
        if (sperm == spermTwo)
            inverseRotation = true;

        // Same duration and easing as the move, so orientation keeps pace with position. The tween
        // is tied to the sperm, so a reset cancels it.
        LeanTween.value(sperm, 0f, 1f, segmentDurations[currentIndex]).setEase(easingType)
            .setOnUpdate((float t) =>
            {
                // Interpolate rotation between current and next point
                Quaternion interpolatedRotation = Quaternion.Slerp(currentPoint.rotation, nextPoint.rotation, t);
                if (inverseRotation)
                {
                    interpolatedRotation = AdjustRotationForSpermTwo(interpolatedRotation);
                }
                sperm.transform.rotation = interpolatedRotation;
            });
    }

    // Play fertilization particles when reaching specific points
    void PlayFertilizationParticles(int pointIndex)
    {
        // Always sets and plays sperm one's fertilization system, whichever sperm calls it. The
        // start colour set here stays on the system.
        ParticleSystem.MainModule mainModule = fertilizationParticlesSpermOne.main;

        // Check if we are at the extra points (16, 17, 18)
        if (pointIndex == 16)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(new Color32(238, 247, 153, 255)); // Color for first extra point
        }
        else if (pointIndex == 17)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(new Color32(170, 222, 232, 255)); // Color for second extra point
        }
        else if (pointIndex == 18)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(new Color32(255, 0, 77, 255)); // Color for third extra point
        }

        fertilizationParticlesSpermOne.Play(); // Play the fertilization particles at the reached specific point
    }


    /// <summary>
    /// Both branches add a net 180° to Y: 30° becomes 210° and 200° becomes 20°. X and Z are kept.
    /// </summary>
    private Quaternion AdjustRotationForSpermTwo(Quaternion rotation)
    {
        Vector3 euler = rotation.eulerAngles;

        // Flip rotation logic
        if (euler.y < 180f)
        {
            // Increase Y by 180 degrees and add an additional -20 degrees
            euler.y = (euler.y + 200f - 20f) % 360f;
        }
        else
        {
            // Decrease Y by 180 degrees and add an additional 20 degrees
            euler.y = (euler.y + 20f - 200f + 360f) % 360f;
        }

        return Quaternion.Euler(euler);
    }

    private void EndFirstFertilization()
    {
        OnFertilizationOneEnd?.Invoke();
        // The coroutine runs on this component, so disabling it stops sperm two from starting.
        StartCoroutine(WaitAndPlaySecondFertilization());
    }


    IEnumerator WaitAndPlaySecondFertilization()
    {
        OnFertilizationTwoBegin?.Invoke();
        yield return waitTimeForSecondAnim;
        BeginFertilizationTwo();
    }

    [Button]
    public void LockMembrane()
    {
        // Sperm two's movement tweens go on running while it shrinks.
        ascendingTonePanic.Stop();
        LeanTween.scale(spermTwo, Vector3.zero, 3f).setOnComplete(() =>
        {
            spermTwo.SetActive(false);
        });
        StartColorLerpSequence();
    }

    /// <summary>
    /// Starts the sequence of color transitions including black-to-red cycles.
    /// </summary>
    private void StartColorLerpSequence()
    {
        // The same blue as the reset colour, so the sequence always starts from the reset state.
        Color startColor = new Color(0f, 0.30980393f, 0.4509804f, 1f); // Initial blue color
        Color redColor = new Color(1f, 0.03529412f, 0f, 1f); // Red color
        Color blackColor = new Color(0f, 0f, 0f, 1f); // Black color

        // First transition: Start color -> Red
        LeanTween.value(gameObject, UpdateShaderColor, startColor, redColor, colorLerpDuration)
            .setOnComplete(() =>
            {
                // After red is reached, start black-to-red cycles
                StartBlackToRedCycles(redColor, blackColor, blackToRedCycles);
            });
    }

    /// <summary>
    /// Starts the black-to-red flashing cycles.
    /// </summary>
    private void StartBlackToRedCycles(Color redColor, Color blackColor, int cycles)
    {
        // Each leg takes a quarter of colorLerpDuration, 0.5 s for 2 s. These tweens belong to the
        // manager, so resetting a sperm doesn't stop them. Solid red is written at the end.
        LeanTween.value(gameObject, UpdateShaderColor, redColor, blackColor, colorLerpDuration / 4) // Quarter duration for each transition
            .setLoopPingPong(cycles) // Perform black-to-red transitions
            .setOnComplete(() =>
            {
                // After cycles, finalize with solid red
                UpdateShaderColor(redColor);
            });
    }

    /// <summary>
    /// Updates the shader color dynamically.
    /// </summary>
    private void UpdateShaderColor(Color color)
    {
        if (undulationMaterial != null)
        {
            undulationMaterial.SetColor(shaderProperty, color);
        }
    }

}
