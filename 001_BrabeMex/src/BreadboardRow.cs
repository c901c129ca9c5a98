/*
 * Derives a breadboard row's voltage, ground and IO state from the wires plugged into its slots,
 * optionally reshaped by a resistor. It also records whether those wires lead to a powered or
 * grounded rail.
 */
using UnityEngine;

public class BreadboardRow : MonoBehaviour
{
    public BreadboardSlot[] slots;
    public int rowNum;

    public bool hasIO;
    
    [SerializeField] private Resistor connectedResistor;
    
    public bool hasPositiveRailSource;

    public bool hasNegativeRailSource;

    public float voltage;
    public bool isGround;
    private void Start()
    {
        // The back-link lets a device terminal's slot lead to this row.
        foreach (BreadboardSlot slot in slots)
        {
            slot.row = this;
        }
    }

    public void UpdateRowVoltageAndGrounding()
    {
        bool foundWirePowerSource = false;
        bool foundWireGround = false;
        bool foundIO = false;

        foreach(BreadboardSlot slot in slots)
        {
            if(slot.connectedWireConnection)
            {
                if (slot.connectedWireConnection.GetWireVoltage() > 0)
                {
                    foundWirePowerSource = true;
                    // The last voltage-carrying slot wins: wires at 5 and then 3.3 leave the row
                    // at 3.3.
                    voltage = slot.connectedWireConnection.GetWireVoltage();
                }

                if (slot.connectedWireConnection.GetWireGrounding())
                {
                    foundWireGround = true;
                    isGround = true;
                }

                if (slot.connectedWireConnection.GetOwnWire().hasIO)
                {
                    foundIO = true;
                    hasIO = true;
                }
            }
        }

        if (connectedResistor)
        {
            // The resistor writes the row voltage through an out parameter, but the voltage is
            // reset to 0 below if no wire brought power.
            connectedResistor.ModifyVoltageOfRow(out voltage);
        }

        if (!foundWirePowerSource)
        {
            voltage = 0;
        }

        if (!foundWireGround)
        {
            isGround = false;
        }

        if (!foundIO)
        {
            hasIO = false;
        }
    }

    public float GetRowVoltage()
    {
        return voltage;
    }

    public bool GetRowGrounding()
    {
        return isGround;
    }

    public void CheckRailSourceStatus()
    {
        // Both flags are recomputed from scratch on each call.
        hasPositiveRailSource = false;
        hasNegativeRailSource = false;

        foreach (BreadboardSlot slot in slots)
        {
            if(slot.connectedWireConnection)
            {
                // Checks the far end of each plugged wire and stops at the first rail that is
                // powered or grounded. A row wired to both a positive and a ground rail therefore
                // records only whichever one its slot order reaches first, and a rail that is both
                // powered and grounded counts as positive.
                if(slot.connectedWireConnection.otherWireConnection.isConnectedToRail)
                {
                    if(slot.connectedWireConnection.otherWireConnection.connectedSlot.rail.voltage > 0)
                    {
                        hasPositiveRailSource = true;
                        break;
                    }
                    if(slot.connectedWireConnection.otherWireConnection.connectedSlot.rail.isGround)
                    {
                        hasNegativeRailSource = true;
                        break;
                    }
                }
            }
            
        }

        // A row without a rail source loses its voltage and ground here; UpdateAllRows later
        // recalculates them from the wires.
        if(!hasPositiveRailSource)
            voltage = 0;

        if(!hasNegativeRailSource)
            isGround = false;
        
    }
    
}
