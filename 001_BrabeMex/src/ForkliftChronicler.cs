/*
 * Takes a snapshot of a forklift's lever values, parking brake, pose, operational state, gear and
 * wheel poses, and of the transforms and fork parenting of chosen objects, and writes them back on
 * reset. Awake builds one ObjectSaveData per recorded object. ObjectSaveData wraps each supported
 * component in a SaveDatum and chains the datum's Record and Reset onto its own delegates. Record
 * copies values from the motherboard and then fires the per-object record chain. Reset pushes the
 * values back and fires the reset chain. A Reset before any Record uses the serialized field
 * values.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// A forklift's chronicle of history that shall see the forklift taken back
/// to a previous point in time
/// </summary>
public class ForkliftChronicler : MonoBehaviour
{
    [SerializeField] private ForkliftMotherboard motherboard;

    [SerializeField] private PlayerRig playerRig;

    [SerializeField] private GameObject[] recordedObjects;

    [SerializeField] private ForkCollision[] forkCollisions;

    [SerializeField] private List<ObjectSaveData> saveData = new();

    /// <summary>
    /// Write-only setter that copies each wheel's local pose into wheelTransformations by index.
    /// The array has four slots, so at most four wheels can be passed.
    /// </summary>
    WheelCollider[] wheels
    {
        set
        {
            for (int i = 0; i < value.Length; i++)
            {
                this.wheelTransformations[i].Set(value[i].transform);
            }
        }
    }

    [SerializeField] private Transformation[] wheelTransformations = new Transformation[]
    {
        new Transformation(),new Transformation(),new Transformation(),new Transformation(),
    };

    [SerializeField] private float verticalValue, tiltValue, horizontalValue;
    [SerializeField] private bool operational;

    [SerializeField] private Vector3 position;

    [SerializeField] private Quaternion rotation;

    [SerializeField] private float parkingBrakeValue, steerValue;

    [SerializeField] private ForkliftMotherboard.Gear gearValue;

    [SerializeField] private float totalAngle;

    /// <summary>
    /// Multicast chains built in Awake from every recorded object's delegates. They stay null when
    /// recordedObjects is empty, which is why they are called with ?.Invoke.
    /// </summary>
    private System.Action RecordSaveData;
    private System.Action ResetSaveData;

    private void Awake()
    {
        // Adding datum.Record combines the invocation list it holds right now, and the
        // ObjectSaveData constructor has already filled it.
        foreach (GameObject obj in recordedObjects)
        {
            // create new ObjectSaveData
            ObjectSaveData datum = new(obj);

            // add it to save data
            this.saveData.Add(datum);

            // add its delegate methods for resetting and recording data.
            this.RecordSaveData += datum.Record;
            this.ResetSaveData += datum.Reset;
        }
    }

    public void FadeReset()
    {
        this.playerRig.FadeTransition(this.Reset, 2f);
    }
    [Button("Record", EButtonEnableMode.Always)]
    public void Record()
    {
        Debug.Log("Recording Forklift Values");

        this.verticalValue = this.motherboard.Vertical.value;
        this.tiltValue = this.motherboard.Tilt.value;
        this.horizontalValue = this.motherboard.Horizontal.value;

        this.parkingBrakeValue = this.motherboard.ParkingBrakeValue;

        this.operational = this.motherboard.Operational;

        this.position = this.motherboard.Position;
        this.rotation = this.motherboard.Rotation;

        this.steerValue = this.motherboard.SteerValue;

        this.gearValue = this.motherboard.gear;

        totalAngle = this.motherboard.steeringWheel.TotalAngle;

        // Assigning to wheels runs the setter above, which stores each wheel's local position and
        // rotation.
        this.wheels = this.motherboard.Wheels;

        RecordSaveData?.Invoke();
    }

    [Button("Reset", EButtonEnableMode.Always)]
    public void Reset()
    {
        // Restores the forklift itself first: rigidbody, levers, brake, pose, state, steering,
        // gear and wheels. The per-object data comes last, so the recorded objects are placed
        // after the forklift.
        this.motherboard.ResetRigidBody();

        this.motherboard.Vertical.Value = this.verticalValue;
        this.motherboard.Tilt.Value = this.tiltValue;
        this.motherboard.Horizontal.Value = this.horizontalValue;


        this.motherboard.HardSetParkingBrakeValue(this.parkingBrakeValue);

        this.motherboard.Position = this.position;
        this.motherboard.Rotation = this.rotation;
        this.motherboard.Operational = this.operational;

        // Steering is hard-set to 0, not to the recorded steerValue, and totalAngle only appears
        // in the log below.
        this.motherboard.HardSetSteerValue(0);

        this.motherboard.HardShiftGear(this.gearValue);

        this.motherboard.ResetWheelsTransformations(this.wheelTransformations);

        Debug.Log("Reset " + this.totalAngle);

        ResetSaveData?.Invoke();
    }
}

// class that tracks save datum for a specifc object
[System.Serializable]
public class ObjectSaveData
{
    // the individual save data records
    private List<SaveDatum> saveDatums = new();

    // event delegates that call the reset and record functions on each save datum
    public System.Action Reset;
    public System.Action Record;
    /// <summary>
    /// The Transform, which every GameObject has and lists first, becomes a TransformSaveDatum. Any
    /// ForkCollision becomes a ForkCollisionSaveDatum, and other components are skipped. Each datum
    /// snapshots its state when it is built.
    /// </summary>
    public ObjectSaveData(GameObject gameObject)
    {
        foreach (Component comp in gameObject.GetComponents<Component>())
        {
            if (TryAddSaveDatum<Transform, TransformSaveDatum>(comp, TransformSaveDatum.Builder))
            {
                // we found the object's save data
                continue;
            }
            else
            {
                // Collider needs to just be reset ig
                TryAddSaveDatum<ForkCollision, ForkCollisionSaveDatum>(comp, ForkCollisionSaveDatum.Builder);
            }
        }
    }

    #region Helper Methods
    /// <summary>
    /// Type-tests the component against T. On a match it builds an S through the factory and
    /// registers it; otherwise it returns false and changes nothing.
    /// </summary>
    private bool TryAddSaveDatum<T, S>(Component component, System.Func<T, S> creator) where T : Component where S : SaveDatum<T>
    {
        if (component is T result)
        {
            S  data = creator(result);
            this.AddSaveDatum(data);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reset runs the data in the order they were added, so the transform datum resets before the
    /// fork collision datum on the same object.
    /// </summary>
    private void AddSaveDatum(SaveDatum saveDatum) {
        this.saveDatums.Add(saveDatum);
        this.Record += saveDatum.Record;
        this.Reset += saveDatum.Reset;
    }
    #endregion
}

/// <summary>
/// Non-generic base, so one list and one delegate chain can hold data for any component type.
/// </summary>
public abstract class SaveDatum
{
    public abstract void Record();
    public abstract void Reset();
}

public abstract class SaveDatum<T> : SaveDatum where T : Component
{
    #region Properties
    protected T component;

    #endregion

    #region Constructors + Methods
    public SaveDatum(T component): base()
    {
        this.component = component;
    }
    #endregion
}

// Special Save Datum classes that extend this class

public class ForkCollisionSaveDatum : SaveDatum<ForkCollision>
{
    Transform parent;

    #region Constructors + Methods
    /// <summary>
    /// Captures the parent at construction, so a Reset before the first Record restores the parent
    /// as it was during Awake.
    /// </summary>
    public ForkCollisionSaveDatum(ForkCollision forkCollision) : base(forkCollision)
    {
        this.parent = forkCollision.transform.parent;
    }

    public override void Record()
    {
        this.parent = this.component.transform.parent;
    }

    /// <summary>
    /// Setting transform.parent keeps the world pose. The object therefore keeps the world position
    /// and rotation that its TransformSaveDatum has just restored.
    /// </summary>
    public override void Reset()
    {
        this.component.transform.parent = this.parent;
    }

    #endregion

    #region Static Methods

    private static ForkCollisionSaveDatum Create(ForkCollision forkCollision) {
        return new ForkCollisionSaveDatum(forkCollision);
    }

    internal static System.Func<ForkCollision, ForkCollisionSaveDatum> Builder = Create;

    #endregion
}
public class TransformSaveDatum : SaveDatum<Transform>
{
    Vector3 position;
    
    Quaternion rotation;

    #region Constructors + Methods
    /// <summary>
    /// Works in world space, so Reset puts the object back where it was regardless of its current
    /// parent.
    /// </summary>
    public TransformSaveDatum(Transform transform) : base(transform){
        this.rotation = transform.rotation;
        this.position = transform.position;
    }

    public override void Record() {
        this.rotation = this.component.rotation;
        this.position = this.component.position;
    }

    public override void Reset() {
        this.component.position = this.position;
        this.component.rotation = this.rotation;
    }

    #endregion

    #region Static Methods

    private static TransformSaveDatum Create(Transform transform) {
        return new TransformSaveDatum(transform);
    }

    internal static System.Func<Transform, TransformSaveDatum> Builder = Create;

    #endregion
}

[System.Serializable]
public class Transformation
{
    public Vector3 position = Vector3.zero;
    public Quaternion rotation;


    public Vector3 Position { get => position; set => this.position = value; }
    public Quaternion Rotation { get => rotation; set => this.rotation = value; }

    public void Set(Transform transform)
    {
        this.position = transform.localPosition;
        this.rotation = transform.localRotation;
    }
}
