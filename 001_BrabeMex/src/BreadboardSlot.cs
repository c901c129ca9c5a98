/*
 * Acts as a female breadboard socket that reacts to its Autohand place point. When a male wire end
 * or a device terminal is placed here, the slot records it and hides its highlight. For a wire, it
 * also links the wire end back to this slot and adds the wire to the breadboard when
 * GetIsOtherWireConnectedToBB is false. It then flags the wire as on a row or a rail and refreshes
 * the breadboard in a fixed order. Removing a wire undoes the links and refreshes in the same
 * order. Only after that refresh is the wire taken off the board.
 */
using UnityEngine;
using Autohand;

public class BreadboardSlot : Connectable
{

    public delegate void SlotConnectEvent();
    public SlotConnectEvent OnConnect;
    [HideInInspector]
    public BreadboardRow row;
    [HideInInspector]
    public BreadboardRail rail;

    public Breadboard breadboard;

    public WireConnection connectedWireConnection;

    public DeviceTerminal connectedDeviceTerminal;

    [SerializeField] MeshRenderer slotHighlight;

    void Start()
    {
        // The gender is forced to Female at runtime, overriding any value set in the inspector.
        gender = ConnectionGender.Female;

        placePoint.OnPlace.AddListener(CheckConnectionOnConnect);
        placePoint.OnRemove.AddListener(CheckRemove);

        // A fresh trigger BoxCollider is added on every Start, so the prefab itself does not need
        // one.
        BoxCollider collider = gameObject.AddComponent<BoxCollider>();
        collider.isTrigger = true;
        
        // Runs the same connect path for an object that the place point is configured to hold from
        // the start.
        if (placePoint.startPlaced)
        {
            CheckConnectionOnConnect(placePoint, placePoint.startPlaced);
        }
    }

    void CheckConnectionOnConnect(PlacePoint placePoint, Grabbable grabbable)
    {
        // Only male wire ends connect as wires; any other grabbable counts only if it carries a
        // DeviceTerminal, and otherwise nothing happens.
        if (grabbable.GetComponent<WireConnection>() && grabbable.GetComponent<WireConnection>().gender == ConnectionGender.Male)
        {
            ConnectWire(grabbable.GetComponent<WireConnection>());
        }
        else if (grabbable.GetComponent<DeviceTerminal>())
        {
            ConnectTerminal(grabbable.GetComponent<DeviceTerminal>());
        }

    }

    void CheckRemove(PlacePoint placePoint, Grabbable grabbable)
    {
        if (grabbable.GetComponent<WireConnection>() && grabbable.GetComponent<WireConnection>().gender == ConnectionGender.Male)
        {
            RemoveWire(grabbable.GetComponent<WireConnection>());
        }
        else if (grabbable.GetComponent<DeviceTerminal>())
        {
            RemoveTerminal(grabbable.GetComponent<DeviceTerminal>(), grabbable);
        }

    }

    void ConnectWire(WireConnection wireConnection)
    {
        connectedWireConnection = wireConnection;
        // Parenting to the placed offset makes the wire end move with the slot.
        wireConnection.transform.parent = placePoint.placedOffset.transform;
        wireConnection.SetConnectedSlot(this);

        OnConnect?.Invoke();

        // The wire is added only when its other end is not reported on the board, so a wire with
        // both ends plugged in is added once.
        if (!connectedWireConnection.GetIsOtherWireConnectedToBB())
        {
            breadboard.AddWireToBoard(connectedWireConnection.GetOwnWire());
        }

        // Row is checked first, so a slot with both a row and a rail set marks the wire as on a
        // row only.
        if (row)
        {
            wireConnection.isConnectedToRow = true;
        }
        else if (rail)
        {
            wireConnection.isConnectedToRail = true;
        }

        // Rails, row source status, wires, rows and then devices are refreshed in this order, and
        // the removal path repeats the same sequence.
        breadboard.UpdateAllRails();
        breadboard.UpdateRowSourceStatus();
        breadboard.UpdateAllWires();
        breadboard.UpdateAllRows();
        breadboard.UpdateAllDevices();

        slotHighlight.enabled = false;

    }

    void RemoveWire(WireConnection wireConnection)
    {
        connectedWireConnection = null;
        wireConnection.SetConnectedSlot(null);

        if (row)
        {
            wireConnection.isConnectedToRow = false;
        }
        else if (rail)
        {
            wireConnection.isConnectedToRail = false;
        }

        breadboard.UpdateAllRails();
        breadboard.UpdateRowSourceStatus();
        breadboard.UpdateAllWires();
        breadboard.UpdateAllRows();
        breadboard.UpdateAllDevices();

        // This check runs after the refresh, so the wire is still on the board while rails and
        // rows recompute.
        if (!wireConnection.GetIsOtherWireConnectedToBB())
        {
            breadboard.RemoveWireFromBoard(wireConnection.GetOwnWire());
        }

        slotHighlight.enabled = true;

    }

    /// <summary>
    /// Unlike a wire, a terminal triggers no breadboard refresh and is not reparented.
    /// </summary>
    void ConnectTerminal(DeviceTerminal terminal)
    {
        connectedDeviceTerminal = terminal;
        terminal.SetConnectedSlot(this);

        slotHighlight.enabled = false;
    }

    void RemoveTerminal(DeviceTerminal terminal, Grabbable grabbable)
    {
        if (grabbable.IsHeld() && name == "Row 6. - 2") 
        {
            Debug.Log("hi");
        }
    }
}
