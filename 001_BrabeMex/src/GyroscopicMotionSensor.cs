/*
 * Mirrors this object's rotation each frame into serialized roll, pitch and yaw fields, taken from
 * the z, x and y Euler angles in degrees.
 */
using UnityEngine;

public class GyroscopicMotionSensor : MonoBehaviour
{
    private bool ready;
    [SerializeField] private float roll;
    [SerializeField] private float pitch;
    [SerializeField] private float yaw;
    void Start()
    {
        ready = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (ready)
            SetRotations();
    }

    void SetRotations()
    {
        roll = transform.eulerAngles.z;
        pitch = transform.eulerAngles.x;
        yaw = transform.eulerAngles.y;
    }
}
