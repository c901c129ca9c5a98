/*
 * Stores a resistance value, and ModifyVoltageOfRow hands that same number back through its out
 * parameter.
 */
using UnityEngine;

public class Resistor : MonoBehaviour
{

    public float resistance;

    [SerializeField] private ResistorTerminal terminalOne;
    [SerializeField] private ResistorTerminal terminalTwo;

    public void ModifyVoltageOfRow(out float voltage)
    {
        voltage = resistance;
    }
}
