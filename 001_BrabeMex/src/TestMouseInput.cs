/*
 * Logs "Clicked" each time the PlayerInput action named "New action" performs; FindAction with
 * true throws in Awake if that action is missing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TestMouseInput : MonoBehaviour
{
    PlayerInput playerInput;

    protected void Awake()
    {
        playerInput= GetComponent<PlayerInput>();
        playerInput.actions.FindAction("New action", true).performed += A_performed;
    }

    private void A_performed(InputAction.CallbackContext obj)
    {
        Debug.Log("Clicked");
    }

}
