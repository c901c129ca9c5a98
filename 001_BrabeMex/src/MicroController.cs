/*
 * Powers a set of pins: at start only battery pins stay visible, and TurnOn reveals every pin,
 * gives VCC pins the configured voltage and marks all other pins as ground.
 */
using UnityEngine;

public class MicroController : MonoBehaviour
{

    [SerializeField] private Pin[] pinArray;
    [SerializeField] private float voltage;
    [SerializeField] private Breadboard breadboard;

    private void Start()
    {
        foreach(Pin pin in pinArray)
        {
            // Battery pins stay active from the start, and every other pin waits for TurnOn.
            if(!pin.isBatteryPin)
                pin.gameObject.SetActive(false);
        }    
    }

    //Updates the breadboard when a wire is connected or disconnected
    public void UpdateBreadboard()
    {
        breadboard.UpdateAll();
    }

    public void TurnOn()
    {
        foreach(Pin pin in pinArray)
        {
            pin.gameObject.SetActive(true);
            if(pin.pinType == PinType.VCC)
            {
                // Every VCC pin except the one named exactly "5VPin" gets IO.
                if(pin.name != "5VPin")
                {
                    pin.hasIO = true;
                }
                pin.voltage = voltage;
            }
            else
            {
                pin.isGround = true;
            }
        }
    }

    
}
