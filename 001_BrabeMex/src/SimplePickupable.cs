/*
 * Makes an object grabbable by a controller by pairing a SimpleMachine with a swappable
 * PickupInteraction strategy that either joins the object to the controller with a FixedJoint or
 * reparents it under the controller. On select it makes the rigidbody non-kinematic, fires
 * OnSelectEvent, initialises and runs the strategy, then subscribes each InteractionModifier to
 * the controller's controls. On deselect it restores the cached kinematic flag, optionally hands
 * the controller's velocity to the body, detaches through the strategy and unsubscribes the
 * modifiers. The kinematic flag is cached on the first read of the Rigidbody property, so Start
 * reads it before any select can change it.
 */
using Autohand;
using SolreTix;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class SimplePickupable : SimpleMachine, IPickupable
{
    /// <summary>
    /// When assigned, OnEnable enters and selects with this controller's Info, so the object starts
    /// out held.
    /// </summary>
    public Controller startingInteractable;

    public MachineEvent OnSelectEvent;
    public MachineEvent OnDeselectEvent;
    /// <summary>
    /// Overwritten on every select with the Rigidbody on the selecting interactor.
    /// </summary>
    public Rigidbody handRb;


    /// <summary>
    /// SerializeReference lets the concrete subclass and its own fields be saved; OnValidate
    /// replaces the instance whenever it is missing or of the wrong type.
    /// </summary>
    [SerializeReference]
    PickupInteraction pickupInteraction;

    /// <summary>
    /// Captured once, on the first successful Rigidbody read, and written back on deselect.
    /// </summary>
    private bool isKinematic;
    private Rigidbody rb;
    [SerializeField] PickupInteraction.Type InteractionType = PickupInteraction.Type.FixedJoint;
    private FixedJoint joint;

    /// <summary>
    /// With this set, select turns gravity off, and deselect turns it back on and copies the
    /// controller's linear and angular velocity so the object can be thrown.
    /// </summary>
    [SerializeField, Tooltip("Set if the object is affected by gravity")] bool AddPhysics = false;
    /// <summary>
    /// Runs on inspector edits: the static Validate fails on a null strategy, a missing GameObject
    /// or a type mismatch, and GetObject then builds a fresh instance. For example, switching
    /// InteractionType from FixedJoint to ParentChild discards the old strategy and its settings.
    /// </summary>
    void OnValidate ()
    {
        if(!PickupInteraction.Validate(pickupInteraction, InteractionType))
        {
            pickupInteraction = PickupInteraction.GetObject(InteractionType, gameObject);
        }
    }

    public bool IsKinematic => isKinematic;

    /// <summary>
    /// Lazily fetches and caches the component. isKinematic is recorded only at that first fetch,
    /// so later changes made by OnSelect are never taken as the original. OnDeselect reads the rb
    /// field directly, which stays null until this property has run.
    /// </summary>
    public Rigidbody Rigidbody
    {
        get
        {
            if (!rb)
            {
                rb = GetComponent<Rigidbody>();

                if (rb)
                {
                    isKinematic = rb.isKinematic;
                }
            }
            return rb;
        }
    }

    [NaughtyAttributes.ReorderableList]
    public List<InteractionModifier> interactionModifiers = new List<InteractionModifier>();

    public SimpleMachine SharedMachine => this;

    public Transform Transform => gameObject.transform;

    /// <summary>
    /// Nullable so the first read of OriginalScale freezes the localScale at that moment; later
    /// scale changes do not alter it.
    /// </summary>
    private Vector3? originalScale;
    public Vector3 OriginalScale
    {
        get
        {
            if (originalScale.HasValue)

            {
                return originalScale.Value;
            }

            originalScale = transform.localScale;

            return originalScale.Value;
        }
    }

    /// <summary>
    /// Fills the collider cache from all children, inactive ones included, only while it is empty,
    /// so colliders added after the first read are not counted.
    /// </summary>
    public Bounds Bounds
    {
        get
        {
            if(colliders.Count == 0)
            {
                GetComponentsInChildren<Collider>(true, colliders);
            }

            return colliders.Encapsulate(true);
        }
    }
    public Vector3 Center
    {
        get
        {
            if (colliders.Count == 0)
            {
                GetComponentsInChildren<Collider>(true, colliders);
            }

            return colliders.Encapsulate(true).center;
        }
    }

    private List<Collider> colliders = new List<Collider>();
    #region Task Interface



    #endregion
    #region Monobehviour functions
    public void Start()
    {
        // Read only for its side effect of caching rb and the original isKinematic.
        var t = Rigidbody;

        // Init is guarded by the initialized flag, so the repeat call in OnSelect does no one-time
        // setup twice.
        pickupInteraction.Init();
    }

    public void OnEnable()
    {
        if (startingInteractable)
        {
            Debug.Log(name);
            InteractorInfo info = startingInteractable.Info;
            if (info != null)
            {
                // Enter runs before Select, the same order as a hover followed by a grab.
                InteractorEnter(info);
                InteractorSelect(info);
            }
        }
    }
    #endregion

    #region Interactable Events
    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.2f);
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        handRb = cInfo.interactor.GetComponent<Rigidbody>();

        if (activeInteractors.Count > 1)
        {
            ForceRelease();
        }

        if (Rigidbody)
        {


            // Non-kinematic so the joint can move the body.
            Rigidbody.isKinematic = false;
            if (AddPhysics)
            {
                rb.useGravity = false;
            }
        }


        OnSelectEvent?.Invoke(info);
        // Covers a select that arrives before Start has initialised the strategy, for example from
        // OnEnable.
        pickupInteraction.Init();
        pickupInteraction.OnSelect(cInfo);


        // Each modifier listens to its control only for the length of the grab.
        foreach (var mod in interactionModifiers)
        {
            mod.Sub(cInfo);
        }
    }
    internal override void OnDeselect(ControllerInfo cInfo)
    {
        if (rb)
        {
            // Restores the flag captured on the first Rigidbody read, not the value OnSelect set.
            rb.isKinematic = isKinematic;

            if (AddPhysics)
            {
                rb.useGravity = true;
                rb.linearVelocity = cInfo.Velocity;
                rb.angularVelocity = cInfo.AngularVelocity;
            }
        }

        OnDeselectEvent?.Invoke(info);

        // The strategy removes its joint or restores the parent.
        pickupInteraction.OnDeselect(cInfo);


        foreach (var mod in interactionModifiers)
        {
            mod.Unsub(cInfo);
        }

        if (rb)
        {
            if (AddPhysics)
            {
                Debug.Log(cInfo.Velocity);
                rb.useGravity = true;
                rb.linearVelocity = cInfo.Velocity;
                rb.angularVelocity = cInfo.AngularVelocity;
            }

        }
    }
    #endregion

    #region Joint

    /// <summary>
    /// Unity message sent when a joint on this GameObject breaks. It releases the current
    /// interactor. The joints the fixed-joint strategy creates have infinite break force.
    /// </summary>
    private void OnJointBreak(float breakForce)
    {
        if (SharedInteractor != null)
        {
            InteractorDeselect(SharedInteractor);
        }
    }
    #endregion

    #region IPickupable


    /// <summary>
    /// IPickupable accessors that expose the inspector events.
    /// </summary>
    public MachineEvent SelectEvent()
    {
        return OnSelectEvent;
    }

    public MachineEvent DeselectEvent()
    {
        return OnDeselectEvent;
    }
    #endregion

    /// <summary>
    /// Draws the combined collider bounds as a green box with a dot at their centre, and a red dot
    /// at the pivot, showing how far the pivot is from the visual centre.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        var bounds = Bounds;
        Gizmos.DrawWireCube(Center, bounds.size);
        Gizmos.DrawSphere(Center, 0.01f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.01f);
    }
}

/// <summary>
/// Base for the attach strategies. It keeps a serialized reference to the object it moves, and
/// subclasses implement hover, select and deselect.
/// </summary>
public abstract class PickupInteraction
{
    public abstract Type InteractionType { get; }

    /// <summary>
    /// The fixed-joint strategy unparents the object on select; the parent-child strategy skips
    /// restoring the original parent on deselect.
    /// </summary>
    public bool removeFromParent = false;

    protected bool initialized = false;

    [SerializeField]
    protected GameObject gameObject;

    public abstract void OnHoverBegin(ControllerInfo cInfo);
    public abstract void OnHoverEnd(ControllerInfo cInfo);
    public abstract void OnSelect(ControllerInfo cInfo);
    public abstract void OnDeselect(ControllerInfo cInfo);

    public PickupInteraction(GameObject gameObject)
    {
        this.gameObject = gameObject;
    }

    protected Transform transform => gameObject.transform;

    /// <summary>
    /// Returns true only on the first call, so overrides can tell whether to run their one-time
    /// setup.
    /// </summary>
    public virtual bool Init()
    {
        if(initialized)
        {
            return false;
        }
        else
        {
            initialized = true;
        }

        return true;
    }
    public virtual bool Validate(Type type)
    {
        return InteractionType == type;
    }
    public static bool Validate(PickupInteraction interaction, Type type)
    {
        if(interaction == null || !interaction.gameObject)
        {
            return false;
        }

        return interaction.Validate(type);
    }



    /// <summary>
    /// Wraps Object.Destroy because this plain class is not a UnityEngine.Object.
    /// </summary>
    public void Destroy(UnityEngine.Object obj)
    {
        UnityEngine.Object.Destroy(obj);
    }
    /// <summary>
    /// Unrecognised enum values fall through to the fixed-joint strategy.
    /// </summary>
    public static PickupInteraction GetObject(Type type, GameObject gameObject)
    {
        switch (type)
        {
            case Type.ParentChild:
                return new ParentChildPickupInteraction(gameObject);
            case Type.FixedJoint:
            default:
                return new FixedJointPickupInteraction(gameObject);
        }
    }
    public enum Type
    {
        ParentChild,
        FixedJoint,
    }
}

[Serializable]
public class FixedJointPickupInteraction : PickupInteraction
{
    /// <summary>
    /// Logs a missing Rigidbody but still returns only the type match, so a missing body alone does
    /// not cause replacement.
    /// </summary>
    public override bool Validate(Type type)
    {
        if(!gameObject.GetComponent<Rigidbody>())
        {
            Debug.LogError($"PickUpInteraction Requires RigidBody", gameObject);
        }

        return base.Validate(type);
    }
    public override Type InteractionType => Type.FixedJoint;

    public bool invertUpAxis;
    public MathAxis UpAxis = MathAxis.Y;

    /// <summary>
    /// When set, the object is turned and moved so this grip point sits on the controller.
    /// </summary>
    public Transform GripTransformation;

    private FixedJoint joint;
    public FixedJointPickupInteraction(GameObject gameObject) : base (gameObject)
    {

    }

    public override void OnSelect(ControllerInfo cInfo)
    {
        if(removeFromParent)
        {
            transform.SetParent(null, true);
        }


        if (GripTransformation)
        {
            // The look direction works out to the controller's forward, with the controller's up
            // vector as up, flipped when invertUpAxis is set.
            var newRotation = Quaternion.LookRotation(cInfo.Transform.position + cInfo.Transform.forward - cInfo.Transform.position, cInfo.Transform.up * (invertUpAxis ? -1 : 1));

            // Expresses the grip's forward in the object's local space and inverts the rotation
            // that looks along it. Multiplying by this cancels the grip's local facing, so the
            // grip, not the object, ends up facing the controller's forward.
            var offsetRotation = Quaternion.Inverse(Quaternion.LookRotation(transform.InverseTransformPoint(GripTransformation.forward + transform.position)));

            transform.rotation = newRotation * offsetRotation;

            // Reads the grip position after the new rotation, then shifts the object by the
            // grip-to-pivot offset so the grip lands on the controller.
            transform.position = cInfo.Transform.position - (GripTransformation.position - transform.position);
        }

        // Removes any earlier joint first. connectedBody is cleared at once because Object.Destroy
        // only takes effect later in the frame.
        if (joint)
        {
            if (joint.connectedBody)
            {
                joint.connectedBody = null;
            }

            Destroy(joint);
            joint = null;
        }

        joint = gameObject.AddComponent<FixedJoint>();
        joint.connectedBody = cInfo.RB;
        // Infinite break force stops the joint from breaking under load.
        joint.breakForce = float.PositiveInfinity;
    }

    public override void OnDeselect(ControllerInfo cInfo)
    {
        if (joint)
        {
            if (joint.connectedBody)
            {
                joint.connectedBody = null;
            }

            Destroy(joint);
            joint = null;
        }
    }

    public override void OnHoverBegin(ControllerInfo cInfo)
    {
    }

    public override void OnHoverEnd(ControllerInfo cInfo)
    {
    }
}

[Serializable]
public class ParentChildPickupInteraction : PickupInteraction
{

    public override Type InteractionType => Type.ParentChild;

    /// <summary>
    /// Recorded during the first Init and restored on deselect.
    /// </summary>
    Transform originalParent;
    public ParentChildPickupInteraction(GameObject gameObject) : base(gameObject)
    {

    }

    public override bool Init()
    {

        if (!base.Init())
        {
            return false;
        }

        originalParent = transform.parent;

        return base.Init();
    }

    public override void OnDeselect(ControllerInfo cInfo)
    {
        if(!removeFromParent)
        {
            // Keeps the world pose while returning the object to the parent recorded in Init.
            transform.SetParent(originalParent, true);
        }
    }

    public override void OnHoverBegin(ControllerInfo cInfo)
    {
    }

    public override void OnHoverEnd(ControllerInfo cInfo)
    {
    }

    public override void OnSelect(ControllerInfo cInfo)
    {
        // Setting parent keeps the world pose, so from here the object follows the controller's
        // transform.
        transform.parent = cInfo.Transform;
    }
}

/// <summary>
/// Maps one controller control to begin, value and end UnityEvents for the length of a grab.
/// </summary>
[System.Serializable]
public class InteractionModifier
{
    public Control.Type modifierControl = Control.Type.PrimaryButton;

    public UnityEvent OnModifyControlBegan;
    public FloatEvent OnModifyControlValueChanged;
    public UnityEvent OnModifyControlEnded;

    /// <summary>
    /// True between a full-trigger begin and its end, so Unsub can send the matching end if the
    /// grab finishes while the control is still held.
    /// </summary>
    private bool began = false;

    public void Sub(ControllerInfo cInfo)
    {
       // Removes this modifier's own listeners first so they are never added twice.
        RemoveControlListeners(cInfo);

        cInfo.ControlInfo(modifierControl).FullTriggerEngagedBegan.AddListener(OnTriggerBegan);
        cInfo.ControlInfo(modifierControl).TriggerValueChanged.AddListener(OnTriggerValueChanged);
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedEnded.AddListener(OnTriggerEnded);
    }

    public void Unsub(ControllerInfo cInfo)
    {
        RemoveControlListeners(cInfo);

        // Balances a begin that has no end yet, so listeners always see a start and a stop.
        if (began)
        {
            OnModifyControlEnded?.Invoke();
            began = false;
        }
    }

    private void RemoveControlListeners(ControllerInfo cInfo)
    {
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedBegan.RemoveListener(OnTriggerBegan);
        cInfo.ControlInfo(modifierControl).TriggerValueChanged.RemoveListener(OnTriggerValueChanged);
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedEnded.RemoveListener(OnTriggerEnded);
    }

    /// <summary>
    /// A short haptic pulse confirms the full engage, and the same pulse fires on release.
    /// </summary>
    void OnTriggerBegan(InteractorInfo info)
    {
        info.Cast<ControllerInfo>().SendImpulse(.7f, 0.02f);
        OnModifyControlBegan?.Invoke();
        began = true;
    }
    void OnTriggerEnded(InteractorInfo info)
    {
        info.Cast<ControllerInfo>().SendImpulse(.7f, 0.02f);
        OnModifyControlEnded?.Invoke();
        began = false;
    }
    void OnTriggerValueChanged(float value)
    {
        OnModifyControlValueChanged?.Invoke(value);
    }
}
