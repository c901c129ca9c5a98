/*
 * Reports gauge-observation tasks to the step manager. The recovery task also swaps the recovery
 * machine controls, hiding the turn-on object and showing the turn-off one.
 */
using UnityEngine;

public class ManifoldGauges : MonoBehaviour
{
    [SerializeField] ModuleStepManager stepManager;
    [SerializeField] GameObject TurnOnRecoveryMachine;
    [SerializeField] GameObject TurnOffRecoveryMachine;

    public void ObserveGauagesComplete()
    {
        stepManager.CompleteTask("OBSERVE_GAUGES_DURING_RECOVERY");
        TurnOnRecoveryMachine.SetActive(false);
        TurnOffRecoveryMachine.SetActive(true);
    }

    public void ObserveGauagesDuringEvacuation()
    {
        stepManager.CompleteTask("OBSERVE_GAUGES_DURING_EVACUATION");
    }
}
