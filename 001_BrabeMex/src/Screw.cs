/*
 * Turns this transform around one axis to follow the twist of a grabbing controller, keeping a
 * running angle between MinAngle and MaxAngle. On select it listens to the controller's position
 * changes. Each change measures the controller's angle around the axis, adds the shortest signed
 * difference to the running angle and rotates the transform. The normalized value then goes to
 * SendOutput and to the notch tracker n. On release a coroutine eases the angle toward the nearest
 * notch over about ten frames. Haptic pulses go to held controllers when the notch changes and,
 * optionally, with each output.
 */
using System.Collections;
using SolreTix;
using UnityEngine;
using UnityEngine.Events;

public class Screw : SimpleMachine {

	public float MaxAngle = 540f;
	public float MinAngle = -540f;

	[SerializeField] private Transform controllerOverride;
	public Transform ControllerOverride => controllerOverride;

	public float Length => MaxAngle - MinAngle;

	public MathAxis axis;

	public FloatEvent OnChanged;

	public bool InvertControl;
	public bool AxisOutput;
	public bool OutputHaptics;
	public bool SendOutputOnEquilibrate;

	private float normal;
	private float restAngle;
	private Coroutine equilibrateRoutine;
	private float totalAngle;

	[SerializeField] public Notches n;

	internal override void Awake() {
		base.Awake();
		// The starting offset between this transform's reference direction and the parent's,
		// measured around the axis. Controller angles are compared against it.
		restAngle = Vector3.SignedAngle(transform.ReferenceDirection(axis), transform.parent.ReferenceDirection(axis), transform.AxisDirection(axis));
		// totalAngle is still zero here, so the notch tracker starts from zero's position within
		// the range.
		n.Init(totalAngle.NormalizeBetween(MinAngle, MaxAngle), NotchChangedCallback);
	}

	internal override void OnHoverBegin(ControllerInfo cInfo)
	{
		cInfo.SendImpulse(0.7f, 0.02f);
		cInfo.AvatarConstraint.AddSource(controllerOverride);
	}

	internal override void OnHoverEnd(ControllerInfo cInfo)
	{
		cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
	}

	internal override void OnSelect(ControllerInfo cInfo)
	{
		cInfo.FullPositionChanged.AddListener(OnOperate);
		CalculateDeltaAndRotate(cInfo);
		// A release easing that is still running is stopped so it does not fight the new grip.
		if(equilibrateRoutine != null)
			StopCoroutine(equilibrateRoutine);
	}

	internal override void OnDeselect(ControllerInfo cInfo)
	{
		cInfo.FullPositionChanged.RemoveListener(OnOperate);
		cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
		equilibrateRoutine = StartCoroutine(Equilibrate());
	}

	private float TotalAngle {
		set {
			var newAngle = value;
			if (IsOutsideRange(newAngle))
			{ ClampValue(ref newAngle); }
			var diff = newAngle - totalAngle;
			// The rotation step is divided by the number of active interactors, so with two
			// holding hands each applies half of the difference.
			transform.rotation = Quaternion.AngleAxis(diff / activeInteractors.Count, transform.AxisDirection(axis)) * transform.rotation;
			totalAngle = newAngle;
		}
	}

	/// <summary>
	/// A new total outside the range is clamped, and only the part of the step that fits is
	/// applied. For example, with MaxAngle 540, total 530 and delta 20, the new angle 550 becomes
	/// 540 and the delta becomes 10. Otherwise, if restAngle minus the controller angle is out of
	/// range, the angle is clamped and the transform does not turn.
	/// </summary>
	private void IncrementTotalAngle(float deltaAngle, float angleBetween) {
		var newAngle = totalAngle + deltaAngle;
		if (IsOutsideRange(newAngle))
		{
			ClampValue(ref newAngle);
			deltaAngle = newAngle - totalAngle;
		}
		else if (IsOutsideRange(restAngle - angleBetween))
		{
			ClampValue(ref newAngle);
			deltaAngle = 0f;
		}
		totalAngle = newAngle;
		transform.rotation = Quaternion.AngleAxis(deltaAngle / activeInteractors.Count, transform.AxisDirection(axis)) * transform.rotation;
	}

	private void OnOperate(InteractorInfo info) {
		var cInfo = info.Cast<ControllerInfo>();
		CalculateDeltaAndRotate(cInfo);
	}

	struct ControllerAngleState
	{
		public ControllerInfo cInfo;
		public Screw screw;
	}

	void GetControllerAngle(out float angle, ref ControllerAngleState state)
	{
		var direction = Vector3.ProjectOnPlane(state.cInfo.Transform.right, transform.AxisDirection(axis));
		angle = Vector3.SignedAngle(direction, transform.parent.ReferenceDirection(axis), transform.AxisDirection(axis));
	}
	private void CalculateDeltaAndRotate(ControllerInfo cInfo) {
		ControllerAngleState state;
		state.cInfo = cInfo;
		state.screw = this;

		GetControllerAngle(out var angle, ref state);
		// DeltaAngle gives the shortest signed difference, between -180 and 180, so crossing ±180
		// does not jump. For example, an angle of 170 against a target of -170 gives 20, not -340.
		var deltaAngle = Mathf.DeltaAngle(angle, -totalAngle - restAngle);
		IncrementTotalAngle(deltaAngle, angle);
		
		normal = totalAngle.NormalizeBetween(MinAngle, MaxAngle);
		SendOutput(normal);
		n.UpdateNotchIndex(normal);
	}

	private void ClampValue(ref float value) {
		value = Mathf.Clamp(value, MinAngle, MaxAngle);
	}

	private bool IsOutsideRange(float value) {
		return value < MinAngle || value > MaxAngle;
	}

	private IEnumerator Equilibrate() {
		// The nearest notch is remapped to an absolute angle that the coroutine eases toward from
		// the current total.
		var notch = n.Nearest.RemapNormal(MaxAngle, MinAngle);
		var t = 0f;
		float prevAngle, absolute = prevAngle = totalAngle;
		yield return null;
		// t grows by 0.1 per frame, so Lerp reaches the notch in about ten frames. Each frame
		// rotates only by the change since the previous frame.
		while (t < 1f) {
			t += 0.1f;
			totalAngle = Mathf.Lerp(absolute, notch, t);
			transform.rotation = Quaternion.AngleAxis(totalAngle - prevAngle, transform.AxisDirection(axis)) * transform.rotation;
			if (SendOutputOnEquilibrate) {
				SendOutput(totalAngle.NormalizeBetween(MinAngle, MaxAngle));
			}
			prevAngle = totalAngle;
			yield return null;
		}
	}

	private void NotchChangedCallback(int direction) {
		foreach (var info in activeInteractors) {
			var cInfo = info.Cast<ControllerInfo>();
			if (cInfo != null) {
				cInfo.SendImpulse(1f, 0.04f);
			}
		}
	}

	public void SendOutput(float normal) {
		var _normal = normal;
		// With both flags set, 0.25 becomes 0.75, then 0.5.
		if (InvertControl) {
			_normal = 1f - _normal;
		}

		if (AxisOutput) {
			// Maps the 0 to 1 range onto -1 to 1.
			_normal = _normal * 2f - 1f;
		}

		if (OutputHaptics) {
			foreach (var info in activeInteractors) {
				var cInfo = info.Cast<ControllerInfo>();
				if (cInfo != null) {
					// Abs lets an axis output near -1 still give a strong pulse.
					cInfo.SendImpulse(Mathf.Abs(_normal), 0.04f);
				}
			}
		}

		OnChanged?.Invoke(_normal);
	}

	public void SetTargetNotch(int targetNotch)
	{
		// Jumps straight to the notch with no easing. targetNotch must be a valid index into
		// n.notches.
		var targetAngle = n.notches[targetNotch].RemapNormal(MaxAngle, MinAngle);
		var prevAngle = totalAngle;
		totalAngle = targetAngle;
		transform.rotation = Quaternion.AngleAxis(totalAngle - prevAngle, transform.AxisDirection(axis)) *
		                     transform.rotation;
		var normal = totalAngle.NormalizeBetween(MinAngle, MaxAngle);
		n.UpdateNotchIndex(normal);
		if (SendOutputOnEquilibrate) {
			SendOutput(normal);
		}
	}
}
