using UnityEngine;
using Autohand;

/// <summary>
/// Female connection on the microcontroller that passes its power, ground and IO state to a wire
/// placed on it.
/// </summary>
public class Pin : Connectable
{
    //A connection enum for what type of pin this pin is
    public PinType pinType;

    //A float referencing the voltage which will be pushed through the circuit
    public float voltage;
    public bool isGround;
    public bool hasIO;

    //This pin is one of the battery pins, these pins can not transmit wires, but will always be powered
    public bool isBatteryPin;

    [SerializeField] private MicroController microController;
    private WireConnection connectedWireConnection;
    private void Start()
    {
        gender = ConnectionGender.Female;
        // Listeners are added in Start and never removed; a second Start would register them
        // twice.
        placePoint.OnPlace.AddListener(CheckConnectionOnConnect);
        placePoint.OnRemove.AddListener(CheckConnectionOnRemove);
    }

    public void CheckConnectionOnConnect(PlacePoint placePoint, Grabbable grabbable)
    {
        if(grabbable.GetComponent<WireConnection>())
        {
            ConnectWire(grabbable.GetComponent<WireConnection>());
        }
    }

    public void CheckConnectionOnRemove(PlacePoint placePoint, Grabbable grabbable)
    {
        if(grabbable.GetComponent<WireConnection>())
        {
            RemoveWire(grabbable.GetComponent<WireConnection>());
        }
    }

    /// <summary>
    /// The wire takes voltage from VCC pins and grounding from GND pins; a pin of any other type
    /// passes neither, and IO passes independently of type.
    /// </summary>
    private void ConnectWire(WireConnection connection)
    {
        connectedWireConnection = connection;
        connection.SetConnectedPin(this);
        if(pinType == PinType.VCC)
            connection.SetWireVoltage(voltage);
        else if(pinType == PinType.GND)
            connection.SetWireGrounding(isGround);
        if(hasIO)
            connection.SetWireIO(true);
        
        // The breadboard is refreshed last so it sees the wire's updated values.
        connection.GetOwnWire().isConnectedToMicroController = true;
        microController.UpdateBreadboard();
    }

    /// <summary>
    /// Mirrors ConnectWire, resetting only the values that pin type would have set.
    /// </summary>
    private void RemoveWire(WireConnection connection)
    {
        connectedWireConnection = null;
        connection.SetConnectedPin(null);
        if(pinType == PinType.VCC)
            connection.SetWireVoltage(0f);
        else if(pinType == PinType.GND)
            connection.SetWireGrounding(false);
        if(hasIO)
            connection.SetWireIO(false);
        
        connection.GetOwnWire().isConnectedToMicroController = false;
        microController.UpdateBreadboard();
    }

}
