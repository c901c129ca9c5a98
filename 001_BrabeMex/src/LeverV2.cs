/*
 * Turns a controller's position into rotation of this lever about one axis, keeps the accumulated
 * angle between the settings' MinAngle and MaxAngle, and reports a normalized value through
 * OnChanged. Selecting subscribes OnOperate to the controller's position events, so each move runs
 * CalculateDeltaAndRotate, which measures the hand's angle, rotates by the shortest difference and
 * updates the notch index. Deselecting unsubscribes and starts Equilibrate, which eases the lever
 * onto the nearest notch unless it is grabbed again. totalAngle is the state every path reads and
 * writes, and SetTargetNotch defers itself until Awake has set up the notches.
 */
using System.Collections;
using System.Collections.Generic;
using SolreTix;
using UnityEngine;
using UnityEngine.Events;

public class LeverV2 : SimpleMachine {
    [SerializeField] Transform controllerOverride;
    public Transform ControllerOverride => controllerOverride;

    public FloatEvent OnChanged;
    public LeverSettings leverSettings;

    /// <summary>
    /// Kept so a new selection can stop a snap-to-notch animation still running from the previous
    /// release.
    /// </summary>
    Coroutine equilibrateRoutine;

    /// <summary>
    /// Offset measured once in Awake and folded into every comparison between the hand's angle and
    /// the lever's angle.
    /// </summary>
    float restAngle = 0.0f;
    float normal = 0;
    /// <summary>
    /// Accumulated rotation in degrees; the drag paths clamp it to MinAngle..MaxAngle, and the
    /// transform is only ever turned by changes in this value.
    /// </summary>
    float totalAngle = 0;

    /// <summary>
    /// If SetTargetNotch runs before Awake, its index is parked in targetNotch and Awake replays it
    /// once the notches exist.
    /// </summary>
    bool awakeCalled = false;
    int targetNotch = 0;
    bool setTargetNotchCalled = false;

    internal override void Awake() {
        base.Awake();
        // Init starts the search at 0.5 and adds a single 0.5 notch to an empty list, so later
        // lookups have an element to index.
        leverSettings.n.Init(0.5f, NotchChangedCallback);
        // Signed angle between this lever's and its parent's reference directions around the lever
        // axis.
        restAngle = Vector3.SignedAngle(
            transform.ReferenceDirection(leverSettings.axis),
            transform.parent.ReferenceDirection(leverSettings.axis),
            transform.AxisDirection(leverSettings.axis));

        awakeCalled = true;
        if(setTargetNotchCalled) {
            SetTargetNotch(targetNotch);
        }
    }

    internal override void OnHoverBegin(ControllerInfo cInfo) {
        // A light haptic pulse marks the hover, and the override transform is added as an avatar
        // constraint source until hover ends, deselection or disable removes it.
        cInfo.SendImpulse(0.7f, 0.02f);
        cInfo.AvatarConstraint.AddSource(controllerOverride);
    }

    internal override void OnHoverEnd(ControllerInfo cInfo) {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
    }

    internal override void OnSelect(ControllerInfo cInfo) {
        Debug.Log("On Select " + Time.deltaTime);
        // The first rotation runs immediately, so the lever reacts in the same frame as the grab.
        cInfo.FullPositionChanged.AddListener(OnOperate);
        CalculateDeltaAndRotate(cInfo);

        // Stopping the release animation keeps it from fighting the hand that just took the lever.
        if(equilibrateRoutine != null) {
            StopCoroutine(equilibrateRoutine);
        }
    }

    internal override void OnDeselect(ControllerInfo cInfo) {
        cInfo.FullPositionChanged.RemoveListener(OnOperate);
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        // Release starts the ease onto the nearest notch.
        equilibrateRoutine = StartCoroutine(Equilibrate());
    }

    float TotalAngle {
        set {
            var newTotalAngle = value;
            //checks if angle is outside valid range,
            //if passed, clamp value, rotate but don't set total angle;
            if(IsOutsideRange(newTotalAngle)) {
                ClampValue(ref newTotalAngle);
            }

            var deltaAngle = newTotalAngle - totalAngle;

            transform.rotation = Quaternion.AngleAxis(deltaAngle / activeInteractors.Count, transform.AxisDirection(leverSettings.axis)) * transform.rotation;
            totalAngle = newTotalAngle;
        }
    }

    /// <summary>
    /// Adds deltaAngle to totalAngle and clamps at the limits; e.g. with MaxAngle 45, totalAngle 40
    /// and a delta of 10, the total becomes 45 and only 5 degrees are rotated.
    /// </summary>
    void IncrementTotalAngle(float deltaAngle, float angleBetween) {
        var newTotalAngle = totalAngle + deltaAngle;

        //checks if angle is outside valid range,
        //if passed, clamp value,
        //then change delta angle value to not adjust below end value
        if(IsOutsideRange(newTotalAngle)) {
            ClampValue(ref newTotalAngle);
            deltaAngle = newTotalAngle - totalAngle;
        }
        //checks if angle is outside valid range,
        //if passed, clamp value,
        //then change delta angle value to zero
        else if(IsOutsideRange(restAngle - angleBetween)) {
            ClampValue(ref newTotalAngle);
            deltaAngle = 0;
        }
        totalAngle = newTotalAngle;

        // Each call applies the delta divided by the number of active interactors; with two
        // controllers each reporting 10 degrees, each applies 5, so the lever turns 10 in total.
        transform.rotation = Quaternion.AngleAxis(deltaAngle / activeInteractors.Count, transform.AxisDirection(leverSettings.axis)) * transform.rotation;
    }

    void OnOperate(InteractorInfo info) {
        Debug.Log("On Operate " + Time.deltaTime);
        var cInfo = info.Cast<ControllerInfo>();
        CalculateDeltaAndRotate(cInfo);
    }

    /// <summary>
    /// Measures the controller's angle around the axis, rotates by the gap to the lever's own
    /// angle, then recomputes normal, updates the notch index (which can fire the notch haptic
    /// callback) and sends the output.
    /// </summary>
    void CalculateDeltaAndRotate(ControllerInfo cInfo) {
        var angle = GetAngle(cInfo);

        // Mathf.DeltaAngle wraps the difference into -180..180, so crossing the seam gives a small
        // step; e.g. angles 170 and -170 differ by 20, not 340.
        var deltaAngle = Mathf.DeltaAngle(angle, -totalAngle - restAngle);

        IncrementTotalAngle(deltaAngle, angle);

        normal = totalAngle.NormalizeBetween(leverSettings.MinAngle, leverSettings.MaxAngle);

        leverSettings.n.UpdateNotchIndex(normal);

        SendOutput(normal);

        float GetAngle(ControllerInfo info) {
            // Projecting the offset onto the plane perpendicular to the axis means hand movement
            // along the axis does not change the angle.
            var direction = Vector3.ProjectOnPlane(info.Transform.position - transform.position, transform.AxisDirection(leverSettings.axis));
            return Vector3.SignedAngle(direction, transform.parent.ReferenceDirection(leverSettings.axis), transform.AxisDirection(leverSettings.axis));
        }
    }

    void ClampValue(ref float value) {
        value = Mathf.Clamp(value, leverSettings.MinAngle, leverSettings.MaxAngle);
    }

    bool IsOutsideRange(float value) {
        return value < leverSettings.MinAngle || value > leverSettings.MaxAngle;
    }

    /// <summary>
    /// Waits one frame, then interpolates totalAngle from its release value to the nearest notch in
    /// steps of 0.1, about ten frames, rotating only by each step's increment; it stops as soon as
    /// any interactor holds the lever.
    /// </summary>
    IEnumerator Equilibrate() {
        if(leverSettings.n.notches.Count == 0) {
            yield break;
        }

        // Nearest reflects the last UpdateNotchIndex call, which is the notch closest to the
        // lever's normalized position at release.
        var notch = leverSettings.n.Nearest.RemapNormal(leverSettings.MaxAngle, leverSettings.MinAngle);

        var t = 0.0f;
        var absolute = totalAngle;
        var prevAngle = totalAngle;

        yield return null;
        while(t < 1.0f) {
            if(activeInteractors.Count > 0) {
                yield break;
            }

            t += 0.1f;
            totalAngle = Mathf.Lerp(absolute, notch, t);
            transform.rotation = Quaternion.AngleAxis(totalAngle - prevAngle, transform.AxisDirection(leverSettings.axis)) * transform.rotation;

            if(leverSettings.SendOutputOnEquilibrate) {
                SendOutput(totalAngle.NormalizeBetween(leverSettings.MinAngle, leverSettings.MaxAngle));
            }

            prevAngle = totalAngle;
            yield return null;
        }
    }

    /// <summary>
    /// Jumps straight to a notch's angle without animation; targetNotch must be a valid index into
    /// the notch list.
    /// </summary>
    public void SetTargetNotch(int targetNotch) {
        if(!awakeCalled) {
            this.targetNotch = targetNotch;
            setTargetNotchCalled = true;
            return;
        }

        var angle = leverSettings.n.notches[targetNotch].RemapNormal(leverSettings.MaxAngle, leverSettings.MinAngle);

        var prevAngle = totalAngle;
        totalAngle = angle;
        transform.rotation = Quaternion.AngleAxis(totalAngle - prevAngle, transform.AxisDirection(leverSettings.axis)) * transform.rotation;

        var normal = this.totalAngle.NormalizeBetween(leverSettings.MinAngle, leverSettings.MaxAngle);

        leverSettings.n.UpdateNotchIndex(normal);

        if(leverSettings.SendOutputOnEquilibrate) {
            SendOutput(normal);
        }
    }

    /// <summary>
    /// Animated form of SetTargetNotch, using the same ten-step easing as Equilibrate and updating
    /// the notch index on every step.
    /// </summary>
    IEnumerator MoveToNotch(int targetNotch) {
        var notch = leverSettings.n.notches[targetNotch].RemapNormal(leverSettings.MaxAngle, leverSettings.MinAngle);

        var t = 0.0f;
        var absolute = totalAngle;
        var prevAngle = totalAngle;

        yield return null;
        while(t < 1.0f) {
            if(activeInteractors.Count > 0) {
                yield break;
            }

            t += 0.1f;
            totalAngle = Mathf.Lerp(absolute, notch, t);
            transform.rotation = Quaternion.AngleAxis(totalAngle - prevAngle, transform.AxisDirection(leverSettings.axis)) * transform.rotation;
            var normal = this.totalAngle.NormalizeBetween(leverSettings.MinAngle, leverSettings.MaxAngle);

            leverSettings.n.UpdateNotchIndex(normal);

            if(leverSettings.SendOutputOnEquilibrate) {
                SendOutput(normal);
            }

            prevAngle = totalAngle;
            yield return null;
        }
    }

    /// <summary>
    /// Called by Notches when the lever passes through a notch; sends a strong short pulse to every
    /// holding controller.
    /// </summary>
    void NotchChangedCallback(int direction) {
        Debug.Log("NotchChangedCallback");
        foreach(InteractorInfo info in activeInteractors) {
            var cInfo = info.Cast<ControllerInfo>();
            if(cInfo != null) {
                cInfo.SendImpulse(1f, 0.04f);
            }
        }
    }

    /// <summary>
    /// Example: normal 0.25 with InvertControl becomes 0.75, and with AxisOutput as well becomes
    /// 0.5, mapping 0..1 onto -1..1.
    /// </summary>
    public void SendOutput(float normal) {
        var output = normal;

        if(leverSettings.InvertControl) {
            output = 1.0f - output;
        }

        if(leverSettings.AxisOutput) {
            output = (output * 2) - 1;
        }

        if(leverSettings.OutputHaptics) {
            foreach(InteractorInfo info in activeInteractors) {
                var cInfo = info.Cast<ControllerInfo>();
                if(cInfo != null) {
                    // Pulse strength follows the output's magnitude, so an axis output near 0
                    // barely vibrates.
                    cInfo.SendImpulse(Mathf.Abs(output), 0.04f);
                }
            }
        }

        OnChanged?.Invoke(output);
    }

    /// <summary>
    /// Removes the override constraint source from every controller still holding the lever before
    /// the base disable runs.
    /// </summary>
    protected override void OnDisable() {
        foreach(InteractorInfo info in activeInteractors) {
            var cInfo = info.Cast<ControllerInfo>();
            if(cInfo != null) {
                cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
            }
        }

        base.OnDisable();
    }
}
