using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base for museum buttons: a hand trigger activates it once, and deactivation resets the material
/// and fires onDeactivate on all clients.
/// </summary>
public abstract class MuseumButton : MonoBehaviour
{

    [SerializeField]
    protected ButtonType buttonType;

    [SerializeField]
    protected Material offMaterial;

    [SerializeField]
    protected Material onMaterial;

    [SerializeField]
    protected PushButton meshObject; // Reference to the PushButton script

    [SerializeField]
    protected UnityEvent onPressed; // UnityEvent to trigger when the button is pressed

    [SerializeField]
    protected UnityEvent onDeactivate; // UnityEvent to trigger when the button is deactivated


    [SerializeField]
    protected MuseumInteractionManager interactionManager;

    [SerializeField]
    protected int handsLayer = 9; // Layer number for the "Hands" layer

    protected MeshRenderer meshRenderer; // Reference to the MeshRenderer component

    protected AudioSource buttonClickAudio;

    public bool isActive;

    protected virtual void Start()
    {
        meshRenderer = meshObject.gameObject.GetComponent<MeshRenderer>();
        buttonClickAudio = gameObject.GetComponent<AudioSource>();
    }


    /// <summary>
    /// AllBuffered, so clients who join later replay the activation and deactivation history.
    /// </summary>
    protected void CallActivateRPC(PhotonView photonView) => photonView.RPC("Activate", RpcTarget.AllBuffered);

    public void CallDeactivateRPC(PhotonView photonView) => photonView.RPC(nameof(Deactivate), RpcTarget.AllBuffered);


    [PunRPC]
    public virtual void Deactivate()
    {
        { 
    
                // Guarded so that replayed or duplicate deactivations do not fire onDeactivate
                // twice.
                if (isActive)
                {
                    meshRenderer.material = offMaterial; // Switch to the default material
                    isActive = false; // Set the button as inactive
                    onDeactivate.Invoke(); // Invoke the assigned onDeactivate event
                }
            }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Ignores touches while active, so a button must be deactivated before it can be pressed
        // again.
        if (!isActive) // Check if the button is not active
        {
            HandleCollision(other);
        }
    }

    protected void PushButton()
    {
        if (meshObject != null)
        {
            meshObject.Push();
        }
    }

    protected void PlayClickSound()
    {
        if (buttonClickAudio != null)
        {
            buttonClickAudio.Play();
        }
    }

    /// <summary>
    /// Empty by default; subclasses decide what a collision does, including any handsLayer check.
    /// </summary>
    protected virtual void HandleCollision(Collider other)
    { // Virtual method for handling collision-specific logic
    }
}
