/*
 * Resistor end that records a breadboard slot and reports its resistor's resistance.
 */
using UnityEngine;

public class ResistorTerminal : MonoBehaviour
{

    [SerializeField] private Resistor resistor;
    public BreadboardSlot connectedSlot;

    public float GetResistance()
    {
        return resistor.resistance;
    }
}
