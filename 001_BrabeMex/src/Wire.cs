/*
 * Models a jumper wire whose two WireConnection ends determine its voltage and grounding.
 * UpdateWireVoltageAndGrounding derives both values from whatever the ends are plugged into, using
 * a fixed precedence. SetWireConnectionSlot routes a slot to whichever end is passed in.
 */
using Autohand.Demo;
using UnityEngine;

public class Wire : MonoBehaviour
{
    /// <summary>
    /// Both ends read and write voltage and grounding through WireConnection, so they share one
    /// value.
    /// </summary>
    public float voltage;

    public bool isGround;

    /// <summary>
    /// When set, row connections do not overwrite voltage or grounding.
    /// </summary>
    public bool isConnectedToMicroController;

    public bool hasIO;

    public WireConnection connectionOne;
    public WireConnection connectionTwo;

    public void UpdateWireVoltageAndGrounding()
    {
        // Precedence: with neither end on a slot or pin, the wire is reset to 0 and not ground.
        // Otherwise a rail on end one wins, then a rail on end two, then rows. If only pins are
        // connected, nothing changes.
        if (connectionOne.GetConnectedBreadboardSlot() == null && connectionTwo.GetConnectedBreadboardSlot() == null &&
            connectionOne.GetConnectedPin() == null && connectionTwo.GetConnectedPin() == null)
        {
            voltage = 0;
            isGround = false;
            return;
        }
        else if (connectionOne.isConnectedToRail)
        {
            voltage = connectionOne.connectedSlot.rail.GetRailVoltage();
            isGround = connectionOne.connectedSlot.rail.GetRailGrounding();
            return;
        }
        else if (connectionTwo.isConnectedToRail)
        {
            voltage = connectionTwo.connectedSlot.rail.GetRailVoltage();
            isGround = connectionTwo.connectedSlot.rail.GetRailGrounding();
            return;
        }
        else if (connectionOne.isConnectedToRow)
        {
            BreadboardRow row = connectionOne.GetConnectedBreadboardSlot().row;
            if (!isConnectedToMicroController)
            {
                voltage = row.GetRowVoltage();
                isGround = row.GetRowGrounding();
            }
        }
        // This is not an else-if, so when both ends sit on rows, end two's row overwrites end
        // one's. Example: rows reporting 5 and 0 leave the wire at 0, with grounding taken from
        // the second row.
        if (connectionTwo.isConnectedToRow)
        {
            BreadboardRow row = connectionTwo.GetConnectedBreadboardSlot().row;
            if (!isConnectedToMicroController)
            {
                voltage = row.GetRowVoltage();
                isGround = row.GetRowGrounding();
            }
        }
    }

    public void SetWireConnectionSlot(WireConnection wireConnection, BreadboardSlot slot)
    {
        if (wireConnection == connectionOne)
        {
            connectionOne.SetConnectedSlot(slot);
        }
        else if (wireConnection == connectionTwo)
        {
            connectionTwo.SetConnectedSlot(slot);
        } else
        {
            // Any other connection is only logged, and neither end changes.
            Debug.LogError("BAD");
        }
    }
}
