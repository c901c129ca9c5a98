/*
 * Each frame, compares what each hand holds with the controller grabbable and tells the drone
 * input component whether both hands, one hand or none are on it. Awake fills in unassigned hands
 * by searching the scene's Hand objects by their left flag, takes the player from
 * LocalPlayerManager and links the input component to the player's controller link. Start records
 * the player's snap-turn angle and maximum move speed, which are written back whenever no hand
 * holds the controller and when this component is disabled.
 */
using System.Collections.Generic;
using Autohand;
using Autohand.Demo;
using PA_DronePack;
using UnityEngine;
using UnityEngine.Events;

namespace CYSAVO.Drones {
	/// <summary>
	/// Manages states for controlling drones with Autohand's XR Hands.
	/// </summary>
	public class DroneHandManager : MonoBehaviour {
		
		[SerializeField]
		public Hand LeftHand, RightHand;
		
		public AutoHandPlayer pl;
		private float angle, speed;
		bool leftHolding, rightHolding;
		public Grabbable controller;
		DroneInputsSystem playerInput;

		public UnityEvent OnTriggerPressed;

		[SerializeField]
		private GameObject teleL, teleR;

		void Awake() {
			List<Hand> handList = new List<Hand>(FindObjectsByType<Hand>(FindObjectsSortMode.None));

			playerInput = GetComponent<DroneInputsSystem>();
			playerInput.enabled = true;
			if(!LeftHand) {
				LeftHand = handList.Find((Hand x) => x.left);
				Debug.Log(LeftHand);
			}
			if(!RightHand) {
				RightHand = handList.Find((Hand x) => !x.left);
				Debug.Log(RightHand);
			}
			if(!pl) {
				pl = LocalPlayerManager.GetInstance.aHPlayer;
			}
			if(!playerInput.ControllerLink) {
				playerInput.ControllerLink = pl.GetComponent<XRHandPlayerControllerLink>();
			}
			handList.Clear();
		}

		void Start() {
			angle = pl.snapTurnAngle;
			speed = pl.maxMoveSpeed;
		}

		// Update is called once per frame
		void Update() {

			leftHolding = LeftHand.GetHeld() == controller;
			rightHolding = RightHand.GetHeld() == controller;
			// The right-hand teleport object is hidden while the right hand holds the controller
			// and shown otherwise.
			if(teleR != null)
				teleR.SetActive(!rightHolding);
			// Each held case returns early, so the restore below runs only when neither hand holds
			// the controller.
			if(leftHolding & rightHolding) {
				playerInput.BothHands();
				return;
			}
			if(leftHolding & !rightHolding) {
				playerInput.LeftOnly();
				return;
			}
			if(!leftHolding & rightHolding) {
				playerInput.RightOnly();
				return;
			}
			// Puts back the values captured in Start every frame the controller is free.
			pl.snapTurnAngle = angle;
			pl.maxMoveSpeed = speed;
			playerInput.NoHands();
		}

		/// <summary>
		/// Restores the same values here so disabling the component while the controller is held
		/// still leaves the player with its recorded turn angle and speed.
		/// </summary>
		void OnDisable() {
			pl.snapTurnAngle = angle;
			pl.maxMoveSpeed = speed;
			playerInput.NoHands();
		}
	}
}
