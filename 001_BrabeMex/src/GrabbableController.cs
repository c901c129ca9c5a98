/*
 * Controls an Autohand Grabbable's Rigidbody around grab and release: kinematic state, gravity,
 * instantGrab for swapping, and a short joint-break grace period. Awake caches the starting pose
 * and physics values. OnEnable/OnDisable attach the handlers to the Grabbable's C# events.
 * Kinematic changes run through a coroutine that waits for a body, and only one such coroutine is
 * kept at a time. Update acts as a fallback that calls ReleaseObject once no holder remains.
 */
using System.Collections;
using Autohand;
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Grabbable))]
public class GrabbableController : MonoBehaviour 
{
	public Grabbable grabComponent;
	private Vector3 _startPos;
	private Quaternion _startRot;
	private bool _startKinematic;

	[Tooltip("Turn this off for objects that cannot be moved around the playspace freely. (Ex. Dials, Levers, Buttons)")]
	[SerializeField] 
	[Label("Can Be Moved Freely")]
	private bool toggleKinematic = true;
	[SerializeField] private bool setFallAfter = true;
	
	[HideInInspector] public float startMass;
	[HideInInspector] public float startDrag;
	[HideInInspector] public float startAngularDrag;
	[HideInInspector] public float startJointBreak;
	private bool isBeingGrabbed;
	private bool _originalInstantGrab;

	private Coroutine changingKinematic;
	private Coroutine changingJointBreak;

	[ShowNativeProperty] 
	public bool IsHeld => grabComponent && (grabComponent.IsHeld() || isBeingGrabbed || IsPlacePointGrabbed);
	public bool IsPlacePointGrabbed { get; private set; }
	public Vector3 GetStartPos => _startPos;
	public Quaternion GetStartRot => _startRot;

	private void Awake()
	{
		if (grabComponent == null) grabComponent = GetComponent<Grabbable>();

		Transform myTransform = transform;
		_startPos = myTransform.position;
		_startRot = myTransform.rotation;

		if (grabComponent.body)
		{
			// If this object is purely their to be a placepoint object, turn off gravity so they are stable.
			if (!setFallAfter) grabComponent.body.useGravity = false;
			
			_startKinematic = grabComponent.body.isKinematic;
			startMass = grabComponent.body.mass;
			startDrag = grabComponent.body.linearDamping;
			startAngularDrag = grabComponent.body.angularDamping;
			// A positive-infinity value here disables the joint-break grace period in
			// ChangeJointBreakStart.
			startJointBreak = grabComponent.jointBreakForce;
		}

		_originalInstantGrab = grabComponent.instantGrab;
	}

	public void OnEnable()
	{
		grabComponent.OnBeforeGrabEvent += ChangeJointBreakStart;
		grabComponent.OnGrabEvent += ControlObject;
		grabComponent.OnReleaseEvent += ReleaseObject;
		grabComponent.OnForceReleaseEvent += ReleaseObject;
	}

	public void OnDisable()
	{
		grabComponent.OnBeforeGrabEvent -= ChangeJointBreakStart;
		grabComponent.OnGrabEvent -= ControlObject;
		grabComponent.OnReleaseEvent -= ReleaseObject;
		grabComponent.OnForceReleaseEvent -= ReleaseObject;
	}

	public void ResetObjectTransform()
	{
		if (grabComponent.IsHeld()) grabComponent.HandsRelease();
		
		transform.SetPositionAndRotation(_startPos, _startRot);
	}

	public void ResetObjectKinematic()
	{
		if (grabComponent)
		{
			if (grabComponent.body) 
				grabComponent.body.useGravity = setFallAfter;
			
			// Any pending kinematic change is stopped first, so the latest request always wins.
			if (changingKinematic != null) StopCoroutine(changingKinematic);
			changingKinematic = StartCoroutine(ChangeKinematic(_startKinematic));
		}
	}

	public void ControlObject(Hand hand, Grabbable grabbable)
	{
		if (!grabComponent.isGrabbable) 
			return;
		
		if (grabComponent.body)
			grabComponent.body.useGravity = setFallAfter;
		
		// Set before the toggleKinematic check, so Update's release fallback also covers fixed
		// objects such as dials.
		isBeingGrabbed = true;
		if (grabComponent.singleHandOnly && grabComponent.allowHeldSwapping) 
			grabComponent.instantGrab = true;

		if (!toggleKinematic) return;
		if (changingKinematic != null) StopCoroutine(changingKinematic);
		changingKinematic = StartCoroutine(ChangeKinematic(false));
	}

	public void ReleaseObject(Hand hand, Grabbable grabbable)
	{
		// While another holder remains, the release is ignored and the object stays controlled.
		if (grabbable.HeldCount(false, true, false) > 0) return;

		isBeingGrabbed = false;
		
		if (grabComponent.singleHandOnly && grabComponent.allowHeldSwapping) 
			grabComponent.instantGrab = _originalInstantGrab;
		
		grabComponent.isGrabbable = true;

		if (!toggleKinematic) return;

		if (changingKinematic != null) StopCoroutine(changingKinematic);
		
		// With no place point, the object is made kinematic only when it should not fall. With a
		// place point, that point's makePlacedKinematic decides instead.
		bool placePointSetFall = grabComponent.placePoint == null ? !setFallAfter : grabComponent.placePoint.makePlacedKinematic;
		changingKinematic = StartCoroutine(ChangeKinematic(placePointSetFall));
	}
	
	public bool FallAfterwards() => setFallAfter;

	public void SetPlacePointGrabbed(bool g)
	{
		if (g)
			ControlObject(null, grabComponent);
		else
			ReleaseObject(null, grabComponent);

		IsPlacePointGrabbed = g;
	}

	IEnumerator ChangeKinematic(bool kinematic)
	{
		// Waits at the end of each frame until a Rigidbody exists, then applies the value and
		// clears the handle so a later call has nothing to stop.
		while (grabComponent.body == null)
		{
			yield return new WaitForEndOfFrame();
		}
		grabComponent.body.isKinematic = kinematic;
		changingKinematic = null;
	}

	private void Update()
	{
		if (isBeingGrabbed && grabComponent.HeldCount(true, true, true) <= 0) // Its possible that we wont know that the object was released properly, so just catch when its not actually "held" anymore.
			ReleaseObject(null, grabComponent);
	}

	void ChangeJointBreakStart(Hand hand, Grabbable grabbable)
	{
		if (!grabComponent.isGrabbable) return;
		// Example: startJointBreak 3500 becomes infinity for 0.5 s after the pre-grab event, then
		// returns to 3500, so the first moment of a grab cannot break the joint.
		if (float.IsPositiveInfinity(startJointBreak)) return; // only enable if we have a finite jointbreak.

		if (changingJointBreak != null) StopCoroutine(changingJointBreak);
		changingJointBreak = StartCoroutine(ChangeJointBreak());
	}

	IEnumerator ChangeJointBreak()
	{
		grabComponent.jointBreakForce = float.PositiveInfinity;
		yield return new WaitForSeconds(0.5f);
		grabComponent.jointBreakForce = startJointBreak;
	}
}
