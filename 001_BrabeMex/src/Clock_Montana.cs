/*
 * Turns a clock model's minute and hour hands to the local system time. It finds their pivot
 * children once in Start and sets their X rotation every frame, skipping a hand whose pivot is
 * missing.
 */
using UnityEngine;

public class Clock_Montana : MonoBehaviour
{
    public int minutes;
    public int hour;
    GameObject pointerMinutes;
    GameObject pointerHours;

    public float clockSpeed = 1;

    void Start()
    {
        Transform objMinutes = transform.Find(
            "rotation_axis_pointer_minutes"
        );
        
        Transform objHours =
            transform.Find("rotation_axis_pointer_hour");
        
        if (objMinutes)
            pointerMinutes = objMinutes.gameObject;

        if (objHours)
            pointerHours = objHours.gameObject;

        minutes = System.DateTime.Now.Minute;
        hour = System.DateTime.Now.Hour;
    }

    private void Update()
    {
        minutes = System.DateTime.Now.Minute;
        hour = System.DateTime.Now.Hour;

        float rotationMinutes = minutes * 6f;
        // For example, 3:30 gives 105 degrees, and hour 15 gives 450, which lands where hour 3
        // does.
        float rotationHour = hour * 30f + minutes * 0.5f;

        if (pointerMinutes)
        {
            // Negated so that the hands turn the other way about X.
            pointerMinutes.transform.localEulerAngles =
                new Vector3(rotationMinutes * - 1f, 0, 0);
        }

        if (pointerHours)
        {
            pointerHours.transform.localEulerAngles =
                new Vector3(rotationHour * - 1f, 0, 0);
        }
    }
}
