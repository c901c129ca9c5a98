/*
 * Holds inspector references to three state controllers and to the state for each activity. Begin
 * has an empty body, so calling it changes nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class VetTechActivityBuilder : MonoBehaviour
{
    public MonoStateController activity;
    public MonoStateController species;
    public MonoStateController examRoom;
    
    [Header("Activities")]
    public MonoState personalSafety;
    public MonoState kenneling;
    public MonoState behavior;
    public MonoState grooming;
    public MonoState labwork;
    public MonoState surgeryAssistance;
    public MonoState records;

    public MonoState practiceFullScenario;
    
    public void Begin()
    {
        
    }
}
