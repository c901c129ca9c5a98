// Stands in for PA Drone Pack's PA_DroneController (namespace PA_DronePack): no drone is flown here; it keeps the
// lift, turn, drive and strafe inputs it is given.
using UnityEngine;

namespace PA_DronePack
{
    public class PA_DroneController : MonoBehaviour
    {
        public float liftInput, turnInput, driveInput, strafeInput;

        public void LiftInput(float value) => liftInput = value;

        public void TurnInput(float value) => turnInput = value;

        public void DriveInput(float value) => driveInput = value;

        public void StrafeInput(float value) => strafeInput = value;
    }
}
