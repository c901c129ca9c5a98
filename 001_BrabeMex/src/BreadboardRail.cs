/*
 * Tracks the voltage or ground a breadboard rail carries, taking it only from
 * microcontroller-connected wires that plug into the rail's slots.
 */
using UnityEngine;

public class BreadboardRail : MonoBehaviour
{
    [SerializeField] private Breadboard breadboard;
    public BreadboardSlot[] slots;
    public bool isPositive;
    public float voltage;
    public bool isGround;
   
    private void Start()
    {
        // Back-links each slot so a row can reach this rail through the far end of a wire.
        foreach (BreadboardSlot slot in slots)
        {
            slot.rail = this;
        }
    }

    public void UpdateRailVoltageAndGrounding()
    {
        // A positive rail updates only its voltage and a ground rail only isGround; the other
        // field keeps its serialized value.
        if (isPositive)
        {
            bool connectedSlotsContainPositiveVoltage = false;
            foreach (BreadboardSlot slot in slots)
            {
                if(slot.connectedWireConnection)
                {
                    WireConnection wireConnection = slot.connectedWireConnection;
                    if (wireConnection.GetOwnWire().isConnectedToMicroController)
                    {
                        if(wireConnection.GetWireVoltage() > 0)
                        {
                            connectedSlotsContainPositiveVoltage = true;
                            // There is no break, so when several qualifying wires carry voltage
                            // the last slot in the array sets the value; wires at 5 and then 3.3
                            // leave the rail at 3.3.
                            voltage = wireConnection.GetWireVoltage();
                        }
                    }                        
                }
            }

            if (!connectedSlotsContainPositiveVoltage)
            {
                voltage = 0;
            }
            
        }
        else
        {

                bool foundWireGround = false;
                foreach (BreadboardSlot slot in slots)
                {
                    if(slot.connectedWireConnection)
                    {
                        WireConnection wireConnection = slot.connectedWireConnection;
                        if (wireConnection.GetOwnWire().isConnectedToMicroController)
                        {
                            if (wireConnection.GetWireGrounding())
                            {
                                foundWireGround = true;
                                isGround = true;
                            }
                        }
                    }
                }

                if (!foundWireGround)
                {
                    isGround = false;
                }
        }
    }

    public float GetRailVoltage()
    {
        return voltage;
    }

    public bool GetRailGrounding()
    {
        return isGround;
    }

}
