/*
 * After each enable, drives the named animator float from 0 up to 1 over AnimationSpeed seconds,
 * then holds it at 1.
 */
using UnityEngine;

public class SetAnimatorFloatWhenEnabled : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private string FloatToModify;
    [SerializeField]
    private float FloatToLerp;
    [SerializeField]
    private float AnimationSpeed;
    private float totalZ;
    private float currentZ;

    /// <summary>
    /// FloatToLerp and currentZ are reset on enable.
    /// </summary>
    void OnEnable()
    {
        FloatToLerp = 0;
        currentZ = 0;
        totalZ = AnimationSpeed;
    }

    void Update()
    {
        currentZ += Time.deltaTime;
        // Example: with AnimationSpeed 2, after 0.5 seconds progress is 0.25; from 2 seconds on,
        // the clamp keeps it at 1.
        float progress = currentZ / totalZ;
        progress = Mathf.Clamp01(progress);
        FloatToLerp = progress;
        Animator.SetFloat(FloatToModify, FloatToLerp);
    }

    void OnDisable() { FloatToLerp = 0; }

}
