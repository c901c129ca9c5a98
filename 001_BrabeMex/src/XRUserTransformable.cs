using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An object that users spawn and move around together (algebra weights, creator-space solids):
/// its network view, its grab controller and its body. It is possessed while a hand holds it
/// (<see cref="onPossessed"/>) and freed when the last hand lets go (<see cref="onFreed"/>); it is
/// highlighted while a hand is about to grab it.
/// </summary>
[RequireComponent(typeof(GrabbableNetworkController))]
public class XRUserTransformable : MonoBehaviour, IGrabbableEvents
{
    public UnityEvent onPossessed = new UnityEvent();
    public UnityEvent onFreed = new UnityEvent();

    private PhotonView photonView;
    private GrabbableNetworkController networkController;
    private Grabbable grabbable;
    private Rigidbody body;

    public PhotonView GetPhotonView => photonView;
    public GrabbableNetworkController GetGrabbableNetworkController => networkController;
    public Rigidbody GetBody => body;
    public bool IsHighlighted { get; private set; }

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
        networkController = GetComponent<GrabbableNetworkController>();
        grabbable = GetComponent<Grabbable>();
        body = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        grabbable.OnGrabEvent += Grabbed;
        grabbable.OnReleaseEvent += Released;
    }

    private void OnDisable()
    {
        grabbable.OnGrabEvent -= Grabbed;
        grabbable.OnReleaseEvent -= Released;
    }

    /// <summary>
    /// Asks for this object's network ownership, unless this client already owns it.
    /// </summary>
    public void AttemptOwnership()
    {
        if (photonView != null && !photonView.IsMine)
            photonView.RequestOwnership();
    }

    private void Grabbed(Hand hand, Grabbable grab)
    {
        if (grab.HeldCount() == 1)
            onPossessed.Invoke();
    }

    private void Released(Hand hand, Grabbable grab)
    {
        if (grab.HeldCount() == 0)
            onFreed.Invoke();
    }

    public void OnHighlight(Hand hand) => IsHighlighted = true;
    public void OnUnhighlight(Hand hand) => IsHighlighted = false;
    public void OnGrab(Hand hand) { }
    public void OnRelease(Hand hand) { }
    public bool CanGrab(Hand hand) => true;
    public Grabbable GetGrabbable() => grabbable;
}
