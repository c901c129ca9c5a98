/*
 * Holds a wound's location label and its severity, from mild through life-threatening, or stopped.
 */
using UnityEngine;
using GARSATOR.StatSystem.Visuals.EVMENIA;

[System.Serializable]
public class BleedingSite : MonoBehaviour
{
    public string location;
    public Severity severity;
    public enum Severity
    {
        MILD,
        MODERATE,
        SEVERE,
        LIFE_THREATENING,
        STOPPED
    }

    

}
