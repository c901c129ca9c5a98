/*
 * Keeps static references to the left and right devices so any code can read their world pose, and
 * keeps each device's position, velocity, angular velocity and rotation with change events. Each
 * setter stores the new value and raises two events only when the value differs: first an event
 * carrying the device's InteractorInfo, then one carrying just the new value. TrackedDeviceInfo
 * reads these values and events straight from the device it wraps. Awake creates that info object,
 * and Info returns it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedDevice : Interactor
{
    #region XR Utility
    /// <summary>
    /// Set by Register; a later registration for the same side replaces the earlier device.
    /// </summary>
    static TrackedDevice leftDevice;
    static TrackedDevice rightDevice;

    /// <summary>
    /// Returns the registered device's transform position for Left or Right. Any other type, or a
    /// side with no device or a destroyed one, gives Vector3.zero, because Unity's bool check on an
    /// Object is false for destroyed objects.
    /// </summary>
    public static Vector3 WorldPosition(VRInputDeviceType deviceType)
    {
        if (deviceType == VRInputDeviceType.Left && leftDevice)
            return leftDevice.transform.position;
        if (deviceType == VRInputDeviceType.Right && rightDevice)
            return rightDevice.transform.position;
        return Vector3.zero;
    }

    /// <summary>
    /// Same lookup as WorldPosition, falling back to Quaternion.identity.
    /// </summary>
    public static Quaternion WorldOrientation(VRInputDeviceType hand)
    {
        if (hand == VRInputDeviceType.Left && leftDevice)
            return leftDevice.transform.rotation;
        if (hand == VRInputDeviceType.Right && rightDevice)
            return rightDevice.transform.rotation;
        return Quaternion.identity;
    }
    #endregion

    #region Monobehaviour and Event Handling
    /// <summary>
    /// These events pass the whole InteractorInfo, so a listener can read every tracked value; the
    /// typed events below pass only the value that changed.
    /// </summary>
    public InteractorInfoEvent FullPositionChanged = new InteractorInfoEvent();
    public InteractorInfoEvent FullVelocityChanged = new InteractorInfoEvent();
    public InteractorInfoEvent FullAngularVelocityChanged = new InteractorInfoEvent();
    public InteractorInfoEvent FullRotationChanged = new InteractorInfoEvent();

    Vector3 position;
    public SolreTix.Vector3Event PositionChanged;
    Vector3 velocity;
    public SolreTix.Vector3Event VelocityChanged;
    Vector3 angularVelocity;
    public SolreTix.Vector3Event AngularVelocityChanged;
    Quaternion rotation;
    public SolreTix.QuaternionEvent RotationChanged;

    TrackedDeviceInfo info;

    /// <summary>
    /// Info returns null until this has run, so events raised earlier carry null.
    /// </summary>
    internal virtual void Awake()
    {
        info = new TrackedDeviceInfo(this);
    }

    /// <summary>
    /// Types other than Left or Right are ignored. Nothing clears the static slot afterwards; a
    /// destroyed device simply reads as missing in the static lookups.
    /// </summary>
    public void Register(VRInputDeviceType vrInputDeviceType)
    {
        if (vrInputDeviceType == VRInputDeviceType.Left)
        {
            leftDevice = this;
        }
        else if (vrInputDeviceType == VRInputDeviceType.Right)
        {
            rightDevice = this;
        }
    }
    #endregion

    #region Tracked Device Properties
    public Vector3 Position
    {
        get => position;
        set
        {
            // Unity's Vector3 == is approximate, so tiny changes count as no change and raise no
            // events.
            if (position == value) return;
            position = value;
            // The field is stored before either event fires, so listeners that read Info already
            // see the new value.
            FullPositionChanged?.Invoke(Info);
            PositionChanged?.Invoke(position);
        }
    }

    public Vector3 Velocity
    {
        get => velocity;
        set
        {
            if (velocity == value) return;
            velocity = value;
            FullVelocityChanged?.Invoke(Info);
            VelocityChanged?.Invoke(velocity);
        }
    }

    public Vector3 AngularVelocity
    {
        get => angularVelocity;
        set
        {
            if (angularVelocity == value) return;
            angularVelocity = value;
            FullAngularVelocityChanged?.Invoke(Info);
            AngularVelocityChanged?.Invoke(angularVelocity);
        }
    }

    public Quaternion Rotation
    {
        get => rotation;
        set
        {
            // Quaternion == compares through the dot product, so near-identical rotations raise
            // nothing.
            if (rotation == value) return;
            rotation = value;
            FullRotationChanged?.Invoke(Info);
            RotationChanged?.Invoke(rotation);
        }
    }
    #endregion

    #region Extend Interactor
    public override InteractorInfo Info => info;

    /// <summary>
    /// Adds to the inherited Interactables collection; ExitInteractable removes the same entry.
    /// </summary>
    internal override void EnterInteractable(Interactable interactable)
    {
        Interactables.Add(interactable);
    }

    internal override void ExitInteractable(Interactable interactable)
    {
        Interactables.Remove(interactable);
    }
    #endregion
}

public class TrackedDeviceInfo : InteractorInfo
{
    public readonly InfoType type;
    internal TrackedDevice interactor;
    /// <summary>
    /// The as cast yields null for an Interactor that is not a TrackedDevice, and every member
    /// below would then throw.
    /// </summary>
    public TrackedDeviceInfo(Interactor interactor) => this.interactor = interactor as TrackedDevice;

    /// <summary>
    /// Each member reads the device live, so values are current, not captured at construction.
    /// </summary>
    public Vector3 Position => interactor.Position;
    public SolreTix.Vector3Event PositionChanged => interactor.PositionChanged;
    public InteractorInfoEvent FullPositionChanged => interactor.FullPositionChanged;

    public Vector3 Velocity => interactor.Velocity;
    public SolreTix.Vector3Event VelocityChanged => interactor.VelocityChanged;
    public InteractorInfoEvent FullVelocityChanged => interactor.FullVelocityChanged;

    public Vector3 AngularVelocity => interactor.AngularVelocity;
    public SolreTix.Vector3Event AngularVelocityChanged => interactor.AngularVelocityChanged;
    public InteractorInfoEvent FullAngularVelocityChanged => interactor.FullAngularVelocityChanged;

    public Quaternion Rotation => interactor.Rotation;
    public SolreTix.QuaternionEvent RotationChanged => interactor.RotationChanged;
    public InteractorInfoEvent FullRotationChanged => interactor.FullRotationChanged;

    public Transform Transform => interactor.transform;
}
