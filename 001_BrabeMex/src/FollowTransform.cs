/*
 * Copies a target's position plus an offset and its rotation plus an Euler offset every frame;
 * setting a constrain flag turns off following for that part.
 */
using UnityEngine;

/// <summary>
/// Used for constant position and rotation correspondence to a specific transform (used for PT)
/// </summary>
public class FollowTransform : MonoBehaviour
{
    public Transform TransformToFollow;
    public Vector3 PositionalOffset;
    public Vector3 RotationalOffset;

    public bool constrainRotation;
    public bool constrainPosition;

    public bool onlyYPosAxis;

    // Update is called once per frame
    void Update()
    {
        if (constrainPosition == false)
        {
            if (onlyYPosAxis == true)
            {
                // Only the target's height is followed here; x and z keep this object's own values
                // before the offset is added.
                Vector3 newPos = TransformToFollow.position;
                newPos.x = transform.position.x;
                newPos.z = transform.position.z;

                transform.position = newPos + PositionalOffset;
            }
            else
            {
                transform.position = TransformToFollow.position + PositionalOffset;
            }
        }

        if (constrainRotation == false)
        {
            // Offsets are added in Euler degrees. Example: target yaw 90 with RotationalOffset.y
            // 30 gives yaw 120.
            Vector3 rotation = TransformToFollow.rotation.eulerAngles;
            rotation.x += RotationalOffset.x;
            rotation.y += RotationalOffset.y;
            rotation.z += RotationalOffset.z;

            transform.rotation = Quaternion.Euler(rotation);
        }
        
    }
}
