/*
 * Copies inspector-set values onto the first VXRL_Desktop_HandMover and the first
 * VXRL_PlayerMovement_Desktop found in the scene. Each value is paired with its own bool, so an
 * unticked setting leaves the target's value untouched. On Start a coroutine waits for Photon to
 * be connected and ready and for a master client to exist, polls each frame until both components
 * exist, and then applies once; the inspector button reapplies at any time. When any InputAction
 * is swapped, the old action is disabled first and the target component is toggled off and on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Photon.Pun;

using UnityEngine.InputSystem;

public class OverrideVXRLDesktopControls : MonoBehaviour
{
    /// <summary>
    /// Each override flag below gates the value declared after it: the value is written only when
    /// its flag is true, so a value of 0 with the flag off changes nothing on the target.
    /// </summary>
    [Header("Speed Overrides")]
    [SerializeField] private bool overrideUpDownSpeed_Scroll;
    [SerializeField] private float upDownSpeed_Scroll;

    [SerializeField] private bool overrideUpDownSpeed_Button;
    [SerializeField] private float upDownSpeed_Button;

    [SerializeField] private bool overrideUpDownSpeed_Gamepad;
    [SerializeField] private float upDownSpeed_Gamepad;

    [SerializeField] private bool overrideForwardBackSpeed;
    [SerializeField] private float forwardBackSpeed;

    [SerializeField] private bool overrideForwardBackSpeed_Gamepad;
    [SerializeField] private float forwardBackSpeed_Gamepad;

    [SerializeField] private bool overrideRotateSpeed;
    [SerializeField] private float rotateSpeed;

    [SerializeField] private bool overrideRotateSpeed_Gamepad;
    [SerializeField] private float rotateSpeed_Gamepad;

    /// <summary>
    /// These are written to the hand mover's _Mult members separately from the base speeds above,
    /// so either a speed or its multiplier can be overridden alone.
    /// </summary>
    [Header("Speed Multiplier Overrides")]
    [SerializeField] private bool overrideUpDownSpeed_Scroll_Mult;
    [SerializeField] private float upDownSpeed_Scroll_Mult;

    [SerializeField] private bool overrideUpDownSpeed_Button_Mult;
    [SerializeField] private float upDownSpeed_Button_Mult;

    [SerializeField] private bool overrideUpDownSpeed_Gamepad_Mult;
    [SerializeField] private float upDownSpeed_Gamepad_Mult;

    [SerializeField] private bool overrideForwardBackSpeed_Mult;
    [SerializeField] private float forwardBackSpeed_Mult;

    [SerializeField] private bool overrideForwardBackSpeed_Gamepad_Mult;
    [SerializeField] private float forwardBackSpeed_Gamepad_Mult;

    [SerializeField] private bool overrideRotateSpeed_Mult;
    [SerializeField] private float rotateSpeed_Mult;

    [SerializeField] private bool overrideRotateSpeed_Gamepad_Mult;
    [SerializeField] private float rotateSpeed_Gamepad_Mult;

    /// <summary>
    /// Range only limits the inspector slider: left, down and back take -1 to 0, and right, up and
    /// forward take 0 to 1. The values are written by reflection to public instance fields of the
    /// hand mover.
    /// </summary>
    [Header("Distance Clamp Overrides")]
    [SerializeField] private bool overrideMaxXDistanceLeft;
    [SerializeField, Range(-1, 0)] private float maxXDistanceLeft;

    [SerializeField] private bool overrideMaxXDistanceRight;
    [SerializeField, Range(0, 1)] private float maxXDistanceRight;

    [SerializeField] private bool overrideMaxYDistanceUp;
    [SerializeField, Range(0, 1)] private float maxYDistanceUp;

    [SerializeField] private bool overrideMaxYDistanceDown;
    [SerializeField, Range(-1, 0)] private float maxYDistanceDown;

    [SerializeField] private bool overrideMaxZDistanceForward;
    [SerializeField, Range(0, 1)] private float maxZDistanceForward;

    [SerializeField] private bool overrideMaxZDistanceBack;
    [SerializeField, Range(-1, 0)] private float maxZDistanceBack;

    /// <summary>
    /// useAlternativeMaterial, LayersToHighlight and UseHighlight are looked up as non-public
    /// fields, while HighlightFollowerDistance and OffCenterThreshold are looked up as public ones.
    /// If a field's visibility does not match its lookup, GetField returns null and that override
    /// is skipped without any message.
    /// </summary>
    [Header("Other Settings Overrides")]
    [SerializeField] private bool overrideUseAlternativeMaterial;
    [SerializeField] private bool useAlternativeMaterial;

    [SerializeField] private bool overrideLayersToHighlight;
    [SerializeField] private LayerMask layersToHighlight;

    [SerializeField] private bool overrideUseHighlight;
    [SerializeField] private bool useHighlight;

    [SerializeField] private bool overrideHighlightFollowerDistance;
    [SerializeField] private float highlightFollowerDistance;

    [SerializeField] private bool overrideOffCenterThreshold;
    [SerializeField, Range(0f, 0.5f)] private float offCenterThreshold;

    [Header("Player Movement Overrides")]
    // Speed settings (Floats)
    [SerializeField] private bool overrideControllerWalkSpeed;
    [SerializeField] private float controllerWalkSpeed;

    [SerializeField] private bool overrideLookSpeed;
    [SerializeField] private float lookSpeed;

    [SerializeField] private bool overrideLookSpeed_Gamepad;
    [SerializeField] private float lookSpeed_Gamepad;

    // Gyro settings
    [SerializeField] private bool overrideUseGyroAim;
    [SerializeField] private bool useGyroAim;

    [SerializeField] private bool overrideLookSpeed_Gyro;
    /// <summary>
    /// ShowIf hides this value in the inspector until overrideLookSpeed_Gyro is ticked. The field
    /// is still serialized while hidden.
    /// </summary>
    [SerializeField, ShowIf("overrideLookSpeed_Gyro")] private float lookSpeed_Gyro;

    // Swipe/Drag settings
    [SerializeField] private bool overrideUsePhoneJoystickMove;
    [SerializeField] private bool usePhoneJoystickMove;

    [SerializeField] private bool overrideLookSpeed_Swipe;
    [SerializeField, ShowIf("overrideLookSpeed_Swipe")] private float lookSpeed_Swipe;

    // Multipliers
    [SerializeField] private bool overrideWalkSpeed_Mult;
    [SerializeField] private float walkSpeed_Mult;

    [SerializeField] private bool overrideLookSpeed_Mult;
    [SerializeField] private float lookSpeed_Mult;

    [SerializeField] private bool overrideLookSpeed_Gamepad_Mult;
    [SerializeField] private float lookSpeed_Gamepad_Mult;

    // Other basic booleans/floats
    [SerializeField] private bool overrideAllowMovement;
    [SerializeField] private bool allowMovement;

    [SerializeField] private bool overrideGravity;
    [SerializeField] private float gravity;

    /// <summary>
    /// Each InputAction here replaces the target's whole action object, not just its bindings. This
    /// class never calls Enable on the new action itself. The only enable step is the target's own
    /// OnEnable, which runs when the component is toggled at the end of each section.
    /// </summary>
    [Header("Hand Mover InputAction Overrides")]
    [SerializeField] private bool overrideUpDownAction;
    [SerializeField] private InputAction upDownAction;

    [SerializeField] private bool overrideGrabAndReleaseAction;
    [SerializeField] private InputAction grabAndReleaseAction;

    [SerializeField] private bool overrideSqueezeAction;
    [SerializeField] private InputAction squeezeAction;

    [SerializeField] private bool overrideHandMoveAction;
    [SerializeField] private InputAction handMoveAction;

    [SerializeField] private bool overrideRotateAction_Vector;
    [SerializeField] private InputAction rotateAction_Vector;

    [SerializeField] private bool overrideRotateAction_Toggle;
    [SerializeField] private InputAction rotateAction_Toggle;

    [SerializeField] private bool overrideResetAction;
    [SerializeField] private InputAction resetAction;

    [Header("Player Movement InputAction Overrides")]
    [SerializeField] private bool overrideMoveAction;
    [SerializeField] private InputAction moveAction;

    [SerializeField] private bool overrideLookAction;
    [SerializeField] private InputAction lookAction;

    [SerializeField] private bool overrideCrouchAction;
    [SerializeField] private InputAction crouchAction;

    [SerializeField] private bool overrideFocusAction;
    [SerializeField] private InputAction focusAction;

    [SerializeField] private bool overrideMenuAction;
    [SerializeField] private InputAction menuAction;

    /// <summary>
    /// Nothing is applied here directly. The work is handed to the coroutine so that it waits for
    /// network readiness and for both targets to exist.
    /// </summary>
    void Start()
    {
        StartCoroutine(PollForComponentsAndApply());
    }

    /// <summary>
    /// The inspector button applies immediately, without waiting for Photon or polling. A target
    /// that is not in the scene yet only logs a warning, and that half of the overrides is skipped.
    /// </summary>
    [Button("Apply Overrides")]
    public void ApplyOverrides()
    {
        ApplyOverridesInternal();
    }

    /// <summary>
    /// Waits in a fixed order: first for Photon to be connected and ready, then for a master client
    /// to be known, then re-searches for whichever target is still missing. It loops without end if
    /// either type never appears. It applies only once, so a target instance created later does not
    /// receive the overrides unless ApplyOverrides is called again.
    /// </summary>
    private IEnumerator PollForComponentsAndApply()
    {
        yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
        yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);

        // These references serve only as the loop condition. ApplyOverridesInternal runs its own
        // search rather than receiving them.
        VXRL_Desktop_HandMover targetHandMover = null;
        VXRL_PlayerMovement_Desktop targetPlayerMovement = null;

        while (targetHandMover == null || targetPlayerMovement == null)
        {
            if (targetHandMover == null)
            {
                targetHandMover = FindFirstObjectByType<VXRL_Desktop_HandMover>();
            }
            if (targetPlayerMovement == null)
            {
                targetPlayerMovement = FindFirstObjectByType<VXRL_PlayerMovement_Desktop>();
            }
            // Yielding null gives one search pass per frame, so the polling does not block the
            // main thread while the targets are spawning.
            yield return null;
        }

        ApplyOverridesInternal();
    }

    /// <summary>
    /// Runs a fresh FindFirstObjectByType for each target, so it behaves the same whether called
    /// from the coroutine or the button. If several instances exist, only the one Unity returns
    /// first is changed. The two targets are handled independently: a missing hand mover logs a
    /// warning, but the player movement overrides still run.
    /// </summary>
    private void ApplyOverridesInternal()
    {
        // --- Apply VXRL_Desktop_HandMover Overrides ---
        VXRL_Desktop_HandMover handMover = FindFirstObjectByType<VXRL_Desktop_HandMover>();
        if (handMover != null)
        {
            // Plain values are assigned before any action swap, so they are already in place when
            // the component is toggled off and on further down.
            if (overrideUpDownSpeed_Scroll) handMover.UpDownSpeed_Scroll = upDownSpeed_Scroll;
            if (overrideUpDownSpeed_Button) handMover.UpDownSpeed_Button = upDownSpeed_Button;
            if (overrideUpDownSpeed_Gamepad) handMover.UpDownSpeed_Gamepad = upDownSpeed_Gamepad;
            if (overrideForwardBackSpeed) handMover.ForwardBackSpeed = forwardBackSpeed;
            if (overrideForwardBackSpeed_Gamepad) handMover.ForwardBackSpeed_Gamepad = forwardBackSpeed_Gamepad;
            if (overrideRotateSpeed) handMover.RotateSpeed = rotateSpeed;
            if (overrideRotateSpeed_Gamepad) handMover.RotateSpeed_Gamepad = rotateSpeed_Gamepad;

            if (overrideUpDownSpeed_Scroll_Mult) handMover.UpDownSpeed_Scroll_Mult = upDownSpeed_Scroll_Mult;
            if (overrideUpDownSpeed_Button_Mult) handMover.UpDownSpeed_Button_Mult = upDownSpeed_Button_Mult;
            if (overrideUpDownSpeed_Gamepad_Mult) handMover.UpDownSpeed_Gamepad_Mult = upDownSpeed_Gamepad_Mult;
            if (overrideForwardBackSpeed_Mult) handMover.ForwardBackSpeed_Mult = forwardBackSpeed_Mult;
            if (overrideForwardBackSpeed_Gamepad_Mult) handMover.ForwardBackSpeed_Gamepad_Mult = forwardBackSpeed_Gamepad_Mult;
            if (overrideRotateSpeed_Mult) handMover.RotateSpeed_Mult = rotateSpeed_Mult;
            if (overrideRotateSpeed_Gamepad_Mult) handMover.RotateSpeed_Gamepad_Mult = rotateSpeed_Gamepad_Mult;

            // The ?. makes a missing or renamed field a silent no-op. SetValue boxes the float,
            // and it throws ArgumentException if the target field's type cannot accept a float.
            if (overrideMaxXDistanceLeft) typeof(VXRL_Desktop_HandMover).GetField("MaxXDistanceLeft", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, maxXDistanceLeft);
            if (overrideMaxXDistanceRight) typeof(VXRL_Desktop_HandMover).GetField("MaxXDistanceRight", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, maxXDistanceRight);
            if (overrideMaxYDistanceUp) typeof(VXRL_Desktop_HandMover).GetField("MaxYDistanceUp", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, maxYDistanceUp);
            if (overrideMaxYDistanceDown) typeof(VXRL_Desktop_HandMover).GetField("MaxYDistanceDown", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, maxYDistanceDown);
            if (overrideMaxZDistanceForward) typeof(VXRL_Desktop_HandMover).GetField("MaxZDistanceForward", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, maxZDistanceForward);
            if (overrideMaxZDistanceBack) typeof(VXRL_Desktop_HandMover).GetField("MaxZDistanceBack", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, maxZDistanceBack);

            // NonPublic with Instance finds private or protected fields declared on
            // VXRL_Desktop_HandMover itself. Changing the flags to Public would make GetField
            // return null, and the override would do nothing.
            if (overrideUseAlternativeMaterial) typeof(VXRL_Desktop_HandMover).GetField("useAlternativeMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, useAlternativeMaterial);
            // LayerMask is a struct and is boxed by SetValue, so the target field must be a
            // LayerMask.
            if (overrideLayersToHighlight) typeof(VXRL_Desktop_HandMover).GetField("LayersToHighlight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, layersToHighlight);
            if (overrideUseHighlight) typeof(VXRL_Desktop_HandMover).GetField("UseHighlight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, useHighlight);
            if (overrideHighlightFollowerDistance) typeof(VXRL_Desktop_HandMover).GetField("HighlightFollowerDistance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, highlightFollowerDistance);
            if (overrideOffCenterThreshold) typeof(VXRL_Desktop_HandMover).GetField("OffCenterThreshold", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.SetValue(handMover, offCenterThreshold);

            // Set by any action swap that actually happened below. The component is re-enabled
            // once at the end instead of once per action.
            bool needsInputActionRebuild = false;

            if (overrideUpDownAction)
            {
                // The outgoing action is disabled here because, once its reference is overwritten,
                // nothing in this method can reach it again. The null check covers a target that
                // had no action assigned.
                if (handMover.UpDownAction != null && handMover.UpDownAction.enabled)
                    handMover.UpDownAction.Disable();
                // With the flag on and upDownAction left empty in the inspector, the hand mover is
                // given whatever this field holds, including null.
                handMover.UpDownAction = upDownAction;
                needsInputActionRebuild = true;
            }
            if (overrideGrabAndReleaseAction)
            {
                if (handMover.GrabAndReleaseAction != null && handMover.GrabAndReleaseAction.enabled)
                    handMover.GrabAndReleaseAction.Disable();
                handMover.GrabAndReleaseAction = grabAndReleaseAction;
                needsInputActionRebuild = true;
            }
            if (overrideSqueezeAction)
            {
                if (handMover.SqueezeAction != null && handMover.SqueezeAction.enabled)
                    handMover.SqueezeAction.Disable();
                handMover.SqueezeAction = squeezeAction;
                needsInputActionRebuild = true;
            }
            if (overrideHandMoveAction)
            {
                // HandMoveAction and the actions after it are reached by reflection as public
                // instance fields, unlike the three above, which are assigned directly. If the
                // field is not found, the whole block is skipped, including the rebuild flag.
                System.Reflection.FieldInfo field = typeof(VXRL_Desktop_HandMover).GetField("HandMoveAction", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    // The as cast yields null when the field holds null, so the disable step is
                    // skipped when nothing was assigned before.
                    InputAction currentAction = field.GetValue(handMover) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(handMover, handMoveAction);
                    needsInputActionRebuild = true;
                }
            }
            if (overrideRotateAction_Vector)
            {
                System.Reflection.FieldInfo field = typeof(VXRL_Desktop_HandMover).GetField("RotateAction_Vector", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(handMover) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(handMover, rotateAction_Vector);
                    needsInputActionRebuild = true;
                }
            }
            if (overrideRotateAction_Toggle)
            {
                System.Reflection.FieldInfo field = typeof(VXRL_Desktop_HandMover).GetField("RotateAction_Toggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(handMover) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(handMover, rotateAction_Toggle);
                    needsInputActionRebuild = true;
                }
            }
            if (overrideResetAction)
            {
                System.Reflection.FieldInfo field = typeof(VXRL_Desktop_HandMover).GetField("ResetAction", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(handMover) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(handMover, resetAction);
                    needsInputActionRebuild = true;
                }
            }

            // Setting enabled to false and then true makes Unity call OnDisable and then OnEnable
            // on the hand mover during this call, provided its GameObject is active. A component
            // that is already disabled is left alone, because turning it on later runs OnEnable
            // anyway.
            if (needsInputActionRebuild && handMover.enabled)
            {
                handMover.enabled = false;
                handMover.enabled = true;
            }
        }
        else
        {
            Debug.LogWarning("OverrideVXRLDesktopControls: Could not find VXRL_Desktop_HandMover component. Hand mover overrides will not be applied.");
        }

        // --- Apply VXRL_PlayerMovement_Desktop Overrides ---
        VXRL_PlayerMovement_Desktop playerMovement = FindFirstObjectByType<VXRL_PlayerMovement_Desktop>();
        // Player movement gets the same sequence as the hand mover: direct member writes first,
        // then action swaps, then a single off/on toggle.
        if (playerMovement != null)
        {
            if (overrideControllerWalkSpeed) playerMovement.ControllerWalkSpeed = controllerWalkSpeed;
            if (overrideLookSpeed) playerMovement.LookSpeed = lookSpeed;
            if (overrideLookSpeed_Gamepad) playerMovement.LookSpeed_Gamepad = lookSpeed_Gamepad;
            if (overrideUseGyroAim) playerMovement.UseGyroAim = useGyroAim;
            if (overrideLookSpeed_Gyro) playerMovement.LookSpeed_Gyro = lookSpeed_Gyro;
            if (overrideUsePhoneJoystickMove) playerMovement.UsePhoneJoystickMove = usePhoneJoystickMove;
            if (overrideLookSpeed_Swipe) playerMovement.LookSpeed_Swipe = lookSpeed_Swipe;
            if (overrideWalkSpeed_Mult) playerMovement.WalkSpeed_Mult = walkSpeed_Mult;
            if (overrideLookSpeed_Mult) playerMovement.LookSpeed_Mult = lookSpeed_Mult;
            if (overrideLookSpeed_Gamepad_Mult) playerMovement.LookSpeed_Gamepad_Mult = lookSpeed_Gamepad_Mult;
            // allowMovement and gravity are lowercase members of the movement component, assigned
            // directly like the speeds above.
            if (overrideAllowMovement) playerMovement.allowMovement = allowMovement;
            if (overrideGravity) playerMovement.gravity = gravity;

            bool needsRebuild = false;
            // Cached once because four of the action blocks below look up fields on this same
            // type.
            System.Type pmType = typeof(VXRL_PlayerMovement_Desktop);

            // MoveAction is a directly assignable member, so it needs no reflection, unlike the
            // other four actions.
            if (overrideMoveAction)
            {
                if (playerMovement.MoveAction != null && playerMovement.MoveAction.enabled)
                    playerMovement.MoveAction.Disable();
                playerMovement.MoveAction = moveAction;
                needsRebuild = true;
            }
            if (overrideLookAction)
            {
                // As in the hand mover section, a field that is missing or not public skips this
                // block, and needsRebuild stays unchanged.
                System.Reflection.FieldInfo field = pmType.GetField("LookAction", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(playerMovement) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(playerMovement, lookAction);
                    needsRebuild = true;
                }
            }
            if (overrideCrouchAction)
            {
                System.Reflection.FieldInfo field = pmType.GetField("CrouchAction", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(playerMovement) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(playerMovement, crouchAction);
                    needsRebuild = true;
                }
            }
            if (overrideFocusAction)
            {
                System.Reflection.FieldInfo field = pmType.GetField("FocusAction", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(playerMovement) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(playerMovement, focusAction);
                    needsRebuild = true;
                }
            }
            if (overrideMenuAction)
            {
                System.Reflection.FieldInfo field = pmType.GetField("MenuAction", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    InputAction currentAction = field.GetValue(playerMovement) as InputAction;
                    if (currentAction != null && currentAction.enabled)
                        currentAction.Disable();
                    field.SetValue(playerMovement, menuAction);
                    needsRebuild = true;
                }
            }

            // This is the same off/on toggle as for the hand mover, so the movement component's
            // OnDisable and OnEnable run after its actions have been replaced.
            if (needsRebuild && playerMovement.enabled)
            {
                playerMovement.enabled = false;
                playerMovement.enabled = true;
            }
        }
        else
        {
            Debug.LogWarning("OverrideVXRLDesktopControls: Could not find VXRL_PlayerMovement_Desktop component. Player movement overrides will not be applied.");
        }
    }
}
