/*
 * Base behaviour for a hand-held tool. Awake caches the Grabbable, Rigidbody and MatchTransform,
 * and OnEnable and OnDisable hook and unhook the grab and release events. Grabbing enables the
 * trigger action of the grabbing hand and forwards each press through Use to onUse subscribers.
 * Releasing undoes that for the releasing hand, and triggerAction is cleared only when no hand
 * holds the tool.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Autohand;

namespace BrabeMex.CYSAVO.Carpentry
{
    /// <summary>
    /// The base class for Tool use, contains basic class references and InputActions for utilizing trigger inputs
    /// </summary>
    public class Tool : MonoBehaviour
    {
        [HideInInspector] public Rigidbody rb;
        [HideInInspector] public MatchTransform matchTransform;
        [HideInInspector] public Grabbable grabbable;

        /// <summary>
        /// Raised once per trigger press, on the action's started phase, while a hand holds the
        /// tool. ToolZone subscribes here while it has the tool borrowed.
        /// </summary>
        public System.Action<InputAction.CallbackContext> onUse;

        [SerializeField] protected InputActionReference leftHandTriggerRef;
        [SerializeField] protected InputActionReference rightHandTriggerRef;

        /// <summary>
        /// The trigger action of the most recent grabbing hand, or null once no hand holds the
        /// tool. Powerdrill polls it every frame.
        /// </summary>
        protected InputAction triggerAction;

        /// <summary>
        /// The components are fetched here because Awake runs before OnEnable, and OnEnable
        /// subscribes to the grabbable's events.
        /// </summary>
        protected virtual void Awake()
        {
            grabbable = GetComponent<Grabbable>();
            rb = GetComponent<Rigidbody>();
            matchTransform = GetComponent<MatchTransform>();
        }

        protected virtual void OnEnable()
        {
            grabbable.OnGrabEvent += OnGrab;
            grabbable.OnReleaseEvent += OnRelease;
        }

        protected virtual void OnDisable()
        {
            grabbable.OnGrabEvent -= OnGrab;
            grabbable.OnReleaseEvent -= OnRelease;
        }

        protected virtual void OnGrab(Hand hand, Grabbable grabbable)
        {
            if (hand.left)
            {
                leftHandTriggerRef.action.Enable();
                leftHandTriggerRef.action.started += Use;
                triggerAction = leftHandTriggerRef.action;
            }
            else
            {
                rightHandTriggerRef.action.Enable();
                rightHandTriggerRef.action.started += Use;
                triggerAction = rightHandTriggerRef.action;
            }
        }

        /// <summary>
        /// When the Tool is dropped, remove it from the local player's hand, and remove this script's local player's control on this GameObject
        /// </summary>
        protected virtual void OnRelease(Hand hand, Grabbable grabbable)
        {
            if (hand.left)
            {
                leftHandTriggerRef.action.Disable();
                leftHandTriggerRef.action.started -= Use;
            }
            else
            {
                rightHandTriggerRef.action.Disable();
                rightHandTriggerRef.action.started -= Use;
            }

            // The shared trigger reference is dropped only when the last hand lets go.
            if (grabbable.HeldCount() == 0)
            {
                triggerAction = null;
            }
        }

        protected virtual void Use(InputAction.CallbackContext ctx)
        {
            onUse?.Invoke(ctx);
        }
    }
}
