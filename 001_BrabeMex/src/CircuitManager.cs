/*
 * Tracks which meter leads, resistors and components the trainee has connected or identified,
 * shows a reading for the current state and reports finished tasks to the step manager. Each
 * connect or disconnect method flips one flag and then re-evaluates. The wire methods go through
 * CheckConnection, which refreshes the text and fires the completion events once both leads are
 * on. The resistor methods go through CheckResistorConnected. SimpleCircuit and ParallelCircuit
 * choose which reading and which task ID apply, and the identify methods complete their tasks as
 * soon as their flags allow.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class CircuitManager : MonoBehaviour
{
    public bool RedWireConnected = false;
    public bool BlackWireConnected = false;
    [SerializeField] private Text voltageReading;
    public bool VoltmeterConnected;
    /// <summary>
    /// Latches after the first full connection, so the events list runs at most once for this
    /// component's lifetime; disconnecting a lead does not clear it.
    /// </summary>
    private bool testComplete = false;

    public List<UnityEvent> events;

    public bool SimpleCircuit;
    public bool ParallelCircuit;

    public bool resistor1Connected = false;
    public bool resistor2Connected = false;

    [SerializeField] ModuleStepManager stepManager;

    public bool RelayIdentified;
    public bool ContactorIdentified;
    public bool CapacitorIdentified;
    

    // Start is called before the first frame update
    void Start()
    {
       
    }

    public void RedWireConnect()
    { 
        RedWireConnected=true;
        CheckConnection();
    }

    public void RedWireDisconnected()
    { 
        RedWireConnected=false;
        CheckConnection();
    }

    public void BlackWireConnect()
    { 
        BlackWireConnected=true;
        CheckConnection();
    }

    public void BlackWireDisconnected()
    { 
        BlackWireConnected=false;
        CheckConnection();
    }

    /// <summary>
    /// Both leads must be on for a non-zero reading. TestComplete is called on every full
    /// connection, but its latch keeps the events from repeating.
    /// </summary>
    public void CheckConnection()
    {
        if (RedWireConnected && BlackWireConnected)
        {
            VoltmeterConnected = true;
            VoltageReading(VoltmeterConnected);
            TestComplete();
        }
        else
        {
            VoltmeterConnected = false;
            VoltageReading(VoltmeterConnected);        
        }
    }

    /// <summary>
    /// Later checks overwrite earlier text, so a circuit flag takes precedence. With SimpleCircuit
    /// set and both leads on, the text ends as the resistance string rather than the voltage. If
    /// both circuit flags are set, the parallel text wins because it is written last. The parameter
    /// shadows the field of the same name.
    /// </summary>
    public void VoltageReading(bool VoltmeterConnected)
    {
        if (VoltmeterConnected)
        {
            voltageReading.text = ("120 VOLTS");
        }
        else
        {
            voltageReading.text = ("0 VOLTS");
        }

        if (SimpleCircuit & VoltmeterConnected)
        {
            voltageReading.text = ("2.01 kOHM");
        }
        else if (SimpleCircuit && !VoltmeterConnected)
        {
            voltageReading.text = ("0 kOHM");
        }

        if (ParallelCircuit & VoltmeterConnected)
        {
            voltageReading.text = ("499 kOHM");
        }
        else if (ParallelCircuit && !VoltmeterConnected)
        {
            voltageReading.text = "0 kOHM";
        }

    }

    public void TestComplete()
    {
        if (!testComplete)
        {
            testComplete = true;
            foreach (UnityEvent ev in events)
            {
                ev.Invoke();
            }
        }
    }

    public void Resistor1Connected() 
    {
        resistor1Connected = true;
        CheckResistorConnected();    
    }

    public void Resistor1Disconnected() 
    { 
        resistor1Connected = false;
        CheckResistorConnected();
    }

    public void Resistor2Connected() 
    { 
        resistor2Connected = true;
        CheckResistorConnected();    
    }

    public void Resistor2Disconnected() 
    { 
        resistor2Connected = false;
        CheckResistorConnected();
    }

    /// <summary>
    /// Completes a task only when both resistors are in, and with both circuit flags set both task
    /// IDs are sent. Reconnecting after a disconnect sends the ID again, and the step manager's
    /// guards decide what happens to the repeat.
    /// </summary>
    public void CheckResistorConnected() 
    { 
        if (SimpleCircuit && resistor1Connected && resistor2Connected)
        {
            stepManager.CompleteTask("BUILD_SIMPLE_SERIES_CIRCUIT");
        }

        if (ParallelCircuit && resistor1Connected && resistor2Connected)
        {
            stepManager.CompleteTask("BUILD_SIMPLE_PARALLEL_CIRCUIT");
        }
    }

    public void RelayFound()
    { 
        RelayIdentified = true;

        // Whichever of the relay or contactor is found second completes the shared task; neither
        // flag is ever cleared.
        if (RelayIdentified && ContactorIdentified)
        { 
            stepManager.CompleteTask("IDENTIFY_RELAY_AND_CONTACTOR");
        }
    }

    public void ContactorFound()
    { 
        ContactorIdentified = true;

        if (RelayIdentified && ContactorIdentified)
        {
            stepManager.CompleteTask("IDENTIFY_RELAY_AND_CONTACTOR");
        }
    }

    public void CapacitorFound()
    { 
        CapacitorIdentified=true;
        stepManager.CompleteTask("IDENTIFY_CAPACITOR");
    }
}
