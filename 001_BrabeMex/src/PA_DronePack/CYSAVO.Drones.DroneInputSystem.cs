/*
 * Buffers two Input System stick values and forwards them to a PA_DroneController and to
 * SpinnerSphere's static vectors. Awake enables the two movement actions and subscribes callbacks
 * that keep the latest value of each, zeroing it on cancel. LeftOnly, RightOnly, BothHands and
 * NoHands choose which stick flies the drone. An active stick sets its ControllerLink axis to none
 * and sends its stored values, while an inactive one sends zero and sets the axis back to
 * primaryAxis. Input reaches the drone only when one of these methods is called, and
 * ControllerLink must be assigned before any call.
 */
using Autohand.Demo;
using PA_DronePack;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using XRPF.LaserPointer;
using CYSAVO.Drones;

namespace PA_DronePack
{
    /// <summary>
    /// For PA Drone Pack
    /// </summary>
    public class DroneInputsSystem : MonoBehaviour
    {
        /// <summary>
        /// Receives lift, turn, drive and strafe values in the same form as the stored stick
        /// values.
        /// </summary>
        [SerializeField] PA_DroneController droneController;

        [SerializeField] InputAction _lateralMoveAction;
        [SerializeField] InputAction _verticalAndTurnMoveAction;
        [SerializeField] InputAction _cameraToggleAction;
        [SerializeField] InputAction _snapshotAction;
        [SerializeField] InputAction _payloadAction;
        [SerializeField] Photographer _photoCamera;





        //-------------------------------------------------
        // Autohand controller link
        //-------------------------------------------------

        public XRHandPlayerControllerLink ControllerLink { get; set; }



        //-------------------------------------------------
        // Input Data
        //-------------------------------------------------
        private Vector2 LateralVector;
        private Vector2 VerticalTurnVector;
        private float TriggerValue;

        void Awake()
        {
            _lateralMoveAction.Enable();
            _verticalAndTurnMoveAction.Enable();

            // Each callback overwrites one field, so a later read sees only the most recent value
            // and not an accumulated one.
            _lateralMoveAction.performed += ctx => LateralVector = ctx.ReadValue<Vector2>();
            _verticalAndTurnMoveAction.performed += ctx => VerticalTurnVector = ctx.ReadValue<Vector2>();
            _snapshotAction.performed += ctx => TriggerValue = ctx.ReadValue<float>();

            // Resetting on cancel means a released stick sends zero on the next call instead of
            // repeating its last deflection.
            _lateralMoveAction.canceled += ctx => LateralVector = Vector2.zero;
            _verticalAndTurnMoveAction.canceled += ctx => VerticalTurnVector = Vector2.zero;
            _snapshotAction.canceled += ctx => TriggerValue = ctx.ReadValue<float>();
        }

        /// <summary>
        /// The vertical/turn stick maps y to lift and x to turn, and mirrors the vector into
        /// SpinnerSphere.
        /// </summary>
        void _LeftStick(bool isActive = true)
        {
            if (!isActive)
            {
                // pause flight and controller autmatic control
                droneController.LiftInput(0);
                droneController.TurnInput(0);
                SpinnerSphere.VerticalTurnVector = Vector2.zero;

                ControllerLink.moveAxis = Common2DAxis.primaryAxis;
                return;
            }

            ControllerLink.moveAxis = Common2DAxis.none;
            droneController.LiftInput(VerticalTurnVector.y);
            droneController.TurnInput(VerticalTurnVector.x);
            SpinnerSphere.VerticalTurnVector = VerticalTurnVector;
        }

        /// <summary>
        /// The lateral stick maps y to drive and x to strafe, and mirrors the vector into
        /// SpinnerSphere.
        /// </summary>
        void _RightStick(bool isActive = true)
        {
            if (!isActive)
            {
                // pause flight and controller autmatic control
                droneController.DriveInput(0);
                droneController.StrafeInput(0);
                SpinnerSphere.LateralVector = Vector2.zero;

                ControllerLink.turnAxis = Common2DAxis.primaryAxis;

                return;
            }

            ControllerLink.turnAxis = Common2DAxis.none;
            droneController.DriveInput(LateralVector.y);
            droneController.StrafeInput(LateralVector.x);
            SpinnerSphere.LateralVector = LateralVector;
        }
        /// <summary>
        /// The inactive stick is handled first, so its zero inputs and its axis hand-back are
        /// applied before the active stick pushes its values.
        /// </summary>
        public void LeftOnly()
        {
            _RightStick(false);
            _LeftStick(true);
        }

        public void RightOnly()
        {
            _RightStick(true);
            _LeftStick(false);
        }

        public void BothHands()
        {
            _RightStick(true);
            _LeftStick(true);
        }

        public void NoHands()
        {
            _RightStick(false);
            _LeftStick(false);
        }
    }
}
