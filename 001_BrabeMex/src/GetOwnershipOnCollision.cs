/*
 * Requests network ownership of this object when it is owned remotely, not held over the network,
 * and struck by a rigidbody belonging to the local player's body or either hand. Init can replace
 * the transformable that Awake finds on the same GameObject.
 */
using UnityEngine;
using Autohand;

public class GetOwnershipOnCollision : MonoBehaviour
{
    private XRUserTransformable transformable;
    private AutoHandPlayer _player;

    public void Init(XRUserTransformable _transformable)
    {
        transformable = _transformable;
    }

    void Awake()
    {
        transformable = GetComponent<XRUserTransformable>();
        _player = AutoHandPlayer.Instance;
    }

    void OnCollisionEnter(Collision col)
    {
        //let's only worry about collisions with objects that aren't already mine.
        if (transformable.GetPhotonView.IsMine) return;
        if (transformable.GetGrabbableNetworkController.IsHeldNetworked) return;
        
        // Collisions are matched by the attached rigidbody's GameObject, so colliders under a hand
        // or the player body count, while colliders with no rigidbody are ignored.
        if (!col.collider.attachedRigidbody) return;
        
        if (col.collider.attachedRigidbody.gameObject == _player.gameObject
            || col.collider.attachedRigidbody.gameObject == _player.handLeft.gameObject
            || col.collider.attachedRigidbody.gameObject == _player.handRight.gameObject)
        {
            transformable.AttemptOwnership();
        }
    }
}
