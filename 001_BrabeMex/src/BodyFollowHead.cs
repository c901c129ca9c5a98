using UnityEngine;

public class BodyFollowHead : IKController
{
    public Transform playerTransform; // Reference to the player object

    public Vector3 rotationOffset;  // Offset to match the direction
    public Vector3 headRotationOffset;  // Offset to match the direction

    private Quaternion targetRotation;
    public Vector3 rootToHeadOffset;
    public Transform cameraParent;

    [Header("LookingDownFixer")]
    public Transform neck1;
    public float speed = 2.5f;

    private Camera cachedCamera;

    private float moveHeadBack = -0.1f;
    public float headXRotationLimit = 50;
    public float headZRotationLimit = 50;

    public Vector3 lookDownBodyMovement = new Vector3(0.1f, 0, -0.14f);
    //X On top of body movement, Y when body is facing direction, Z when player is fully facing
    public Vector3 lookDownNeckMovement = new Vector3(5, 15, 40);
    //X on min camera clip, Y when player faces forward, Z when player is fully facing camera clip
    public Vector3 lookDownCameraClip = new Vector3(0.15f, 0.1f, 0.1f);


    public override void SetRigReferences(Transform headTarget,
                                          Transform leftHandTarget = null,
                                          Transform rightHandTarget = null,
                                          Autohand.AutoHandPlayer autoHandPlayer = null)
    {
        headsetTransform = headTarget;
        CalculateOffset();
    }

    public void CalculateOffset()
    {
        // The offset is taken once while the rig is configured and is then added to the headset
        // position every frame. Recalculate it if the rig is re-posed.
        rootToHeadOffset = playerTransform.position - rigHeadTransform.position;
        configured = true;
    }

    private void Start()
    {
        cachedCamera = Camera.main;
    }

    private void Update()
    {
        if (!configured)
        {
            return;
        }

        // Get the direction to look at, ignoring Y component for horizontal rotation
        Vector3 directionToTarget = headsetTransform.transform.forward;
        // Flattening the direction keeps the body upright. A headset looking straight up or down
        // gives a zero vector, and LookRotation then logs a warning.
        directionToTarget.y = 0;

        // Calculate the rotation to look at the target's horizontal direction
        targetRotation = Quaternion.LookRotation(directionToTarget);

        Quaternion moveOffset = Quaternion.Euler(rotationOffset);

        // Smoothly rotate towards the target rotation
        playerTransform.rotation = Quaternion.Lerp(
                                                   playerTransform.rotation,
                                                   targetRotation * moveOffset,
                                                   speed * Time.deltaTime);


        Vector3 currentPos = new Vector3(headsetTransform.position.x,
                                         headsetTransform.position.y,
                                         headsetTransform.position.z);

        playerTransform.position = currentPos + rootToHeadOffset;

        // Normalize the headTargetRotation so that upward rotations are positive
        float headTargetRotation = ((headsetTransform.eulerAngles.x + 180) % 360) - 180;

        float mov;
        float neck;
        float nearClipPlane;

        // Each value blends from its .x entry at −90 degrees (−50 for the neck) to .y at 0, then
        // to .z at +90 (+50 for the neck).
        if (headTargetRotation <= 0)
        {
            mov = Mathf.Lerp(lookDownBodyMovement.x,
                             lookDownBodyMovement.y,
                             Mathf.InverseLerp(-90, 0, Mathf.Clamp(headTargetRotation, -90, 90)));

            neck = Mathf.Lerp(lookDownNeckMovement.x,
                              lookDownNeckMovement.y,
                              Mathf.InverseLerp(-50, 0, Mathf.Clamp(headTargetRotation, -50, 50)));

            nearClipPlane = Mathf.Lerp(lookDownCameraClip.x,
                                       lookDownCameraClip.y,
                                       Mathf.InverseLerp(-90, 0, Mathf.Clamp(headTargetRotation, -90, 90)));
        }
        else
        {
            mov = Mathf.Lerp(lookDownBodyMovement.y,
                             lookDownBodyMovement.z,
                             Mathf.InverseLerp(0, 90, Mathf.Clamp(headTargetRotation, -90, 90)));

            neck = Mathf.Lerp(lookDownNeckMovement.y,
                              lookDownNeckMovement.z,
                              Mathf.InverseLerp(0, 50, Mathf.Clamp(headTargetRotation, -50, 50)));

            nearClipPlane = Mathf.Lerp(lookDownCameraClip.y,
                                       lookDownCameraClip.z,
                                       Mathf.InverseLerp(0, 90, Mathf.Clamp(headTargetRotation, -90, 90)));
        }

        // A fixed 15-degree bias is added to the neck on top of the blended angle.
        neck += 15;

        // The body is pushed back along the flattened facing direction and lowered by mov, so the
        // neck does not appear inside the view when looking down.
        playerTransform.position += directionToTarget * moveHeadBack - transform.up * mov;

        neck1.localEulerAngles = new Vector3(neck1.localEulerAngles.x,
                                             neck1.localEulerAngles.y,
                                             neck);

        // Only the local player's camera clip is changed, so remote avatars leave the main camera
        // alone.
        if (isLocal)
        {
            cachedCamera.nearClipPlane = nearClipPlane;
        }

        if (cameraParent != null)
        {
            cameraParent.localPosition = Vector3.zero;
        }

        Vector3 eulerAngles = headsetTransform.rotation.eulerAngles;

        // Normalize the angles to be within -180 to 180 range instead of 0 to 360
        if (eulerAngles.x > 180) eulerAngles.x -= 360; // normalize X angle
        if (eulerAngles.z > 180) eulerAngles.z -= 360; // normalize Z angle

        var tempX = eulerAngles.x;

        // Clamp and invert the x and z rotations
        eulerAngles.x = Mathf.Clamp(-eulerAngles.z, -headXRotationLimit, headXRotationLimit); // invert and clamp x
        eulerAngles.z = Mathf.Clamp(tempX, -headZRotationLimit, headZRotationLimit); // invert and clamp z

        // Convert back to 0-360 range if desired (optional)
        if (eulerAngles.x < 0) eulerAngles.x += 360;
        if (eulerAngles.z < 0) eulerAngles.z += 360;

        eulerAngles += headRotationOffset;

        rigHeadTransform.rotation = Quaternion.Euler(eulerAngles);
    }
}
