/*
 * Connection point on a breadboard device that stores the slot it is plugged into.
 */
using UnityEngine;
using Autohand;

public class DeviceTerminal : Connectable
{
    [SerializeField]
    BreadboardDevice device;
    public BreadboardSlot connectedSlot;

    public void SetConnectedSlot(BreadboardSlot slot)
    {
        connectedSlot = slot;
    }

    public BreadboardSlot GetConnectedSlot()
    {
        return connectedSlot;
    }
}
