using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Turns one input action into scene events: <see cref="onInputPerformed"/> when it is performed
/// (a button pressed) and <see cref="onInputCanceled"/> when it is canceled (released). The action
/// is listened to while this component is enabled.
/// </summary>
public class OnInputEvent : MonoBehaviour
{
    [SerializeField] private InputActionReference inputAction;

    public UnityEvent onInputPerformed = new UnityEvent();
    public UnityEvent onInputCanceled = new UnityEvent();

    private void OnEnable()
    {
        if (inputAction == null || inputAction.action == null)
            return;
        inputAction.action.performed += Performed;
        inputAction.action.canceled += Canceled;
        inputAction.action.Enable();
    }

    private void OnDisable()
    {
        if (inputAction == null || inputAction.action == null)
            return;
        inputAction.action.performed -= Performed;
        inputAction.action.canceled -= Canceled;
    }

    private void Performed(InputAction.CallbackContext context) => onInputPerformed.Invoke();

    private void Canceled(InputAction.CallbackContext context) => onInputCanceled.Invoke();
}
