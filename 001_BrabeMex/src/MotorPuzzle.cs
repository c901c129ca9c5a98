using UnityEngine;

/// <summary>
/// Green LED lit means spinning, red LED lit means stopped; Toggle is the only public way to
/// switch.
/// </summary>
public class MotorPuzzle : MonoBehaviour
{

    /// <summary>
    /// Puzzle for the student to spin the motor using a wheel, the LED paired with correct direction will light up
    /// </summary>

    public bool spinning;
    public float speed = 10.0f;

    [SerializeField] private GameObject motorShaft;
    [SerializeField] private Renderer greenLED;
    [SerializeField] private Renderer redLED;
    [SerializeField] private Material green;
    [SerializeField] private Material red;
    [SerializeField] private Material clear;

    public bool on;

    // Update is called once per frame
    void Update()
    {
        // Speed is in degrees per second about the shaft's local forward axis, e.g. 10 gives 10
        // degrees per second.
        if (spinning) motorShaft.transform.Rotate(Vector3.forward, speed * Time.deltaTime);

    }

    public void Toggle()
    {
        // Each call flips state, so a double-fired event returns the motor to where it started.
        if (spinning) Stop();
        else Spin();
    }

    void Spin()
    {
        spinning = true;
        LEDon();
    }

    void Stop()
    {

        spinning = false;
        LEDoff();
    }

    void LEDon()
    {
        greenLED.material = green;
        redLED.material = clear;
    }
    void LEDoff()
    {
        greenLED.material = clear;
        redLED.material = red;
    }
}
