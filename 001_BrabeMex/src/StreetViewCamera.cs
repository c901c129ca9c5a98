/*
 * Rotates the object from mouse movement by adding to stored yaw and pitch angles, clamping them,
 * and applying them relative to the rotation captured in Start. In MouseXAndY mode, rotation only
 * happens while the left button is held and the pointer is not over UI. The single-axis modes
 * follow the mouse without needing a button. Public methods let other code change sensitivity,
 * toggle rotation, reset the stored angles, or set a new pose that later drags continue from.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StreetViewCamera : MonoBehaviour
{
    public enum RotationAxes
    {
        MouseXAndY = 0,
        MouseX = 1,
        MouseY = 2
    }

    public RotationAxes axes = RotationAxes.MouseXAndY;
    public float sensitivityX = 15f;
    public float sensitivityY = 15f;

    public float minimumX = -360f;
    public float maximumX = 360f;

    public float minimumY = -80f;
    public float maximumY = 80f;

    /// <summary>
    /// Yaw and pitch in degrees, added up across frames. They are never read back from the
    /// transform except in UpdateCameraRotation.
    /// </summary>
    float rotationX = 0f;
    float rotationY = 0f;

    Quaternion originalRotation;

    public bool flipControls = false;
    public bool hideCursor = false;
    public bool allowRotation = true;

    bool IsMouseOverUI()
    {
        // Returns true while the mouse is over an EventSystem object, which blocks rotation when
        // clicking 2D UI.
        return EventSystem.current.IsPointerOverGameObject();
    }

    void Update()
    {
        if (allowRotation)
        {
            // if moused presses on 2D UI, don't let head rotation happen
            if (!IsMouseOverUI())
            {
                if (axes == RotationAxes.MouseXAndY)
                {
                    // Read the mouse input axis per frame only while dragging        
                    if (Input.GetMouseButton(0) == true)
                    {
                        if (hideCursor)
                        {
                            Cursor.visible = false;
                        }

                        if (flipControls)
                        {
                            rotationX += Input.GetAxis("Mouse X") * sensitivityX;
                            rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
                        }
                        else
                        {
                            // Without flipping, dragging right lowers rotationX. A Mouse X of 0.2
                            // at sensitivity 15 subtracts 3 degrees.
                            rotationX -= Input.GetAxis("Mouse X") * sensitivityX;
                            rotationY -= Input.GetAxis("Mouse Y") * sensitivityY;
                        }

                        rotationX = ClampAngle(rotationX, minimumX, maximumX);
                        rotationY = ClampAngle(rotationY, minimumY, maximumY);

                        Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
                        // The axis is negated so that a positive rotationY tilts the view upward.
                        Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, -Vector3.right);

                        // Yaw is applied before pitch, so pitch turns about the already-yawed
                        // local right axis.
                        transform.localRotation = originalRotation * xQuaternion * yQuaternion;
                    }
                }
                else if (axes == RotationAxes.MouseX)
                {
                    rotationX += Input.GetAxis("Mouse X") * sensitivityX;
                    rotationX = ClampAngle(rotationX, minimumX, maximumX);

                    Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
                    transform.localRotation = originalRotation * xQuaternion;
                }
                else
                {
                    rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
                    rotationY = ClampAngle(rotationY, minimumY, maximumY);

                    Quaternion yQuaternion = Quaternion.AngleAxis(-rotationY, Vector3.right);
                    transform.localRotation = originalRotation * yQuaternion;
                }
            }

            // This check sits outside the UI test, so the cursor comes back on release even over
            // UI.
            if (hideCursor == true && Input.GetMouseButtonUp(0) == true)
            {
                Cursor.visible = true;
            }
        }
    }

    void Start()
    {
        // Make the rigid body not change rotation
        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;
        // Captured once here, and every rotation applied later is relative to it.
        originalRotation = transform.localRotation;
    }

    public static float ClampAngle(float angle, float min, float max)
    {
        // Wraps once, then clamps: 370 becomes 10, and with limits of -80 to 80, 100 becomes 80.
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }

    public void ResetCamera()
    {
        // Only the stored angles are zeroed, and the transform stays put until the next frame
        // applies rotation.
        rotationX = 0;
        rotationY = 0;
    }

    public void UpdateSensitivity(float value)
    {
        sensitivityX = value;
        sensitivityY = value;
    }

    public void DisableRotation()
    {
        allowRotation = false;
    }

    public void EnableRotation()
    {
        allowRotation = true;
    }

    public void UpdateCameraRotation(Vector3 rot)
    {
        transform.rotation = Quaternion.Euler(rot);
        // The angles are read back so the next drag continues from this pose. DeltaAngle maps an x
        // of 350 to -10, which after negation gives a rotationY of 10, meaning the view looks up.
        Vector3 rotAngles = transform.eulerAngles;
        rotationX = rotAngles.y;
        rotationY = -Mathf.DeltaAngle(0f, rotAngles.x);
    }

}
