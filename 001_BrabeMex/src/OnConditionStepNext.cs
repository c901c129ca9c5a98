/*
 * Calls Next on the nearest StepsManager above this object whenever the required MonoCondition
 * raises onCondition.
 */
using UnityEngine;

[RequireComponent(typeof(MonoCondition))]
public class OnConditionStepNext : MonoBehaviour
{
    private MonoCondition condition;
    StepsManager stepManager;
    void Awake()
    {
        condition = GetComponent<MonoCondition>();
        // The search starts at the parent, so a StepsManager on this object itself is skipped, and
        // a root object has no parent to search from.
        stepManager = transform.parent.GetComponentInParent<StepsManager>();
        condition.onCondition.AddListener(() =>
        {
            stepManager.Next();
        });
    }
}
