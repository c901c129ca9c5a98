/*
 * Makes an object grabbable. On select it frees the Rigidbody, snaps the object so its grip point
 * sits on the controller, holds it there with a FixedJoint, and relays the chosen modifier
 * control's trigger events while held. On deselect it removes the joint and those listeners and
 * restores the kinematic flag read when the Rigidbody was first fetched, handing over the
 * controller's velocities when AddPhysics is set. Select and deselect must come in pairs with the
 * same controller, since listeners are removed only from the controller passed to OnDeselect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SolreTix;
using UnityEngine.Events;

public class PickupControl : SimpleMachine, IPickupable
{
    public MachineEvent OnSelectEvent;
    public MachineEvent OnDeselectEvent;
    public UnityEvent OnModifyControlBegan;
    public FloatEvent OnModifyControlValueChanged;
    public UnityEvent OnModifyControlEnded;
    
    public Control.Type modifierControl = Control.Type.PrimaryButton;
    public bool invertUpAxis = false;
    private bool isKinematic;
    private Rigidbody rb;
    private List<Collider> colliders = new List<Collider>();
    public Transform GripTransformation;
    private FixedJoint joint;
    public MathAxis UpAxis = MathAxis.Y;
    [Tooltip("Set if the object is affected by gravity")]
    [SerializeField] private bool AddPhysics = false;
    private Transform originalParent;
    private Vector3? originalScale = null;


    #region Properties
    /// <summary>
    /// The body's kinematic flag as first read, not its current state.
    /// </summary>
    public bool IsKinematic
    {
        get
        {
            return isKinematic;
        }
    }
    /// <summary>
    /// The first access caches both the body and its kinematic flag. Start forces this access
    /// early, so the cached flag is the scene's setting rather than the one OnSelect sets.
    /// </summary>
    public Rigidbody Rigidbody
    {
        get
        {
            if (!rb)
            {
                rb = GetComponent<Rigidbody>();
                isKinematic = rb.isKinematic;
            }

            return rb;
        }
    }

    public SimpleMachine SharedMachine => this;

    public Transform Transform => gameObject.transform;

    /// <summary>
    /// Captured on the first read and returned unchanged after that, even if the scale later
    /// changes.
    /// </summary>
    public Vector3 OriginalScale
    {
        get
        {
            if (originalScale != null)
                return originalScale.Value;
            originalScale = transform.localScale;
            return originalScale.Value;
        }
    }

    /// <summary>
    /// Starts from the first collider's bounds, so the result encloses only the colliders.
    /// </summary>
    public Bounds Bounds
    {
        get
        {
            // The collider list is filled once, inactive children included. With no colliders, an
            // empty Bounds at the origin comes back.
            if (colliders.Count == 0)
                GetComponentsInChildren<Collider>(true, colliders);

            Bounds bound = colliders.Count > 0 ? colliders[0].bounds : new Bounds();
            foreach (Collider item in colliders)
            {
                bound.Encapsulate(item.bounds);
            }

            return bound;
        }
    }
    public Vector3 Center
    {
        get
        {
            if (colliders.Count == 0)
                GetComponentsInChildren<Collider>(true, colliders);

            // Only the first collider's centre, not the centre of Bounds.
            return colliders[0].bounds.center;
        }
    }
    #endregion


    public void Start()
    {
        _ = Rigidbody;
        originalParent = transform.parent;    
    }
    internal override void OnHoverBegin(ControllerInfo cInfo) => cInfo.SendImpulse(0.7f, 0.02f);

    internal override void OnSelect(ControllerInfo cInfo)
    {
        if (rb)
        {
            Rigidbody.isKinematic = false;
        }
        if (AddPhysics) 
        {
            rb.useGravity = false;
        }
        // The controller's forward and up (up flipped by invertUpAxis), times the inverse of the
        // grip's forward in local space, turn the object so the grip faces where the controller
        // faces. Only the grip's forward is matched, not its up.
        Quaternion upDirection = Quaternion.LookRotation((cInfo.Transform.position + cInfo.Transform.forward) - cInfo.Transform.position, cInfo.Transform.up * (invertUpAxis ? -1 : 1));
        Quaternion toTransformation = Quaternion.Inverse(Quaternion.LookRotation(transform.InverseTransformPoint(GripTransformation.forward + transform.position)));
        transform.rotation = upDirection * toTransformation;
        // Runs after the rotation so the grip offset is taken in the new orientation, which places
        // the grip exactly at the controller.
        transform.position = cInfo.Transform.position - (GripTransformation.position - transform.position);
        joint = this.gameObject.AddComponent<FixedJoint>();
        joint.connectedBody = cInfo.RB;
        joint.breakForce = Mathf.Infinity;
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedBegan.AddListener(this.OnTriggerBegan);
        cInfo.ControlInfo(modifierControl).TriggerValueChanged.AddListener(this.OnTriggerValueChanged);
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedEnded.AddListener(this.OnTriggerEnded);
        OnSelectEvent?.Invoke(info);
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        if (rb)
        {
            rb.isKinematic = isKinematic;
        }
        if (joint)
        {
            // Unhooking first releases the controller at once, since Destroy removes the joint
            // only later in the frame.
            if (joint.connectedBody)
                joint.connectedBody = null;
            Destroy(joint);
        }
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedBegan.RemoveListener(this.OnTriggerBegan);
        cInfo.ControlInfo(modifierControl).TriggerValueChanged.RemoveListener(this.OnTriggerValueChanged);
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedEnded.RemoveListener(this.OnTriggerEnded);
        
        if (AddPhysics)
        {
            rb.useGravity = true;
            // Gives the released object the controller's motion so it keeps moving as if thrown.
            rb.linearVelocity = cInfo.Velocity;
            rb.angularVelocity = cInfo.AngularVelocity;
        }
        OnDeselectEvent?.Invoke(info);
    }

    private void OnTriggerBegan(InteractorInfo info)
    {
        info.Cast<ControllerInfo>().SendImpulse(0.7f, 0.02f);
        OnModifyControlBegan?.Invoke();
    }

    private void OnTriggerEnded(InteractorInfo info)
    {
        info.Cast<ControllerInfo>().SendImpulse(0.7f, 0.02f);
        OnModifyControlEnded?.Invoke();
    }

    private void OnTriggerValueChanged(float value)
    {
        OnModifyControlValueChanged?.Invoke(value);
    }

    public MachineEvent SelectEvent() => OnSelectEvent;

    public MachineEvent DeselectEvent() => OnDeselectEvent;

    private void OnJointBreak(float breakForce)
    {
        InteractorDeselect(SharedInteractor);
    }
}
