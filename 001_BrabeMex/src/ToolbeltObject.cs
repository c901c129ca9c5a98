/*
 * Base for grabbable tool-belt items that stay kinematic while stowed. They start physics on the
 * first hand's grab and return to their remembered transform when the last hand lets go.
 * Subclasses extend the OnToolGrabbed and OnToolReleased hooks, and an optional UseReferenceTag is
 * enabled only while the tool is held.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Grabbable), typeof(RememberTransform))]
public class ToolbeltObject : MonoBehaviour
{
    protected Grabbable grabbable;
    protected RememberTransform preserveLocation;
    protected Rigidbody body;
    protected UseReferenceTag useRefTag;

    [SerializeField]
    public UnityEvent onGrab;
    [SerializeField] public UnityEvent onRelease;

    protected virtual void Awake()
    {
        grabbable = GetComponent<Grabbable>();
        body = GetComponent<Rigidbody>();

        preserveLocation = GetComponent<RememberTransform>();
        // Set in Awake, before Start runs.
        preserveLocation.forceParentInit = true;

        TryGetComponent(out useRefTag);
    }

    protected virtual void Start()
    {
        grabbable.onGrab.AddListener(HandleGrab);
        grabbable.onRelease.AddListener(HandleRelease);

        if(useRefTag != null)
        {
            onGrab.AddListener(() => { useRefTag.enabled = true; } );
            onRelease.AddListener(() => { useRefTag.enabled = false; });
        }

        // Tools start frozen in place until first grabbed.
        body.isKinematic = true;
    }

    protected virtual void OnDestroy()
    {
        if (grabbable != null)
        {
            grabbable.onGrab.RemoveListener(HandleGrab);
            grabbable.onRelease.RemoveListener(HandleRelease);
        }
    }

    protected virtual void HandleGrab(Hand hand, Grabbable grabbed)
    {
        // Only the first hand starts the grab; a second hand grabbing does not repeat it.
        if (grabbable.HeldCount() != 1)
            return;

        body.isKinematic = false;
        OnToolGrabbed();
        onGrab?.Invoke();
    }

    protected virtual void HandleRelease(Hand hand, Grabbable grabbed)
    {
        // Only the last hand letting go counts as a release.
        if (grabbable.HeldCount() != 0)
            return;

        OnToolReleased();
        onRelease?.Invoke();
    }

    protected virtual void OnToolGrabbed() { }
    /// <summary>
    /// Overrides that skip the base call leave the body non-kinematic and the tool where it was
    /// dropped.
    /// </summary>
    protected virtual void OnToolReleased()
    {
        body.isKinematic = true;
        preserveLocation.ResetToInitial();
    }
}
