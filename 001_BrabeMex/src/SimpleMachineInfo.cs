/*
 * Wraps a machine reference to pass through machine events, and defines two event cycles over it
 * whose condition is the machine's state.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class MachineInfo {
    [SerializeField] private SimpleMachine machine;

    public SimpleMachine Machine => machine;

    public MachineInfo(SimpleMachine machine) {
        this.machine = machine;
    }
}

[Serializable]
public class MachineEvent : UnityEvent<MachineInfo> { }

[Serializable]
public class FullEventCycle : EventCycle<MachineInfo, InteractableState>
{
    public MachineEvent OnStart;
    public MachineEvent OnContinue;
    public MachineEvent OnEnd;

    public override void Begin() {
        // OnStart fires after base.Begin, so it follows any first-frame OnContinue and the begin
        // action.
        base.Begin();
        OnStart?.Invoke(getOutput());
    }

    public override void End() {
        // OnEnd runs after the base end action, whether the cycle stopped through TryEnd or
        // because its condition failed. If the condition fails at once, End runs inside
        // base.Begin, so OnEnd fires before OnStart.
        base.End();
        OnEnd?.Invoke(getOutput());
    }

    internal override UnityEvent<MachineInfo> GetContinuousEvent() => OnContinue;
}

[Serializable]
public class VanillaEventCycle : EventCycle<MachineInfo, InteractableState> {
    public MachineEvent OnContinue;

    internal override UnityEvent<MachineInfo> GetContinuousEvent() => OnContinue;
}
