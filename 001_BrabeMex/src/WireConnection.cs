/*
 * Represents one end of a Wire as a grabbable Connectable. It records the breadboard slot or pin
 * it is attached to, flags for row or rail attachment, and a colour string. Voltage, grounding and
 * IO reads and writes are forwarded to the parent Wire, so both ends share those values. Start
 * links it to its sibling end.
 */
using Autohand;
using Wires;
using UnityEngine;

[RequireComponent(typeof(Grabbable))]
public class WireConnection : Connectable
{
    public BreadboardSlot connectedSlot;
    public Pin connectedPin;
    [SerializeField] private Wire ownWire;
    public WireConnection otherWireConnection;

    public string color;

    public bool isConnectedToRow;
    public bool isConnectedToRail;

    /// <summary>
    /// Starts true and is cleared by WireSupply when this end leaves the supply box.
    /// </summary>
    public bool isInWireSpawnerCollider { get; set; } = true;

    /// <summary>
    /// otherWireConnection stays unset until Start runs. An end that is neither connectionOne nor
    /// connectionTwo of ownWire gets connectionOne as its sibling.
    /// </summary>
    void Start()
    {
        if (ownWire.connectionOne == this)
        {
            otherWireConnection = ownWire.connectionTwo;
        } else
        {
            otherWireConnection = ownWire.connectionOne;
        }
    }

    public void SetConnectedSlot(BreadboardSlot slot)
    {
        connectedSlot = slot;
    }

    public void SetConnectedPin(Pin pin)
    {
        connectedPin = pin;
    }

    public float GetWireVoltage()
    {
        return ownWire.voltage;
    }

    public bool GetWireGrounding()
    {
        return ownWire.isGround;
    }

    public void SetWireVoltage(float value)
    {
        ownWire.voltage = value;
    }

    public void SetWireGrounding(bool value)
    {
        ownWire.isGround = value;
    }

    public bool GetIsWireConnectedToPowerSource()
    {
        return ownWire.isConnectedToMicroController;
    }

    public BreadboardSlot GetConnectedBreadboardSlot()
    {
        return connectedSlot;
    }

    public Pin GetConnectedPin()
    {
        return connectedPin;
    }

    public Wire GetOwnWire()
    {
        return ownWire;
    }

    /// <summary>
    /// True when the sibling end is attached to either a breadboard row or a rail.
    /// </summary>
    public bool GetIsOtherWireConnectedToBB()
    {
        return otherWireConnection.isConnectedToRow || otherWireConnection.isConnectedToRail;
    }

    public void SetWireIO(bool value)
    {
        ownWire.hasIO = value;
    }
}
