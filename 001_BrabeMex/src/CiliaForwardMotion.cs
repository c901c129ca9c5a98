using UnityEngine;

/// <summary>
/// Loops each of blend shapes 0 to blendShapeCount-1 on its own random weight path: 0, mid, mid,
/// 100, 0. Those indices must exist on the mesh.
/// </summary>
public class CiliaForwardMotion : MonoBehaviour
{
    [SerializeField]
    private SkinnedMeshRenderer ciliaRenderer; // Assign in the inspector
    [SerializeField]
    private float minDuration = 2f; // Minimum time for each motion
    [SerializeField]
    private float maxDuration = 4f; // Maximum time for each motion
    [SerializeField]
    private float minPause = 0.1f; // Minimum pause between motions
    [SerializeField]
    private float maxPause = 1f; // Maximum pause between motions
    [SerializeField]
    private int blendShapeCount = 9; // Total blend shapes

    private void Start()
    {
        if (ciliaRenderer == null)
        {
            Debug.LogWarning("No SkinnedMeshRenderer assigned.");
            return;
        }
        for (int i = 0; i < blendShapeCount; i++)
        {
            AnimateBlendShape(i);
        }
    }

    /// <summary>
    /// Each call draws a new duration and pause, so the shapes drift out of phase. All tweens are
    /// tied to gameObject, so cancelling LeanTween on it stops every chain.
    /// </summary>
    private void AnimateBlendShape(int index)
    {
        float duration = UnityEngine.Random.Range(minDuration, maxDuration);
        float pause = UnityEngine.Random.Range(minPause, maxPause);

        // Perform entropic motion before looping back to zero
        AnimateEntropicBlendShape(index, duration, () =>
        {
            // Wait for a random pause, then restart
            LeanTween.delayedCall(gameObject, pause, () => AnimateBlendShape(index));
        });
    }

    /// <summary>
    /// Weights run 0 to 100. The legs last duration/3 three times, then duration/2, so one cycle
    /// takes 1.5 × duration. For 3 s that is 1, 1, 1 and 1.5 s.
    /// </summary>
    private void AnimateEntropicBlendShape(int index, float duration, System.Action onComplete)
    {
        // Randomize intermediate values for entropic motion
        float midPoint1 = UnityEngine.Random.Range(20f, 80f);
        // midPoint2 can fall below midPoint1, so the second leg may move backwards.
        float midPoint2 = UnityEngine.Random.Range(10f, 90f);

        // Animate to the first midpoint
        LeanTween.value(gameObject, 0f, midPoint1, duration / 3f)
            .setOnUpdate((float value) => ciliaRenderer.SetBlendShapeWeight(index, value))
            .setEase(LeanTweenType.easeInOutSine)
            .setOnComplete(() =>
            {
                // Animate to the second midpoint
                LeanTween.value(gameObject, midPoint1, midPoint2, duration / 3f)
                    .setOnUpdate((float value) => ciliaRenderer.SetBlendShapeWeight(index, value))
                    .setEase(LeanTweenType.easeInOutSine)
                    .setOnComplete(() =>
                    {
                        // Animate to 100
                        LeanTween.value(gameObject, midPoint2, 100f, duration / 3f)
                            .setOnUpdate((float value) => ciliaRenderer.SetBlendShapeWeight(index, value))
                            .setEase(LeanTweenType.easeInOutSine)
                            .setOnComplete(() =>
                            {
                                // Animate back to 0
                                LeanTween.value(gameObject, 100f, 0f, duration / 2f)
                                    .setOnUpdate((float value) => ciliaRenderer.SetBlendShapeWeight(index, value))
                                    .setEase(LeanTweenType.easeInOutSine)
                                    .setOnComplete(() => onComplete?.Invoke());
                            });
                    });
            });
    }
}
