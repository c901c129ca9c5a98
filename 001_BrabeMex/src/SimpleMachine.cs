/*
 * Tracks which controllers hover over this interactable and which hold it, and moves its state
 * between Standby, Hover and Active. Entering adds a controller to interactors and subscribes its
 * trigger-press event to InteractorSelect. A press moves the controller into activeInteractors,
 * swaps that subscription for a trigger-release one bound to InteractorDeselect, and applies the
 * avatar pose. Entering Hover or Active starts the matching event cycle, which keeps running while
 * the state stays the same. Subclasses react through the hover and select hooks.
 */
using System.Collections.Generic;
using SolreTix;
using UnityEngine;
using UnityEngine.Events;

public class SimpleMachine : Interactable
{
    [HideInInspector] [SerializeField] protected MachineInfo info;
    public AvatarPose avatarPose;
    public FullEventCycle operationCycle;
    public FullEventCycle hoverCycle;
    public VanillaEventCycle warningCycle;
    public bool AllowPlayerMovement;
    private InteractableState state;
    public MachineInfo Info => info;

    public Control.Type controlType;

    public InteractableState State {
        get {
            return state;
        }
        private set {
            // Only a real change starts a cycle, so setting the same state twice does not restart
            // it. Standby and Off start none.
            if (state == value) return;
            state = value;
            switch (state) {
                case InteractableState.Active:
                    operationCycle.Begin();
                    break;
                case InteractableState.Hover:
                    hoverCycle.Begin();
                    break;
            }
        }
    }

    private bool initialized;

    internal virtual void Awake() {
        Init();
    }

    private bool Init() {
        if (initialized) return false;
        info = new MachineInfo(this);
        // Each cycle's condition is IsState with its own state, so the hover cycle runs while the
        // state is Hover and the operation cycle while it is Active.
        hoverCycle.Init(this, IsState, RetrieveInfo, InteractableState.Hover);
        operationCycle.Init(this, IsState, RetrieveInfo, InteractableState.Active);
        interactors = new List<InteractorInfo>();
        activeInteractors = new List<InteractorInfo>();
        initialized = true;
        return true;
    }

    [SerializeField] protected List<InteractorInfo> interactors;
    [SerializeField] protected List<InteractorInfo> activeInteractors;

    private void OnEnable() {
        // Writes the field, not the property, so enabling starts no cycle.
        state = InteractableState.Standby;
    }

    /// <summary>
    /// Stops any running cycle and frees every held controller's selection and avatar constraint
    /// sources, then empties the held list.
    /// </summary>
    protected virtual void OnDisable() {
        operationCycle.TryEnd();
        hoverCycle.TryEnd();
        state = InteractableState.Off;
        foreach (var info in activeInteractors) {
            var cInfo = info.Cast<ControllerInfo>();
            if (cInfo != null) {
                cInfo.Selecting = false;
                // Selecting lifts the movement block when AllowPlayerMovement is set, so releasing
                // here puts it back.
                if (AllowPlayerMovement) {
                    cInfo.SelectingPreventsMovement = true;
                }
                cInfo.AvatarConstraint.ResetSources();
            }
        }
        activeInteractors?.Clear();
    }

    public MachineInfo RetrieveInfo() => info;
    public bool IsState(InteractableState state) => this.state == state;

    public override void InteractorEnter(InteractorInfo other) {
        var cInfo = other.Cast<ControllerInfo>();
        // Ignores non-controller interactors, repeat entries, and controllers that are already
        // holding something.
        if (cInfo == null || interactors.Contains(other) || cInfo.Selecting) return;
        interactors.Add(other);
        if (!activeInteractors.Contains(other)) {
            cInfo.ControlInfo(controlType).FullTriggerEngagedBegan.AddListener(InteractorSelect);
        }

        OnHoverBegin(cInfo);
        // Only the first hovering controller moves Standby to Hover; from Active or Off the state
        // stays.
        if (interactors.Count == 1 && state == InteractableState.Standby) {
            State = InteractableState.Hover;
        }
    }

    public override void InteractorExit(InteractorInfo other) {
        if (interactors.Contains(other)) {
            interactors.Remove(other);
        }

        // While any other interactor still hovers, exit only releases a hand that was hovering
        // without holding, and the state stays as it is.
        var cInfo = other.Cast<ControllerInfo>();
        if (isHover) {
            if (cInfo != null && !activeInteractors.Contains(other)) {
                ReleaseHover(cInfo);
            }
            return;
        }
        switch (state) {
            case InteractableState.Active:
                // Reached only when no controller hovers any more. A held controller keeps holding
                // unless deselectOnInteractorExit is set.
                if (deselectOnInteractorExit) {
                    InteractorDeselect(other);
                }

                break;
            case InteractableState.Hover:
                State = InteractableState.Standby;
                if (cInfo != null) {
                    ReleaseHover(cInfo);
                }

                break;
        }
    }

    // A controller that stops hovering here loses its select listener, ends its hover and gets its pose back.
    private void ReleaseHover(ControllerInfo cInfo) {
        cInfo.ControlInfo(controlType).FullTriggerEngagedBegan.RemoveListener(InteractorSelect);
        OnHoverEnd(cInfo);
        cInfo.ResetAvatarPose(this);
    }

    /// <summary>
    /// True while at least one controller is in the hover list, whether or not it also holds.
    /// </summary>
    internal bool isHover => interactors.Count > 0;

    public override void InteractorSelect(InteractorInfo other) {
        if (interactors.Contains(other)) {
            var cInfo = other.Cast<ControllerInfo>();
            // A controller holds only one thing at a time and is added here at most once.
            if (cInfo != null && !cInfo.Selecting && !activeInteractors.Contains(other)) {
                activeInteractors.Add(other);
                cInfo.Selecting = true;
                if (AllowPlayerMovement) {
                    cInfo.SelectingPreventsMovement = false;
                }
                cInfo.ControlInfo(controlType).FullTriggerEngagedBegan.RemoveListener(InteractorSelect);
                cInfo.ControlInfo(controlType).FullTriggerEngagedEnded.AddListener(InteractorDeselect);
                // Only the first grab changes the state and starts the operation cycle; a second
                // hand just joins.
                if (State != InteractableState.Active) {
                    State = InteractableState.Active;
                }
                OnSelect(cInfo);
                cInfo.SetAvatarPose(avatarPose, this);

            }
        }
    }

    public override void InteractorDeselect(InteractorInfo other) {
        if (activeInteractors.Contains(other)) {
            activeInteractors.Remove(other);
        }

        // Once State has left Active, removing the controller from the held list is all that
        // happens.
        if (State != InteractableState.Active) return;
        {
            var cInfo = other.Cast<ControllerInfo>();
            if (cInfo != null) {
                cInfo.Selecting = false;
                if (AllowPlayerMovement) {
                    cInfo.SelectingPreventsMovement = true;
                }
                cInfo.ControlInfo(controlType).FullTriggerEngagedEnded.RemoveListener(InteractorDeselect);
                // When the last hand lets go, the state returns to Hover if any controller still
                // hovers, and this controller is subscribed again for a new press. Otherwise the
                // state returns to Standby.
                if (activeInteractors.Count == 0) {
                    if (isHover) {
                        State = InteractableState.Hover;
                        cInfo.ControlInfo(controlType).FullTriggerEngagedBegan.AddListener(InteractorSelect);
                        OnHoverBegin(cInfo);
                    }
                    else {
                        State = InteractableState.Standby;
                    }
                }

                OnDeselect(cInfo);
                cInfo.ResetAvatarPose(this);
            }
        }
    }

    internal virtual void OnSelect(ControllerInfo cInfo) { }

    internal virtual void OnDeselect(ControllerInfo cInfo) { }

    internal virtual void OnHoverBegin(ControllerInfo cInfo) { }

    internal virtual void OnHoverEnd(ControllerInfo cInfo) { }

    public virtual void ForceRelease() {
        // Both loops run backwards because InteractorDeselect and InteractorExit remove entries
        // from the lists being walked. Deselecting first means each exit finds the holds already
        // gone.
        for (var i = activeInteractors.Count - 1; i >= 0; i--) {
            InteractorDeselect(activeInteractors[i]);
        }

        for (var i = interactors.Count - 1; i >= 0; i--) {
            InteractorExit(interactors[i]);
        }
    }

    public InteractorInfo SharedInteractor {
        get {
            // The first held controller, or null when none holds.
            return activeInteractors?.Count > 0 ? activeInteractors[0] : null;
        }
    }
}
