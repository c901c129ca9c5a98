/*
 * A grabbable object that hands the grab itself to a PickupInteraction strategy chosen by
 * InteractionType. On select it makes its Rigidbody non-kinematic, passes the controller to the
 * strategy and raises OnSelectEvent. On deselect it restores the saved kinematic flag, can throw
 * the body with the controller's velocities, and raises OnDeselectEvent. When a second interactor
 * selects it, it is released instead of picked up.
 */
using UnityEngine;

public class UnrapPackage : SimpleMachine
{
    [SerializeField]
    PickupInteraction.Type InteractionType = PickupInteraction.Type.FixedJoint;
    [SerializeReference]
    PickupInteraction pickupInteraction;

    public MachineEvent OnSelectEvent = new MachineEvent();
    public MachineEvent OnDeselectEvent = new MachineEvent();
    
    public MachineEvent OnDoubleSelect = new MachineEvent();

    bool isKinematic;
    Rigidbody rb;
    FixedJoint joint;
    [SerializeField, Tooltip("Set if the object is affected by gravity")]
    private bool AddPhysics = false;

    /// <summary>
    /// In the editor, the serialized strategy is replaced whenever it does not match
    /// InteractionType, so Start can call Init on a matching object.
    /// </summary>
    private void OnValidate()
    {
        if (!PickupInteraction.Validate(pickupInteraction, InteractionType))
        {
            pickupInteraction = PickupInteraction.GetObject(InteractionType, gameObject);
        }
    }

    public SimpleMachine SharedMachine => this;
    public Transform Transform => gameObject.transform;

    public void Start()
    {
        pickupInteraction.Init();

        rb = gameObject.GetComponent<Rigidbody>();
    }

    #region Interaction
    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.2f);
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        // More than one active interactor means a second hand has grabbed: everything is released
        // and only OnDoubleSelect fires.
        if (activeInteractors.Count > 1)
        {
            ForceRelease();
            OnDoubleSelect?.Invoke(info);
            return;
        }

        if (rb)
        {
            // Saved so OnDeselect can put the body back to its previous kinematic state.
            isKinematic = rb.isKinematic;
            rb.isKinematic = false;
            // Gravity is off while held; OnDeselect turns it back on and applies the controller's
            // linear and angular velocity so the object is thrown.
            if (AddPhysics)
            {
                rb.useGravity = false;
            }
        }
        
        pickupInteraction.OnSelect(cInfo);
        OnSelectEvent?.Invoke(info);
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        if (rb)
        {
            rb.isKinematic = isKinematic;
            if (AddPhysics)
            {
                rb.useGravity = true;
                rb.linearVelocity = cInfo.Velocity;
                rb.angularVelocity = cInfo.AngularVelocity;
            }
        }
        
        pickupInteraction.OnDeselect(cInfo);
        OnDeselectEvent?.Invoke(info);
    }

    /// <summary>
    /// Unity calls this when a joint on this object breaks; the shared interactor is then
    /// deselected as if it let go.
    /// </summary>
    private void OnJointBreak(float breakForce)
    {
        if (SharedInteractor != null)
            InteractorDeselect(SharedInteractor);
    }

    public MachineEvent SelectEvent()
    {
        return OnSelectEvent;
    }

    public MachineEvent DeselectEvent()
    {
        return OnDeselectEvent;
    }
    #endregion
}
