/*
 * Fires radioEvent once, on the first LateUpdate where the slider's normalized value reaches the
 * threshold; with a range of 0 to 10 and threshold 0.9, a value of 9 triggers it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RadioComplete : MonoBehaviour
{
    [SerializeField] private Slider slider;

    public UnityEvent radioEvent;

    [SerializeField, Range(0.5f, 1.0f)]
    private float completionThreshold = 0.9f;

    private bool hasTriggered;

    private void LateUpdate()
    {
        if (hasTriggered || slider == null) return;
        if (slider.normalizedValue >= completionThreshold)
        {
            hasTriggered = true;
            radioEvent?.Invoke();
        }
    }
}
