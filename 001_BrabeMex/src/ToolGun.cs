/*
 * Each time the referenced trigger action is performed, plays the accept sound if inArea is set
 * and the deny sound otherwise. SetInArea lets events or other objects change that flag.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ToolGun : MonoBehaviour
{
    [SerializeField] 
    private InputActionReference pressTrigger;

    [SerializeField] 
    private AudioSource audioSource;

    [SerializeField] 
    private AudioClip acceptSound;
    
    [SerializeField] 
    private AudioClip denySound;

    [SerializeField] 
    private bool inArea;

    public void SetInArea(bool val)
    {
        inArea = val;
    }
    
    private void OnEnable()
    {
        pressTrigger.action.Enable();
        pressTrigger.action.performed += PressTrigger;
    }
    
    private void OnDisable()
    {
        // The action belongs to an input asset, so disabling it here also turns it off for
        // anything else reading it.
        pressTrigger.action.Disable();
        pressTrigger.action.performed -= PressTrigger;
    }

    private void PressTrigger(InputAction.CallbackContext ctx)
    {
        if (inArea)
            Accept();
        else
            Deny();
    }

    private void Accept()
    {
        audioSource.PlayOneShot(acceptSound);
    }
    
    private void Deny()
    {
        audioSource.PlayOneShot(denySound);
    }
}
