/*
 * Links a second Grabbable to a primary one through a ConfigurableJoint and raises JointBreakEvent
 * once that joint is gone. The second object can be grabbed only while the primary is held, and
 * holding it lowers the joint's breakForce to jointStrength, while releasing it raises it to
 * 100000. When physics breaks the joint, OnJointBreak defers CheckJointBreak, which finds the
 * joint reference null, unlinks both bodies, drops every subscription and fires the event.
 * Assigning SecondObject, as JointAttach does, moves the joint, listeners and body links to the
 * new object.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class GrabbableJointBreak : MonoBehaviour
{

    [Tooltip("The Grabbable you want the player to grab first.")]
    public Grabbable PrimaryObject;

    [SerializeField]
    private Grabbable secondObject;
    [Tooltip("The ConfigurableJoint that is on the second object.")]
    public ConfigurableJoint SecondObjectJoint;

    /// <summary>
    /// The setter only acts on a different value: it takes the new object's ConfigurableJoint,
    /// subscribes to its grab events and links the bodies.
    /// </summary>
    public Grabbable SecondObject
    {
        get { return secondObject; }
        set
        {
            if (secondObject != value)
            {
                secondObject = value;
                SelectSecondObject();
                ConnectBodies();
            }
        }
    }
    [Space]
    [Header("Joint Break Settings")]
    [Tooltip("Set to ZERO for no delay")]
    public float jointBreakEventDelay;

    public float jointStrength = 750;

    public UnityEvent JointBreakEvent;

    void OnEnable()
    {
        // Falls back to the joint on the second object when none was assigned in the inspector.
        if (SecondObjectJoint == null && SecondObject != null)
            SecondObjectJoint = SecondObject.GetComponent<ConfigurableJoint>();

        //Set it to ungrabbable
        SecondObject.isGrabbable = false;

        AddPrimaryObjectEvents();
        AddSecondObjectEvents();

        ConnectBodies();
    }

    void OnDisable()
    {
        RemovePrimaryObjectEvents();
        RemoveSecondObjectEvents();
    }

    //////////////////////////////////////////////////////////////////////////
    #region EventListeners

    void AddPrimaryObjectEvents()
    {
        if (PrimaryObject == null && PrimaryObject == null)
            Debug.LogWarning(string.Format("Primary Object is null: {0}", this));


        PrimaryObject.OnGrabEvent += OnPrimaryObjectGrab;
        PrimaryObject.OnReleaseEvent += OnPrimaryObjectRelease;
    }

    void RemovePrimaryObjectEvents()
    {
        if (PrimaryObject == null)
            Debug.LogWarning(string.Format("Primary Object is null: {0}", this));

        PrimaryObject.OnGrabEvent -= OnPrimaryObjectGrab;
        PrimaryObject.OnReleaseEvent -= OnPrimaryObjectRelease;
    }

    void AddSecondObjectEvents()
    {
        if (secondObject == null)
            Debug.LogWarning(string.Format("Second Object is null: {0}", this));


        SecondObject.OnGrabEvent += OnSecondObjectGrab;
        SecondObject.OnReleaseEvent += OnSecondObjectRelease;
    }

    void RemoveSecondObjectEvents()
    {
        if (secondObject == null)
            Debug.LogWarning(string.Format("Second Object is null: {0}", this));

        SecondObject.OnGrabEvent -= OnSecondObjectGrab;
        SecondObject.OnReleaseEvent -= OnSecondObjectRelease;
    }

    #endregion
    //////////////////////////////////////////////////////////////////////////

    //////////////////////////////////////////////////////////////////////////
    #region Events
    void ConnectBodies()
    {
        // Points the joint at the primary's body and records each body in the other's
        // jointedBodies list; the Contains checks keep repeated calls from OnEnable and the setter
        // from adding duplicates.
        SecondObjectJoint.connectedBody = PrimaryObject.body;
        if (!PrimaryObject.jointedBodies.Contains(SecondObject.body))
            PrimaryObject.jointedBodies.Add(SecondObject.body);

        if (!SecondObject.jointedBodies.Contains(PrimaryObject.body))
            SecondObject.jointedBodies.Add(PrimaryObject.body);
    }

    void OnPrimaryObjectGrab(Hand hand, Grabbable grab)
    {
        // Grabbing the primary is what unlocks the second object for grabbing.
        if (SecondObject != null)
            SecondObject.isGrabbable = true;
    }

    void OnPrimaryObjectRelease(Hand hand, Grabbable grab)
    {
        if (SecondObject != null)
            SecondObject.isGrabbable = false;

        // With a positive delay, CheckJointBreak runs later and acts only if the joint has been
        // destroyed by then; a zero delay schedules nothing here.
        if (PrimaryObject != null && jointBreakEventDelay > 0)
            Invoke("CheckJointBreak", jointBreakEventDelay);
    }

    void OnSecondObjectGrab(Hand hand, Grabbable grab)
    {
        // While the second object is held, the joint breaks at jointStrength, 750 by default.
        if (SecondObjectJoint != null)
            SecondObjectJoint.breakForce = jointStrength;
    }
    void OnSecondObjectRelease(Hand hand, Grabbable grab)
    {
        // Once released, the break threshold goes back to 100000, so loose handling rarely breaks
        // it.
        if (SecondObjectJoint != null)
            SecondObjectJoint.breakForce = 100000;
    }

    void SelectSecondObject()
    {
        if (secondObject == null)
            Debug.LogWarning(string.Format("Second Object is null: {0}", this));

        // GetComponent gives null when the new object carries no ConfigurableJoint.
        SecondObjectJoint = secondObject.GetComponent<ConfigurableJoint>();
        AddSecondObjectEvents();
    }
    #endregion
    //////////////////////////////////////////////////////////////////////////

    //Event that gets called when you drop an item on the PlacePoint, attaching it to the item
    public void JointAttach(PlacePoint point, Grabbable grab)
    {
        Debug.LogWarning("Attaching Item");
        // The placed object goes through the SecondObject setter, so it is jointed to the primary
        // at once.
        SecondObject = point.GetPlacedObject();
    }


    public void ForceJointBreak()
    {
        // A breakForce of zero lets almost any load on the next physics step break the joint and
        // trigger OnJointBreak.
        SecondObjectJoint.breakForce = 0;
    }

    void OnJointBreak(float breakForce)
    {
        // Unity calls OnJointBreak before removing the joint, so CheckJointBreak is deferred until
        // the joint is destroyed and its null check passes.
        Invoke("CheckJointBreak", 0f);
    }

    //This is called if the breakforce is met or exceeded
    void CheckJointBreak()
    {
        // A destroyed joint compares equal to null through Unity's overloaded equality.
        if (SecondObjectJoint == null)
        {
            // Unlinks the bodies both ways and stops listening to both parts, so the grab
            // rule no longer applies.
            CancelInvoke("CheckJointBreak");
            SecondObject.maintainGrabOffset = false;
            SecondObject.RemoveJointedBody(PrimaryObject.body);
            PrimaryObject.RemoveJointedBody(SecondObject.body);

            RemoveSecondObjectEvents();
            RemovePrimaryObjectEvents();

            // The null-conditional call skips invocation when no UnityEvent is assigned.
            JointBreakEvent?.Invoke();
        }
    }

}
