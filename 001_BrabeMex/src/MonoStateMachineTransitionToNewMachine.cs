/*
 * When the MonoStateController on this object raises onExitState, this deactivates that object and
 * activates toMachine's. Start replaces any fromMachine set in the inspector with that sibling
 * controller.
 */
using UnityEngine;

[RequireComponent(typeof(MonoStateController))]
public class MonoStateMachineTransitionToNewMachine : MonoBehaviour
{
    public MonoStateController fromMachine;
    public MonoStateController toMachine;

    private void Start()
    {
        fromMachine = GetComponent<MonoStateController>();
        fromMachine.onExitState.AddListener(ToNextMachine);
    }

    private void ToNextMachine()
    {
        fromMachine.gameObject.SetActive(false);
        toMachine.gameObject.SetActive(true);
    }
}
