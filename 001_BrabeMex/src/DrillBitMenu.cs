/*
 * Shows a menu while a hand's toggle input is held. EnableInput turns on the left or right action
 * and hooks its press and release: pressing moves the menu to transformRef and raises onActivate,
 * and releasing raises onDeactivate. DisableInput undoes both for that hand.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class DrillBitMenu : MonoBehaviour
{
    public UnityEvent onActivate;

    public UnityEvent onDeactivate;

    public InputActionReference rightHandToggleMenu;
    public InputActionReference leftHandToggleMenu;

    [SerializeField] private GameObject triggerObject;
    [SerializeField] private Transform transformRef;

    public bool CanOpenMenu { get; set; }

    void Awake()
    {
        // The menu is unparented at start so it stays where Activate puts it instead of following
        // its original parent.
        transform.SetParent(null);
    }

    public void EnableInput(bool isLeft)
    {
        InputAction inputActionRef;

        if (isLeft)
            inputActionRef = leftHandToggleMenu;
        else
            inputActionRef = rightHandToggleMenu;
        inputActionRef.Enable();

        // Each EnableInput call adds another handler, so calls should pair one-to-one with
        // DisableInput for the same hand.
        inputActionRef.started += OnToggleStarted;

        inputActionRef.canceled += OnToggleCanceled;
    }

    public void DisableInput(bool isLeft)
    {
        InputAction inputActionRef;

        if (isLeft)
            inputActionRef = leftHandToggleMenu;
        else
            inputActionRef = rightHandToggleMenu;
        inputActionRef.Disable();

        inputActionRef.started -= OnToggleStarted;

        inputActionRef.canceled -= OnToggleCanceled;
    }

    private void OnToggleStarted(InputAction.CallbackContext ctx)
    {
        Activate();
    }

    private void OnToggleCanceled(InputAction.CallbackContext ctx)
    {
        Deactivate();
    }
    
    private void Activate()
    {
        transform.position = transformRef.position;
        transform.forward = transformRef.forward;

        onActivate?.Invoke();
    }

    private void Deactivate()
    {
        onDeactivate?.Invoke();
    }
}
