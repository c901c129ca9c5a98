/*
 * Routes an AC remote's power presses to one unit chosen by the Location string. "Meeting" drives
 * MeetingACUnit and machine 1 on the amperage manager, and "Server" drives ServerACUnit and
 * machine 2. Any other value changes nothing but the isOn flag.
 */
using UnityEngine;

public class HVACACRemote : MonoBehaviour
{
    [SerializeField]
    private string Location = "";
    [SerializeField]
    private HVACACUnit MeetingACUnit;
    [SerializeField]
    private HVACACUnit ServerACUnit;
    private bool isOn = false;

    [SerializeField]
    private HVACAmperageManager HVACAmperageManager;

    public void TogglePower()
    {
        // TogglePower picks the next state from isOn alone, and TurnACOn and TurnACOff leave that
        // flag untouched.
        isOn = !isOn;
        if (isOn)
        {
            TurnACOn();
        }
        else
        {
            TurnACOff();
        }
    }
    public void TurnACOn()
    {
        if (Location == "Meeting")
        {
            MeetingACUnit.TurnMachineOn();
            this.HVACAmperageManager.SetMachine1(true);
        }
        if (Location == "Server")
        {
            ServerACUnit.TurnMachineOn();
            this.HVACAmperageManager.SetMachine2(true);
        }
    }
    public void TurnACOff()
    {
        if (Location == "Meeting")
        {
            MeetingACUnit.TurnMachineOff();
            this.HVACAmperageManager.SetMachine1(false);
        }
        if (Location == "Server")
        {
            ServerACUnit.TurnMachineOff();
            this.HVACAmperageManager.SetMachine2(false);
        }
    }
}
