/*
 * Drives one WheelCollider from a forklift motherboard's events. If the motherboard supplies a
 * wheel model, it also keeps a copy of that model posed on the collider. The constructor
 * subscribes to the steer, drive, brake, parking-brake, gear, update and reset signals. Each
 * handler caches its input and rewrites the collider's steer angle, motor torque or brake torque.
 * Braking is recomputed on every drive, brake, parking-brake or gear change, since the
 * stopped-hold term depends on the last drive input.
 */
using UnityEngine;

public class VehicleWheel
{
    private WheelCollider wheel;
    private Transform wheelShapeTransform;

    private float brakeValue;
    private float parkingBrakeValue;
    private float steerValue;

    private bool wheelShape;
    private float driveDirection;
    /// <summary>
    /// Absolute size of the last drive input; when it is near zero, the stopped-hold brake can
    /// apply.
    /// </summary>
    private float lastDriveValue;

    private ForkliftMotherboard motherboard;

    public VehicleWheel(WheelCollider wheelCollider, ForkliftMotherboard motherboard)
    {
        this.motherboard = motherboard;

        wheel = wheelCollider;

        wheelShape = (this.motherboard.wheelShape != null);

        driveDirection = motherboard.GetGearDriveDirection();

        if (wheelShape)
        {
            var newWheel = GameObject.Instantiate(motherboard.wheelShape);
            // Parented without keeping world position, so the model starts at the collider's
            // origin until UpdateWheelShape poses it.
            newWheel.transform.SetParent(wheel.transform, false);
            wheelShapeTransform = newWheel.transform;
        }

        motherboard.ResetWheels += ResetWheel;
        motherboard.OnSteer.AddListener(SteerWheel);
        motherboard.OnDrive.AddListener(DriveWheel);
        motherboard.OnUpdate.AddListener(UpdateWheelShape);
        motherboard.OnBrake.AddListener(BrakeWheel);
        motherboard.OnGearShift.AddListener(ShiftGear);
        motherboard.OnParkingBrake.AddListener(ParkingBrakeWheel);
    }

    public void ResetWheel()
    {
        steerValue = 0;
        brakeValue = 0;
        parkingBrakeValue = 0;
        lastDriveValue = 0;

        // Cached inputs are cleared before the null check, so braking state resets even without a
        // collider.
        if (wheel == null)
        {
            return;
        }

        wheel.motorTorque = 0;
        wheel.brakeTorque = 0;
        wheel.steerAngle = 0;
    }

    private void SteerWheel(float steerValue)
    {
        steerValue = ForkliftMotherboard.SafeFloat(steerValue);
        this.steerValue = Mathf.Clamp(steerValue, -1, 1);

        if (wheel == null)
        {
            return;
        }

        // Steer is clamped to -1..1 and scaled by maxAngle, so maxAngle 30 and input -0.5 give -15
        // degrees; wheels the motherboard doesn't steer are set to 0.
        if (motherboard.ShouldWheelSteer(wheel))
        {
            wheel.steerAngle = motherboard.maxAngle * this.steerValue;
        }
        else
        {
            wheel.steerAngle = 0;
        }
    }

    private void DriveWheel(float driveValue)
    {
        if (wheel == null)
        {
            return;
        }

        driveValue = ForkliftMotherboard.SafeFloat(driveValue);
        lastDriveValue = Mathf.Abs(driveValue);
        driveDirection = motherboard.GetGearDriveDirection();
        driveDirection = ForkliftMotherboard.SafeFloat(driveDirection);

        float gearSpeedTorqueMultiplier = motherboard.GetDriveSpeedTorqueMultiplier();
        // Example: maxTorque 100, drive 0.5, direction 1 and multiplier 2 give 100, applied as
        // motor torque -100 because of the sign flip below; non-driven wheels get 0.
        float torque = motherboard.maxTorque * driveValue * driveDirection * gearSpeedTorqueMultiplier;
        torque = ForkliftMotherboard.SafeFloat(torque);

        if (motherboard.ShouldWheelDrive(wheel))
        {
            wheel.motorTorque = ForkliftMotherboard.SafeFloat(-torque);
        }
        else
        {
            wheel.motorTorque = 0;
        }

        // Brakes are reapplied after every drive change because drive input turns the stopped-hold
        // brake on or off.
        ApplyBrakeTorque();
        UpdateWheelShape();
    }

    private void BrakeWheel(float brakeValue)
    {
        this.brakeValue = Mathf.Clamp01(ForkliftMotherboard.SafeFloat(brakeValue));
        ApplyBrakeTorque();
    }

    private void ParkingBrakeWheel(float brakeValue)
    {
        parkingBrakeValue = Mathf.Clamp01(ForkliftMotherboard.SafeFloat(brakeValue));
        ApplyBrakeTorque();
    }

    private void ApplyBrakeTorque()
    {
        if (wheel == null || motherboard == null)
        {
            return;
        }

        float footBrakeTorque = motherboard.UseWheelColliderManualBrakeTorque ? motherboard.GetManualBrakeTorque(wheel, brakeValue) : 0f;
        // Example for the maximum below: foot brake 200, parking value 0.5 with brakeTorque 400
        // (giving 200) and hold 50 result in 200, not 450.
        float targetParkingBrake = parkingBrakeValue * motherboard.brakeTorque;

        // Only add the soft/stopped hold when there is no drive input.
        // If the player is driving, never brake against that drive input.
        float stoppedHoldBrake =
            (lastDriveValue <= 0.0001f && !motherboard.DriverIsRequestingDrive())
                ? motherboard.GetStoppedHoldBrakeTorque()
                : 0f;

        // Take the strongest braking source, but do not add multiple brake values
        // together.
        float wheelBrakeTorque = Mathf.Max(
            footBrakeTorque,
            targetParkingBrake,
            stoppedHoldBrake
        );

        wheel.brakeTorque = ForkliftMotherboard.SafeFloat(wheelBrakeTorque);
    }

    private void ShiftGear()
    {
        driveDirection = motherboard.GetGearDriveDirection();
        driveDirection = ForkliftMotherboard.SafeFloat(driveDirection);
        ApplyBrakeTorque();
    }

    private void UpdateWheelShape()
    {
        if (!wheelShape || wheel == null || wheelShapeTransform == null)
        {
            return;
        }

        Quaternion rotation;
        Vector3 position;
        wheel.GetWorldPose(out position, out rotation);
        // Colliders named a0l, a1l or a2l get their model turned an extra 180 degrees about its
        // local up axis; all others copy the collider pose as it is.
        if (wheel.name == "a0l" || wheel.name == "a1l" || wheel.name == "a2l")
        {
            wheelShapeTransform.position = position;
            wheelShapeTransform.rotation = rotation * Quaternion.Euler(0, 180, 0);
        }
        else
        {
            wheelShapeTransform.position = position;
            wheelShapeTransform.rotation = rotation;
        }
    }
}
