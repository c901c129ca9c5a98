/*
 * Turns this object each frame to face away from a target, which is the main camera unless
 * SetTarget supplies another transform. The turn is eased toward the desired rotation rather than
 * snapped.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{

    public Transform target;
    public Vector3 offset;
    [Range(0.1f, 5)]
    public float Speed = 1.5f;
    public bool LockXZ = true;

    private float startingX;
    private float startingZ;
        
    private Camera cam;
    public void SetTarget(Transform _target)
    {
        target = _target;
    }

    private void Awake()
    {
        // These are raw quaternion components, not Euler angles, and LockXZ writes them back into
        // the desired quaternion.
        startingX = gameObject.transform.localRotation.x;
        startingZ = gameObject.transform.localRotation.z;
        cam = Camera.main;
    }
    
    
    private void Update()
    {
        //rotate panel to look at you
        if (target == null)
            target = cam.transform;

        // Negating the direction to the target points the forward axis away from it, so a panel's
        // front side faces the viewer.
        var desiredRot = Quaternion.LookRotation(-(new Vector3(target.position.x, target.position.y, target.position.z) - transform.position), Vector3.up);
        desiredRot *= Quaternion.Euler(offset);

        if (LockXZ)
        {
            desiredRot.x = startingX;
            desiredRot.z = startingZ;
        }

        // The blend factor is per frame, e.g. at 60 fps with Speed 1.5 it is 0.025, so the
        // rotation closes in gradually.
        transform.rotation = Quaternion.Slerp(transform.rotation, desiredRot, Time.deltaTime * Speed);
    }
}
