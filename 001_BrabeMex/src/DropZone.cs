/*
 * Snaps pickupable objects into a fixed pose inside a trigger volume and tints this zone's
 * renderer to show whether it is empty, hovered or filled. An object entering the trigger that
 * passes IsSnappable is parked in snappingObjects, and the zone listens for its deselect event.
 * Releasing the object there moves it into snappedObjects and places it at snapTransformation.
 * Grabbing it again moves it back to snapping, and leaving the trigger drops it from whichever set
 * holds it. Both dictionaries are keyed by the object's SharedMachine. The select and deselect
 * listeners are added and removed in step with that membership.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SolreTix;

public class DropZone : MonoBehaviour
{
    [SerializeField]
    private bool allowMultiple = true;
    [SerializeField]
    private bool resizeToBounds;
    [SerializeField]
    private bool allowDrop = true;
    [SerializeField]
    private bool setKinematic;
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("renderer")]
    private Renderer renderComponent;
    [SerializeField]
    [Tooltip("Sets transform the pickupable object will be snapped to. If null, defaults to this GameObject's transform.")]
    private Transform snapTransformation;
    /// <summary>
    /// Set to true in Start when snapableTag is non-empty.
    /// </summary>
    private bool tagEnabled;

    public bool AllowsMultiple => allowMultiple;

    public string SnapableTag
    {
        get
        {
            return snapableTag;
        }
        // The setter ignores assignments while any object is snapped, so the tag cannot change
        // under a snapped object.
        set
        {
            if (isEmpty)
            {
                snapableTag = value;
            }
        }
    }

    [SerializeField]
    private List<GameObject> startingSnappedObjects = new List<GameObject>();

    /// <summary>
    /// A collection of pickupable Objects that are currently in this DropZone.
    /// The Keys are SimpleMachines within the pickupable Objects and the Values are the pickupable Objects themselves.
    /// </summary>
    private Dictionary<SimpleMachine, IPickupable> snappingObjects = new Dictionary<SimpleMachine, IPickupable>();

    /// <summary>
    /// A collection of pickupable Objects that are currently in this DropZone.
    /// The Keys are SimpleMachines within the pickupable Objects and the Values are the pickupable Objects themselves.
    /// </summary>
    private Dictionary<SimpleMachine, IPickupable> snappedObjects = new Dictionary<SimpleMachine, IPickupable>();

    [SerializeField]
    [Tooltip("Set tag required for object to be snapped. Leave empty if any tag is acceptable.")]
    private string snapableTag = "";

    [SerializeField]
    private Color defaultColor = new Color(1, 1, 1, 0.3f);
    [SerializeField]
    private Color highlightColor = new Color(1, 1, 1, 0.5f);
    [SerializeField]
    private Color snappedColor = new Color(1, 1, 1, 0);

    public Event OnSnap;
    public Event OnRelease;

    [System.Serializable]
    public class Event : UnityEvent<IPickupable>
    {

    }

    /// <summary>
    /// Write-only shortcut to the material cached in Start, so assigning a colour before Start has
    /// run has no material to write to.
    /// </summary>
    private Color Color { set => material.color = value; }

    private Material material;
    private Collider colliderComponent;

    // Start is called before the first frame update
    void Start()
    {
        colliderComponent = GetComponent<Collider>();

        // Renderer.material gives this renderer its own material instance, so tint changes affect
        // only this zone.
        material = renderComponent.material;

        if (snapTransformation == null)
        {
            snapTransformation = gameObject.GetComponent<Transform>();
        }

        if (snapableTag != "")
        {
            tagEnabled = true;
        }

        // With starting objects the zone begins hidden and filled. Each object still goes through
        // Add and must pass IsSnappable to be snapped.
        if (startingSnappedObjects.Count > 0)
        {
            // hide this object
            renderComponent.enabled = false;

            // Snaps starting pickupable objects.
            foreach (var obj in startingSnappedObjects)
            {
                var pickupable = (IPickupable)obj.GetComponent(typeof(IPickupable));
                Add(pickupable);
            }
        }
        else
        {
            Color = defaultColor;
            Debug.Log("SetColor", this);
        }
    }

    /// <summary>
    /// Counts only snapped objects; objects hovering in the trigger do not make the zone non-empty.
    /// </summary>
    public bool isEmpty => snappedObjects.Count == 0;

    /// <summary>
    /// Snaps directly, skipping the trigger path and the allowDrop check. The object's machine must
    /// not already be snapped, since Dictionary.Add in SnapObject throws on a duplicate key.
    /// </summary>
    public bool Add(IPickupable pickupable)
    {
        if (pickupable.IsSnappable(this))
        {
            SnapObject(pickupable);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only drops the entry and raises OnRelease, restoring the default tint if the zone becomes
    /// empty; the object itself is not moved.
    /// </summary>
    public bool Remove(IPickupable pickupable)
    {
        if (snappedObjects.ContainsKey(pickupable.SharedMachine))
        {
            RemoveSnappedObject(pickupable);
            return true;
        }

        return false;
    }

    void OnTriggerEnter(Collider other)
    {
        // Searches the collider's object and its parents, so a child collider of a pickupable
        // resolves to that pickupable.
        var pickupable = (IPickupable)other.gameObject.GetComponentInParent(typeof(IPickupable));

        if (pickupable.IsSnappable(this))
        {
            ValidTriggerEnter(pickupable);
        }
    }

    private void ValidTriggerEnter(IPickupable pickupable)
    {
        // The guards keep one entry and one OnDeselect subscription per machine, even when several
        // child colliders enter or an already snapped object re-enters.
        if (!allowDrop) return;
        if (snappedObjects.ContainsKey(pickupable.SharedMachine)) return;
        if (snappingObjects.ContainsKey(pickupable.SharedMachine)) return;
        snappingObjects.Add(pickupable.SharedMachine, pickupable);

        // Dropping the object while it is still in the zone fires this listener, which completes
        // the snap.
        pickupable.DeselectEvent().AddListener(OnDeselect);
        Color = highlightColor;
        renderComponent.enabled = true;
        // Each ?. step lets a missing machine or interactor skip the impulse instead of stopping
        // the highlight.
        pickupable?.SharedMachine?.SharedInteractor.Cast<ControllerInfo>()?.SendImpulse(0.7f, 0.2f);
    }

    private void OnDeselect(MachineInfo info)
    {
        // Deselects of machines that are not hovering here are ignored. The listener is removed
        // before snapping so a later deselect cannot snap the object twice.
        if (snappingObjects.TryGetValue(info.Machine, out var pickupable))
        {
            pickupable.DeselectEvent().RemoveListener(OnDeselect);
            snappingObjects.Remove(info.Machine);
            SnapObject(pickupable);
        }
    }

    private void SnapObject(IPickupable pickupable)
    {
        Debug.Log(pickupable.Transform.gameObject.name);
        if (setKinematic)
        {
            pickupable.Rigidbody.isKinematic = true;
        }
        if (resizeToBounds)
        {
            pickupable.FitBounds(colliderComponent);
        }
        // The object is registered as snapped before it is moved, and the OnSelect listener lets a
        // later grab release it.
        snappedObjects.Add(pickupable.SharedMachine, pickupable);
        pickupable.SelectEvent().AddListener(OnSelect);

        var thisCollider = GetComponent<Collider>();
        thisCollider.enabled = false; // disable collider in dropzone while snapping

        // Snap position
        pickupable.Transform.position = snapTransformation.position;
        pickupable.Transform.rotation = snapTransformation.rotation;

        thisCollider.enabled = true; // enable collider in dropdone after snapping

        Color = snappedColor;
        renderComponent.enabled = false;
        // Raised after the pose is set, so listeners see the object in its snapped position.
        OnSnap?.Invoke(pickupable);
    }

    void OnSelect(MachineInfo info)
    {
        // A grab while still inside the trigger removes the object from snappedObjects and hands
        // it back to ValidTriggerEnter, making it hover again so another drop re-snaps it. If
        // allowDrop is false it is only released.
        if (snappedObjects.TryGetValue(info.Machine, out var pickupable))
        {
            if (resizeToBounds)
            {
                pickupable.ResetScale();
            }
            Debug.Log("Select: " + info.Machine.gameObject.name);
            snappedObjects.Remove(info.Machine);
            ValidTriggerEnter(pickupable);
            pickupable.SelectEvent().RemoveListener(OnSelect);
            OnRelease?.Invoke(pickupable);
        }
    }

    private void RemoveSnappedObject(IPickupable pickupable)
    {
        snappedObjects.Remove(pickupable.SharedMachine);
        Debug.Log("Snap Removed Count: " + snappedObjects.Count);

        // The tint returns to default only when the last snapped object leaves.
        if (snappedObjects.Count == 0)
        {
            Color = defaultColor;
            renderComponent.enabled = true;
        }

        OnRelease?.Invoke(pickupable);
    }

    private void OnTriggerExit(Collider other)
    {
        // Same lookup as OnTriggerEnter, so enter and exit resolve to the same pickupable for a
        // given collider.
        var pickupable = (IPickupable)other.gameObject.GetComponentInParent(typeof(IPickupable));

        if (pickupable.IsSnappable(this))
        {
            OnValidTriggerExit(pickupable);
        }
    }

    private void OnValidTriggerExit(IPickupable pickupable)
    {
        if (snappedObjects.ContainsKey(pickupable.SharedMachine))
        {
            RemoveSnappedObject(pickupable);
        }
        else if (snappingObjects.ContainsKey(pickupable.SharedMachine))
        {
            pickupable.DeselectEvent().RemoveListener(OnDeselect);
            snappingObjects.Remove(pickupable.SharedMachine);
        }
        // Visual priority after removal: any hovering object shows the highlight; otherwise an
        // empty zone shows the default tint; otherwise the zone is hidden. For example, if one
        // object is snapped and a second hovering one leaves, the zone is hidden with
        // snappedColor.
        if (snappingObjects.Count > 0)
        {
            Color = highlightColor;
            renderComponent.enabled = true;
            return;
        }

        if (snappedObjects.Count == 0)
        {
            Color = defaultColor;
            renderComponent.enabled = true;
            return;
        }

        Color = snappedColor;
        renderComponent.enabled = false;
    }
}
