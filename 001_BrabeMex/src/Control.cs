/*
 * Models one controller input as a status and a float value, and raises events when either
 * changes. The events carry the interactor info bound once through Init. ControlInfo is a
 * read-only view over a Control, created in the Control's constructor, and it exposes the same
 * values and events.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Control
{
	public enum Type
	{
		Trigger,
		Grip,
		PrimaryButton,		// A on Oculys, X on Vive
		SecondaryButton,	// B on Oculus, A on Vive
		JoystickClick,
		HorizontalJoystick,
		VerticalJoystick,
		Unknown
	}
	public enum Status { Standby, Primed, Engaged, Unknown, Blocked}

	[HideInInspector] public Status state;
	[HideInInspector] public Status previousState = Status.Unknown;
	public InteractorInfoEvent FullTriggerStateChanged = new InteractorInfoEvent();
	public InteractorInfoEvent FullTriggerEngagedBegan = new InteractorInfoEvent();
	public InteractorInfoEvent FullTriggerEngagedEnded = new InteractorInfoEvent();
	public InteractorInfoEvent FullTriggerValueChanged = new InteractorInfoEvent();


	public Status State
	{
		get => state;
		set
		{
			// Unknown is never stored, and repeated values are dropped, so listeners hear only
			// real transitions.
			if (value == Status.Unknown || value == state)
				return;

			previousState = state;

			state = value;

			// Leaving Engaged fires EngagedEnded and entering it fires EngagedBegan, each before
			// StateChanged. For example, Primed to Engaged fires Began and then StateChanged.
			if (previousState == Status.Engaged) FullTriggerEngagedEnded?.Invoke(interactorInfo);
			if (state == Status.Engaged) FullTriggerEngagedBegan?.Invoke(interactorInfo);

			FullTriggerStateChanged?.Invoke(interactorInfo);
		}
	}

	public FloatEvent TriggerValueChanged;

	private bool initialized = false;
	/// <summary>
	/// Only the first call binds the interactor info. Later calls return false and keep the first
	/// info.
	/// </summary>
	public bool Init(InteractorInfo info)
	{
		if (initialized)
			return false;

		initialized = true;

		interactorInfo = info;

		return true;
	}

	private float value;
	private float prevValue;
	public float Value
	{
		get => value;
		set
		{
			// Equal values return early, so neither value event fires for an unchanged reading.
			if (this.value == value)
				return;

			prevValue = value;

			this.value = value;

			TriggerValueChanged?.Invoke(value);

			FullTriggerValueChanged?.Invoke(interactorInfo);
		}
	}

	public ControlInfo info;
	public InteractorInfo interactorInfo;

	/// <summary>
	/// The view is built here, so info refers to this control from the start.
	/// </summary>
	public Control()
	{
		info = new ControlInfo(this);
	}
}

public class ControlInfo
{
	Control control;

	public ControlInfo(Control control)
	{
		this.control = control;
	}

	public float Value => control.Value;

	public Control.Status State => control.state;
	public Control.Status PreviousStatus => control.previousState;

	public InteractorInfoEvent FullTriggerStateChanged => control.FullTriggerStateChanged;
	public InteractorInfoEvent FullTriggerValueChanged => control.FullTriggerValueChanged;
	public InteractorInfoEvent FullTriggerEngagedBegan => control.FullTriggerEngagedBegan;
	public InteractorInfoEvent FullTriggerEngagedEnded => control.FullTriggerEngagedEnded;
	public FloatEvent TriggerValueChanged => control.TriggerValueChanged;
}
