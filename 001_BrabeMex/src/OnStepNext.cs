/*
 * Finds the nearest StepsManager at or above this object on Awake and exposes an inspector event,
 * onStepNext.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnStepNext : MonoBehaviour
{
    private StepsManager stepsManager;
    [SerializeField] public UnityEvent onStepNext;

    private void Awake()
    {
        if (stepsManager == null)
        {
            stepsManager = GetComponentInParent<StepsManager>();
        }
    }
}
