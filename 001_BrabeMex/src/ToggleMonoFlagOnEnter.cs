/*
 * Sets the MonoFlag on this object true when any collider enters the trigger and false when any
 * collider leaves. With two colliders inside, the first exit already clears it.
 */
using UnityEngine;

[RequireComponent(typeof(TriggerHandler))]
[RequireComponent(typeof(MonoFlag))]
public class ToggleMonoFlagOnEnter : MonoBehaviour
{
    private TriggerHandler trigger;
    private MonoFlag flag;

    private void Awake()
    {
        flag = GetComponent<MonoFlag>();
        trigger = GetComponent<TriggerHandler>();

        trigger.anyColliderEvents.onTriggerEnter.AddListener((col) =>
        {
            flag.Set(true);
        });

        trigger.anyColliderEvents.onTriggerExit.AddListener((col) =>
        {
            flag.Set(false);
        });
    }
}
