/*
 * Shows clipboardVisual while the serialized input action is held: its started phase activates the
 * visual and its canceled phase hides it again.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ActivityClipboard : MonoBehaviour
{
    [SerializeField]
    private InputAction action;
    [SerializeField]
    private GameObject clipboardVisual;

    void OnEnable()
    {
        action.Enable();
        action.started += ctx => clipboardVisual.SetActive(true);
        action.canceled += ctx => clipboardVisual.SetActive(false);
    }
}
