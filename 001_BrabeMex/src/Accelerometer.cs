using UnityEngine;
using Autohand;

/// <summary>
/// Each frame, copies the transform's Euler angles into fields that can be watched in the
/// Inspector. Values are in 0–360.
/// </summary>
public class Accelerometer : MonoBehaviour
{
    private bool ready;

    [SerializeField] private float roll;
    [SerializeField] private float pitch;
    [SerializeField] private float yaw;

    // Start is called before the first frame update
    void Start()
    {
        ready = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (ready)
        {
            SetRotations();
        }
    }

    private void SetRotations()
    {
        roll = transform.eulerAngles.z;
        pitch = transform.eulerAngles.x;
        yaw = transform.eulerAngles.y;
    }
}
