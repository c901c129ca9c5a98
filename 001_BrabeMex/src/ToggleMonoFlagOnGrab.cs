/*
 * Keeps the MonoFlag on this object true while the grabbable is held. GrabbableExtraEvents sets it
 * on the first grab and clears it on the last release.
 */
using Autohand;
using UnityEngine;
[RequireComponent(typeof(MonoFlag))]
[RequireComponent(typeof(Grabbable))]
[RequireComponent(typeof(GrabbableExtraEvents))]
public class ToggleMonoFlagOnGrab : MonoBehaviour
{
    MonoFlag flag;
    Grabbable grab;
    GrabbableExtraEvents extraEvents;

    private void Awake()
    {
        flag = GetComponent<MonoFlag>();
        grab = GetComponent<Grabbable>();
        extraEvents = GetComponent<GrabbableExtraEvents>();
    }

    private void Start()
    {
        // Listeners are added in Start, after Awake has fetched each component.
        extraEvents.OnFirstGrab.AddListener((hand, grab) =>
        {
            flag.Set(true);
        });

        extraEvents.OnLastRelease.AddListener((hand, grab) =>
        {
            flag.Set(false);
        });
    }
}
