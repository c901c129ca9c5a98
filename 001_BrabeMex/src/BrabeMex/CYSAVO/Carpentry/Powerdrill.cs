/*
 * Drives a spinning bit from the trigger of the hand holding it. Grabbing picks the left or right
 * trigger action, turns on the bit menu for that hand and starts the looping motor sound. While a
 * trigger action is set, each frame Update turns the trigger value into spinner speed, movement
 * along the trigger line, an onDrill call, and the pitch and volume of the sound. Releasing stops
 * the sound and the spin. Once no hand holds the drill, it also clears the trigger action and
 * disables the component, so Update stops running. The grab and release overrides do not call the
 * base Tool handlers, so the base Use hookup on the trigger's started event is not made here.
 */
using Autohand;
using Autohand.Demo;
using DialogueSystem;
using UnityEngine;


namespace BrabeMex.CYSAVO.Carpentry
{

    /// <summary>
    /// Tool component for spinning a drill bit to drill a hole
    /// </summary>
    public class Powerdrill : Tool
    {
        /// <summary>
        /// Raised every Update while a trigger action is set, with the trigger value read that
        /// frame.
        /// </summary>
        public System.Action<float> onDrill;

        [SerializeField] DrillBitMenu bitMenu;
        [SerializeField] AudioSource audioSource;
        [SerializeField] AudioClip lowLoop;
        [SerializeField] AudioClip mediumLoop;
        [SerializeField] AudioClip highLoop;

        [SerializeField] public Spinner spinner;
        float curTriggerVal = 0;

        public DrillBit drillBit;
        public DriverBit driverBit;

        [SerializeField] PositionOnLine triggerLine;

        protected override void Awake()
        {
            base.Awake();
            grabbable.OnGrabEvent += OnGrab;
            grabbable.OnReleaseEvent += OnRelease;
        }

        void Start()
        {
            audioSource.loop = true;
            grabbable.singleHandOnly = true;
            grabbable.allowHeldSwapping = true;

            audioSource.clip = mediumLoop;
        }

        protected override void OnGrab(Hand hand, Grabbable grabbable)
        {
            enabled = true;
            audioSource.Play();

            bitMenu.EnableInput(hand.left);

            if (hand.left)
            {
                leftHandTriggerRef.action.Enable();
                triggerAction = leftHandTriggerRef.action;
            }
            else
            {
                rightHandTriggerRef.action.Enable();
                triggerAction = rightHandTriggerRef.action;
            }
        }

        protected override void OnRelease(Hand hand, Grabbable grabbable)
        {
            audioSource.Stop();
            spinner.rotationSpeed = new Vector3(0f, 0f, 0f);

            if (hand.left)
            {
                leftHandTriggerRef.action.Disable();
            }
            else
            {
                rightHandTriggerRef.action.Disable();
            }

            // Teardown waits until no hand holds the drill, so the input and the bit menu stay
            // live while any hand still has it.
            if (grabbable.HeldCount() == 0)
            {
                enabled = false;
                triggerAction = null;
                bitMenu.DisableInput(hand.left);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Resetting the stored trigger value keeps a stale reading from carrying over into the
            // next grab.
            curTriggerVal = 0;
        }

        void Update()
        {
            if (triggerAction == null) { return; }

            curTriggerVal = triggerAction.ReadValue<float>();
            // Speed scales with both the trigger and the frame time. At full trigger and 60 fps
            // (deltaTime about 0.0167) the x speed is about 1000. With the trigger at rest it is
            // 0.
            spinner.rotationSpeed = new Vector3(60000f * curTriggerVal * Time.deltaTime, 0, 0);

            // The trigger line moves by a step for each frame: a full trigger at deltaTime 0.02
            // gives 1 * 0.02 * 20 = 0.4.
            triggerLine.ChangeValue((curTriggerVal * Time.deltaTime) * 20f);

            onDrill?.Invoke(curTriggerVal);

            // Pitch runs from 0.5 at rest to 1.0 at full trigger. Volume follows the trigger
            // directly, so the loop is silent while the trigger is at rest.
            audioSource.pitch = 0.5f + (curTriggerVal * 0.5f);
            audioSource.volume = curTriggerVal;
        }

        public void PlaceBit()
        {
        }

        public void RemoveBit()
        {

        }
    }
}
