/*
 * Finds the nearest StepsManager at or above this object and, once disabled, routes that manager's
 * onPrevious event to this object's onStepPrevious event.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnStepPrevious : MonoBehaviour
{
    private StepsManager stepsManager;

    [SerializeField] public UnityEvent onStepPrevious;

    private void Awake()
    {
        if (stepsManager == null)
        {
            stepsManager = GetComponentInParent<StepsManager>();
        }
    }

    private void OnDisable()
    {
        // Clears every listener on the manager's onPrevious, including ones added by other
        // components, before adding this one.
        stepsManager.onPrevious.RemoveAllListeners();
        stepsManager.onPrevious.AddListener(() =>
        {
            onStepPrevious?.Invoke();
        });
    }
}
