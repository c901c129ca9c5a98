/*
 * Tracks an Autohand Grabbable's starting pose and physics settings, and switches its Rigidbody's
 * kinematic state on grab and release. Awake caches the starting values. OnEnable/OnDisable attach
 * and detach ControlObject and ReleaseObject on the Grabbable's UnityEvents. SetPlacePointGrabbed
 * calls the same pair directly with a null hand and records the flag.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Grabbable))]
public class GrabbableAsyncController : MonoBehaviour 
{
	[SerializeField] private Grabbable grabComponent;
	private Vector3 _startPos;
	private Quaternion _startRot;
	private bool _startKinematic;

	[Tooltip("Turn this off for objects that cannot be moved around the playspace freely. (Ex. Dials, Levers, Buttons)")]
	[SerializeField] private bool toggleKinematic = true;
	[SerializeField] private bool setFallAfter = true;
	
	[HideInInspector] public float startMass;
	[HideInInspector] public float startDrag;
	[HideInInspector] public float startAngularDrag;
	private bool _originalInstantGrab;

	public Grabbable GetGrabbable => grabComponent;
	public bool IsPlacePointGrabbed { get; private set; }
	public Vector3 GetStartPos => _startPos;
	public Quaternion GetStartRot => _startRot;

	private void Awake()
	{
		if (grabComponent == null) grabComponent = GetComponent<Grabbable>();

		Transform myTransform = transform;
		_startPos = myTransform.position;
		_startRot = myTransform.rotation;

		// Without a body, _startKinematic stays false and the start mass and drag fields stay 0.
		if (grabComponent.body)
		{
			_startKinematic = grabComponent.body.isKinematic;
			startMass = grabComponent.body.mass;
			startDrag = grabComponent.body.linearDamping;
			startAngularDrag = grabComponent.body.angularDamping;
		}

		// Caches instantGrab so ReleaseObject can restore it after ControlObject overrides it for
		// swapping.
		_originalInstantGrab = grabComponent.instantGrab;
	}

	public void OnEnable()
	{
		grabComponent.onGrab.AddListener(ControlObject);
		grabComponent.onRelease.AddListener(ReleaseObject);
	}

	public void OnDisable()
	{
		grabComponent.onGrab.RemoveListener(ControlObject);
		grabComponent.onRelease.RemoveListener(ReleaseObject);
	}

	public void ResetObjectTransform()
	{
		// Releases any holding hands first, so the teleport is not fought by an active grab.
		if (grabComponent.IsHeld()) grabComponent.HandsRelease();
		
		transform.SetPositionAndRotation(_startPos, _startRot);
	}

	public void ResetObjectKinematic()
	{
		if (grabComponent && grabComponent.body)
		{
			grabComponent.body.isKinematic = _startKinematic;
		}
	}

	public void ControlObject(Hand hand, Grabbable grabbable)
	{
		if (!grabComponent.isGrabbable) return;
		// For single-hand objects that allow held swapping, instantGrab is forced on while the
		// object is held.
		if (grabComponent.singleHandOnly && grabComponent.allowHeldSwapping) grabComponent.instantGrab = true;

		if (!toggleKinematic) return;
		grabComponent.body.isKinematic = false;
	}

	public void ReleaseObject(Hand hand, Grabbable grabbable)
	{
		// Returns while any holder remains, so releasing one of two hands changes nothing.
		if (grabbable.HeldCount(true, true, true) > 0) return;
		if (grabComponent.singleHandOnly && grabComponent.allowHeldSwapping) grabComponent.instantGrab = _originalInstantGrab;
		
		grabComponent.isGrabbable = true;

		if (!toggleKinematic) return;
		// setFallAfter true leaves the body non-kinematic so it drops under physics; false freezes
		// it where it was released.
		grabComponent.body.isKinematic = !setFallAfter;
	}
	
	public bool FallAfterwards() => setFallAfter;

	/// <summary>
	/// Lets a place point drive the same grab and release logic as a hand; the flag is set after
	/// the call.
	/// </summary>
	public void SetPlacePointGrabbed(bool g)
	{
		if (g)
			ControlObject(null, grabComponent);
		else
			ReleaseObject(null, grabComponent);

		IsPlacePointGrabbed = g;
	}

	public void ToggleSwappablility(bool b)
	{
		grabComponent.allowHeldSwapping = b;
	}

}
