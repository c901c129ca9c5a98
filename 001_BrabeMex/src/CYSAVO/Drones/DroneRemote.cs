/*
 * Switches input actions and control schemes for a grabbable remote according to which hands hold
 * it. CheckHeldHands reads the holders by name, updates HoldingLeft and HoldingRight, and on a
 * change sets that stick's mode through the LeftStickState or RightStickState setter, then picks a
 * control scheme from the hold combination. The setters snapshot the enabled flags of that hand's
 * listed actions when a stick leaves Off, restore them when it returns to Off, and then enable the
 * drone or camera action for the new mode. Awake must run before any of this, since it resolves
 * the grabbable and the four stick actions.
 */
using System.Collections.Generic;
using Autohand;
using CW.Common;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CYSAVO.Drones {
	public class DroneRemote : MonoBehaviour {
		/// <summary>
		/// Defines the control states of a stick on the remote.
		/// </summary>
		public enum StickMode {
			/// <summary>
			/// Stick is inactive.
			/// </summary>
			Off,
			/// <summary>
			/// Stick is in drone mode. Drone may move or rotate.
			/// </summary>
			Flight,
			/// <summary>
			/// Stick is in camera mode. Camera may rotate.
			/// </summary>
			Camera
		}

		[SerializeField]
		private PlayerInput _playerInput;

		/// <summary>
		/// Found by name in the current action map in Awake; a name the map lacks leaves the field
		/// null.
		/// </summary>
		private InputAction _leftDroneAction,
							_rightDroneAction,
							_leftCameraAction,
							_rightCameraAction;
		
		[SerializeField]
		private List<InputActionReference> _rightHandActionRefs;
		private List<InputAction> _rightHandActions = new List<InputAction>();
		/// <summary>
		/// Enabled flag of each right-hand action, index-aligned with _rightHandActionRefs; a null
		/// reference is recorded as false.
		/// </summary>
		private List<bool> _rightHandStates;

		[SerializeField]
		private List<InputActionReference> _leftHandActionRefs;
		private List<InputAction> _leftHandActions = new List<InputAction>();
		private List<bool> _leftHandStates;

		private Grabbable grabbable;
		public bool HoldingRight {get; set;}
		public bool HoldingLeft {get; set;}

		/// <summary>
		/// Mode given to a stick when its hand starts holding the remote.
		/// </summary>
		private DroneRemote.StickMode _remoteState = DroneRemote.StickMode.Flight;

		private DroneRemote.StickMode _leftStickState;
		/// <summary>
		/// The setter does not assign the field itself; SetLeftStickActivity does so only after
		/// reading the old value to decide between snapshot and restore.
		/// </summary>
		private DroneRemote.StickMode LeftStickState {
			get {
				return _leftStickState;
			}
			set {
				SetLeftStickActivity(value);
			}
		}

		private DroneRemote.StickMode _rightStickState;
		private DroneRemote.StickMode RightStickState {
			get {
				return _rightStickState;
			}
			set {
				SetRightStickActivity(value);
			}
		}

		void Awake() {
			grabbable = GetComponent<Grabbable>();

			Debug.Log(  _playerInput.currentActionMap.name);
			_leftDroneAction = _playerInput.currentActionMap.FindAction("Drone Left Stick");
			_rightDroneAction = _playerInput.currentActionMap.FindAction("Drone Right Stick");
			_leftCameraAction = _playerInput.currentActionMap.FindAction("Camera Left Stick");
			_rightCameraAction = _playerInput.currentActionMap.FindAction("Camera Right Stick");

			_rightHandActionRefs.ForEach((InputActionReference act) => _rightHandActions.Add(act.action));
			_leftHandActionRefs.ForEach((InputActionReference act) => _leftHandActions.Add(act.action));
		}

		void Start() {
		}

		/// <summary>
		/// Checks the hands holding the remote to see if either are of the desirable state.
		/// </summary>
		public void CheckHeldHands() {

			bool holdingL = false,
				holdingR = false;

			// Holders are matched by exact name; any other hand logs an error and counts as
			// neither side.
			foreach(var hand in grabbable.GetHeldBy()) {
				if(hand.name == "RPM Hand (L)") {
					holdingL = true;
				}
				else if(hand.name == "RPM Hand (R)") {
					holdingR = true;
				}
				else {
          Debug.LogError("Hand error detected.");
        }
			}

			// Acts only on a change, so a snapshot or restore happens once per grab or release.
			// For example, a left grab turns HoldingLeft from false to true, sets the left stick
			// to Flight, and since its old mode was Off the left-hand flags are saved.
			if(holdingL != HoldingLeft) {
				HoldingLeft = holdingL;
				if(HoldingLeft) {
					LeftStickState = _remoteState;
				}
				else {
					LeftStickState = DroneRemote.StickMode.Off;
				}
			}
			if(holdingR != HoldingRight) {
				HoldingRight = holdingR;
				if(HoldingRight) {
					RightStickState = _remoteState;
				}
				else {
					RightStickState = DroneRemote.StickMode.Off;
				}
			}

			// Both hands are checked first; with no hand holding, the default scheme is restored.
			if(HoldingLeft && HoldingRight) {
				_playerInput.SwitchCurrentControlScheme("ControllingDrone");
				return;
			}
			if(HoldingLeft) {
				_playerInput.SwitchCurrentControlScheme("LeftControlDrone");
				return;
			}
			if(HoldingRight) {
				_playerInput.SwitchCurrentControlScheme("RightControlDrone");
				return;
			}

			_playerInput.SwitchCurrentControlScheme(_playerInput.defaultControlScheme);
		}

		private void SetLeftStickActivity(DroneRemote.StickMode stickState) {

			// Leaving Off takes a fresh snapshot of the current flags; setting Off while already
			// Off also lands here.
			if(_leftStickState == DroneRemote.StickMode.Off) {
				_leftHandStates = new List<bool>();
				foreach(var controlAction in _leftHandActionRefs) {
					_leftHandStates.Add(controlAction?.action.enabled??false);
				}
			}
			else if(stickState == DroneRemote.StickMode.Off) {
				// Restores each action to the flag saved when this stick left Off, by matching
				// index.
				for(int i = 0; i < _leftHandActionRefs.Count; i++) {
					
					if(_leftHandStates[i])
						_leftHandActionRefs[i]?.action.Enable();
					else
						_leftHandActionRefs[i]?.action.Disable();
				}
			}

			_leftStickState = stickState;
			// Off disables both left stick actions; Flight enables only the drone action and
			// Camera only the camera action.
			switch(stickState) {
				case DroneRemote.StickMode.Off:
					_leftCameraAction.Disable();
					_leftDroneAction.Disable();
					break;
				case DroneRemote.StickMode.Flight:
					_leftCameraAction.Disable();
					_leftDroneAction.Enable();
					break;
				case DroneRemote.StickMode.Camera:
					_leftCameraAction.Enable();
					_leftDroneAction.Disable();
					break;
			}
		}
		private void SetRightStickActivity(DroneRemote.StickMode stickState) {

			// Same snapshot and restore rule as the left stick, applied to the right-hand action
			// list.
			if(_rightStickState == DroneRemote.StickMode.Off) {
				_rightHandStates = new List<bool>();
				
				foreach(var controlAction in _rightHandActionRefs) {
					Debug.Log(controlAction?.action.enabled.ToString() + " " + controlAction.name);
					_rightHandStates.Add(controlAction?.action.enabled??false);
				}
			}
			else if(stickState == DroneRemote.StickMode.Off) {
				for(int i = 0; i < _rightHandActionRefs.Count; i++) {
					
					if(_rightHandStates[i])
						_rightHandActionRefs[i]?.action.Enable();
					else
						_rightHandActionRefs[i]?.action.Disable();
				}
			}

			_rightStickState = stickState;
			switch(stickState) {
				case DroneRemote.StickMode.Off:
					_rightCameraAction.Disable();
					_rightDroneAction.Disable();
					break;
				case DroneRemote.StickMode.Flight:
					_rightCameraAction.Disable();
					_rightDroneAction.Enable();
					break;
				case DroneRemote.StickMode.Camera:
					_rightCameraAction.Enable();
					_rightDroneAction.Disable();
					break;
			}
		}
	}
}
