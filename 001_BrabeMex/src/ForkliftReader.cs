/*
 * Feeds one chosen forklift control's state into the inherited threshold reader's Value. On enable
 * it subscribes to the matching motherboard event and seeds Value from the current state. On
 * disable it unsubscribes and resets Value to the default the base computes from its evaluator.
 * Most controls pass their float straight through, while the gear, load and horn cases turn events
 * into 0 or 1.
 */
using UnityEngine;
using UnityEngine.Events;

public class ForkliftReader : ThresholdReader
{
    /// <summary>
    /// Change targetComponent only while disabled: OnDisable removes the listener chosen by its
    /// current value, so a change made while enabled leaves the first listener attached.
    /// </summary>
    public enum Component { ParkingBrake, Engine, Gear, SideShift, LiftVertical, TiltAngle, ReverseHorn, Steering, FootBrake, Accelerator, InsertedLoad, BaringLoad }

    [SerializeField] private ForkliftMotherboard forkliftMotherboard;

    public Component targetComponent = Component.Engine;

    /// <summary>
    /// Used only by the Gear case: Value is 1 while the motherboard's gear equals this, else 0.
    /// </summary>
    public ForkliftMotherboard.Gear targetGear = ForkliftMotherboard.Gear.Drive;

    /// <summary>
    /// Number of reverse-horn events needed before Value becomes 1.
    /// </summary>
    public int honkCount = 1;

    /// <summary>
    /// Horn events counted since the last enable or disable.
    /// </summary>
    int honks = 0;

    internal virtual void OnEnable()
    {
        switch (targetComponent)
        {
            case Component.Engine:
                forkliftMotherboard.engineAudio.OnIgnitionChanged.AddListener(SetValue);
                Value = forkliftMotherboard.engineAudio.IgnitionLevel;
                break;
            case Component.Gear:
                forkliftMotherboard.OnGearShift.AddListener(GearShift);
                Value = forkliftMotherboard.gear == targetGear ? 1 : 0;
                break;
            case Component.LiftVertical:
                forkliftMotherboard.Vertical.OnChanged.AddListener(SetValue);
                Value = forkliftMotherboard.Vertical.Value;
                break;
            case Component.ParkingBrake:
                forkliftMotherboard.OnParkingBrake.AddListener(SetValue);
                Value = forkliftMotherboard.ParkingBrakeValue;
                break;
            case Component.SideShift:
                forkliftMotherboard.Horizontal.OnChanged.AddListener(SetValue);
                Value = forkliftMotherboard.Horizontal.Value;
                break;
            case Component.TiltAngle:
                forkliftMotherboard.Tilt.OnChanged.AddListener(SetValue);
                Value = forkliftMotherboard.Tilt.Value;
                break;
            case Component.ReverseHorn:
                forkliftMotherboard.OnReverseHorn.AddListener(Honk);
                honks = 0;
                Value = 0;
                break;
            case Component.Steering:
                forkliftMotherboard.OnSteer.AddListener(SetValue);
                Value = forkliftMotherboard.SteerValue;
                break;
            case Component.FootBrake:
                forkliftMotherboard.OnBrake.AddListener(SetValue);
                // Foot brake and accelerator start at 0 rather than reading live state, so Value
                // follows them only after their first event.
                Value = 0;
                break;
            case Component.Accelerator:
                forkliftMotherboard.OnDrive.AddListener(SetValue);
                Value = 0;
                break;
            case Component.InsertedLoad:
                // The cruise event's float is ignored; the handler rereads the forks-inserted flag
                // instead.
                forkliftMotherboard.OnCruise.AddListener(SetInserted);
                Value = (forkliftMotherboard.forksInserted) ? 1 : 0;
                break;
            case Component.BaringLoad:
                forkliftMotherboard.OnCruise.AddListener(SetLoad);
                Value = (forkliftMotherboard.Load) ? 1 : 0;
                break;
        }
    }

    internal virtual void OnDisable()
    {
        switch (targetComponent)
        {
            case Component.Engine:
                forkliftMotherboard.engineAudio.OnIgnitionChanged.RemoveListener(SetValue);
                break;
            case Component.Gear:
                forkliftMotherboard.OnGearShift.RemoveListener(GearShift);
                break;
            case Component.LiftVertical:
                forkliftMotherboard.Vertical.OnChanged.RemoveListener(SetValue);
                break;
            case Component.ParkingBrake:
                forkliftMotherboard.OnParkingBrake.RemoveListener(SetValue);
                break;
            case Component.SideShift:
                forkliftMotherboard.Horizontal.OnChanged.RemoveListener(SetValue);
                break;
            case Component.TiltAngle:
                forkliftMotherboard.Tilt.OnChanged.RemoveListener(SetValue);
                break;
            case Component.ReverseHorn:
                forkliftMotherboard.OnReverseHorn.RemoveListener(Honk);
                honks = 0;
                break;
            case Component.Steering:
                forkliftMotherboard.OnSteer.RemoveListener(SetValue);
                break;
            case Component.FootBrake:
                forkliftMotherboard.OnBrake.RemoveListener(SetValue);
                break;
            case Component.Accelerator:
                forkliftMotherboard.OnDrive.RemoveListener(SetValue);
                break;
            case Component.InsertedLoad:
                forkliftMotherboard.OnCruise.RemoveListener(SetInserted);
                break;
            case Component.BaringLoad:
                forkliftMotherboard.OnCruise.RemoveListener(SetLoad);
                value = (forkliftMotherboard.Load) ? 1 : 0;
                break;
        }

        // Runs after every case, so whatever the switch set, the reader leaves with the base's
        // default for its evaluator.
        Value = GetDefaultValue(evaluator);
    }

    void SetValue(float value)
    {
        Value = value;
    }

    /// <summary>
    /// The float argument is ignored; Value is 1 while forks are inserted, else 0.
    /// </summary>
    void SetInserted(float value)
    {
        Value = (forkliftMotherboard.forksInserted) ? 1 : 0;
    }

    void SetLoad(float value)
    {
        Value = (forkliftMotherboard.Load) ? 1 : 0;
    }

    /// <summary>
    /// Compares the new gear with targetGear, so shifting into it gives 1 and shifting out of it
    /// gives 0.
    /// </summary>
    void GearShift()
    {
        Debug.LogError("SHIFT " + (forkliftMotherboard.gear.ToString() == targetGear.ToString()) + " " + forkliftMotherboard.gear.ToString() + " " + targetGear.ToString());
        if (forkliftMotherboard.gear == targetGear)
        {
            SetValue(1);
        }
        else
        {
            SetValue(0);
        }
    }

    /// <summary>
    /// Value turns to 1 only on the honk that makes the count equal honkCount. With honkCount 2,
    /// the second honk sets 1 and a third changes nothing, so Value stays 1 until disable resets
    /// it.
    /// </summary>
    void Honk()
    {
        honks += 1;

        Debug.Log("Honk " + honks);
        if (honks == honkCount)
        {
            SetValue(1);
        }
    }
}
