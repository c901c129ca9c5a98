/*
 * Models a breadboard component that powers up from the rows its terminals plug into.
 * UpdateIOVoltageAndGrounding copies voltage, ground and IO state from those rows, and
 * CheckCanPower tests them against the device's limits.
 */
using UnityEngine;
using UnityEngine.Events;

public class BreadboardDevice : MonoBehaviour
{
    public float requiredVoltage;
    public float currentVoltage;
    public float maxVoltage;
    public bool grounding;
    public bool hasIO;
    public bool isActivated;
    public UnityEvent onActivate;
    public UnityEvent onDeactivate;

    public DeviceTerminal negativeTerminal;
    public DeviceTerminal positiveTerminal;
    public DeviceTerminal IOTerminal;

    public bool CheckCanPower()
    {
        // Voltage must lie in the inclusive range from requiredVoltage to maxVoltage and ground
        // must be present, and a device with an IO terminal also needs IO. For example, with
        // required 3, max 5, current 4.5, grounded and no IO terminal, the result is true; a
        // current of 5.5 gives false.
        if(currentVoltage >= requiredVoltage && currentVoltage <= maxVoltage && grounding)
        {
            if(IOTerminal)
            {
                if(hasIO)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        else
        {         
            return false;  
        }
    }

    public void UpdateIOVoltageAndGrounding()
    {
        // These local flags record what this pass found, so values left over from an earlier pass
        // are cleared at the end.
        bool hasVoltage = false;
        bool hasGround = false;
        bool hasDeviceIO = false;

        positiveTerminal.GetConnectedSlot().row.GetRowGrounding();
        Debug.Log(positiveTerminal.name);
        Debug.Log(positiveTerminal.connectedSlot.row);
        if(positiveTerminal.GetConnectedSlot().row.GetRowVoltage() > 0)
        {
            hasVoltage = true;
            currentVoltage = positiveTerminal.GetConnectedSlot().row.GetRowVoltage();
        }

        if(negativeTerminal.GetConnectedSlot().row.GetRowGrounding())
        {
            hasGround = true;
            grounding = true;
        }

        if(IOTerminal && IOTerminal.GetConnectedSlot().row.hasIO)
        {
            hasDeviceIO = true;
            hasIO = true;
        }

        if(!hasVoltage)
        {
            currentVoltage = 0;
        }
        if(!hasGround)
        {
            grounding = false;
        }
        if(!hasDeviceIO)
        {
            hasIO = false;
        }
    }

    
}
