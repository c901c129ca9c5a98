/*
 * Plays a LeanTween scale animation from a start scale to an end scale each time the object is
 * enabled. Either scale can be taken from the object's own scale in Awake.
 */
using NaughtyAttributes;
using UnityEngine;

public class ScaleOnSetActive : MonoBehaviour
{
    [SerializeField] bool useCurrentScaleAsStartScale;
    [SerializeField] bool useCurrentScaleAsEndScale;

    [SerializeField, HideIf(nameof(useCurrentScaleAsStartScale))] Vector3 startScale;
    [SerializeField, HideIf(nameof(useCurrentScaleAsEndScale))] Vector3 endScale;
    [SerializeField] float scaleTime;
    [SerializeField] LeanTweenType tweenType;

    void Awake()
    {
        // Awake runs before the first OnEnable, so this captures the authored scale rather than a
        // mid-tween one.
        if (useCurrentScaleAsStartScale)
        {
            startScale = transform.localScale;
        }

        if (useCurrentScaleAsEndScale)
        {
            endScale = transform.localScale;
        }
    }

    private void OnEnable()
    {
        // Cancels every tween on this object so a re-enable mid-animation does not leave two scale
        // tweens running.
        LeanTween.cancel(gameObject);
        transform.localScale = startScale;
        LeanTween.scale(gameObject, endScale, scaleTime).setEase(tweenType);
    }
}
