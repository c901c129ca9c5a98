/*
 * Plays a short pulse on the object. It moves back along its forward axis, shrinks and tints
 * toward targetColor, then tweens back to the values captured in Start and raises OnAnimationEnd.
 * Each effect can be switched off. A call made while a pulse is running is ignored, as is a call
 * with all three effects disabled. The return leg is chained from the color tween when color is
 * used, otherwise from a delayed call. In both cases the return starts after animationDuration and
 * takes another animationDuration.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.Events;

[RequireComponent(typeof(PhotonView))]
public class PushBackAnimation : MonoBehaviour
{
    [Header("Animation Parameters")]
    [SerializeField] private float pushBackDistance = 0.1f;
    [SerializeField] private float scaleAmount = 0.9f;
    [SerializeField] private float animationDuration = 0.3f;
    [SerializeField] private Color targetColor = Color.red;

    [Header("Toggle Animation Effects")]
    [SerializeField] private bool enablePositionChange = true;
    [SerializeField] private bool enableScaleChange = true;
    [SerializeField] private bool enableColorChange = true;

    public UnityEvent OnAnimationEnd;

    private Vector3 originalPosition, originalScale;
    private Color originalColor;
    private bool isAnimating = false;
    private Renderer objectRenderer;

    [SerializeField] private PhotonView photonView;

    private void Awake()
    {
        // A PhotonView assigned in the inspector is kept, and only a missing one is looked up.
        if (photonView != null)
            return;

        photonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        originalPosition = transform.localPosition;
        originalScale = transform.localScale;
        objectRenderer = GetComponent<Renderer>();

        if (objectRenderer)
        {
            // Reading material gives this renderer its own material instance, so the stored color
            // belongs to this object alone.
            originalColor = objectRenderer.material.color;
        }
    }

    public void PlayPushBackAnimation()
    {
        if (isAnimating || (!enablePositionChange && !enableScaleChange && !enableColorChange))
            return;

        isAnimating = true;

        // Subtracts the current world-space forward, scaled by pushBackDistance, from the stored
        // local position.
        Vector3 targetPosition = enablePositionChange
            ? originalPosition - transform.forward * pushBackDistance
            : originalPosition;
        Vector3 targetScale = enableScaleChange ? originalScale * scaleAmount : originalScale;

        if (enablePositionChange)
            LeanTween.moveLocal(gameObject, targetPosition, animationDuration);

        if (enableScaleChange)
            LeanTween.scale(gameObject, targetScale, animationDuration);

        if (enableColorChange && objectRenderer)
        {
            LeanTween.color(gameObject, targetColor, animationDuration).setOnComplete(() =>
            {
                LeanTween.moveLocal(gameObject, originalPosition, animationDuration);
                LeanTween.scale(gameObject, originalScale, animationDuration);
                LeanTween.color(gameObject, originalColor, animationDuration).setOnComplete(() =>
                {
                    isAnimating = false;
                    OnAnimationEnd?.Invoke();
                });
            });
        }
        else
        {
            // Without a color tween, a delayed call of the same length triggers the return leg. In
            // this branch, completion is signalled by the scale tween.
            LeanTween.delayedCall(gameObject, animationDuration, () =>
            {
                LeanTween.moveLocal(gameObject, originalPosition, animationDuration);
                LeanTween.scale(gameObject, originalScale, animationDuration).setOnComplete(() =>
                {
                    isAnimating = false;
                    OnAnimationEnd?.Invoke();
                });
            });
        }
    }
}
