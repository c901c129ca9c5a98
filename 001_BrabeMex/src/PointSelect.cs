/*
 * Each frame, this casts a ray forward from each of two controllers and keeps the nearest hit
 * within maxDistance on layerMask in a per-hand Hover value. Hover moves that hand's cursor to the
 * hit point and notes whether the hit object has an enabled PointSelectable. When the configured
 * control's full trigger engagement begins, a hovered selectable plays a press sound; when it
 * ends, the selectable's OnSelect runs with sound and haptics. Listeners are added in Start,
 * re-added from Update after OnDisable has removed them, and removed again in OnDisable. When the
 * dispatcher reports ColliderSelect unavailable, both hovers are cleared and both cursors are
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Unity.XR.CoreUtils;
using UnityEngine.Events;

/// This MonoBehavior allows for hovering on and selecting objects in the scene by pointing a controller at them
/// and using a Control binding to initiate the selection action.
public class PointSelect : MonoBehaviour
{
    public VREventDispatcher dispatcher;

	public float maxDistance = 100f;

	public LayerMask layerMask;

	public Control.Type inputType = Control.Type.PrimaryButton;

	public Controller controllerLeft;
	public Controller controllerRight;

	public AudioClip hoverClip;
	public AudioClip selectClip;
	public AudioClip downClip;
	public GameObject selectableCursor;
	private Transform cursorTransform;
	private ControllerInfo controllerInfoRight, controllerInfoLeft;

	/// <summary>
	/// Holds the hover state for one hand. Because it is a struct, RaycastController takes it by
	/// ref, so Set and UpdateCursor change the stored field and not a copy.
	/// </summary>
	[System.Serializable]
	public struct Hover
	{
		GameObject gameObject;
		PointSelectable pointSelectable;
		Transform cursorTransform;
		Controller controller;
		ControllerInfo cInfo;
		AudioClip hoverClip, selectClip, downClip;

		public void Init(GameObject selectableCursor, Controller controller, AudioClip hoverClip, AudioClip selectClip, AudioClip downClip)
		{
			this.controller = controller;
			// Each hand gets its own unparented cursor instance.
			cursorTransform = Instantiate(selectableCursor, null, false).transform;
			this.hoverClip = hoverClip;
			this.selectClip = selectClip;
			this.downClip = downClip;
		}

		public void Set(GameObject gameObject)
		{
			// Repeated hits on the same object return here, so the hover sound and impulse fire
			// only when the pointed object changes.
			if (this.gameObject == gameObject)
				return;

			this.gameObject = gameObject;
            
            // Controller info is fetched on the first Set call and reused after that.
            if(cInfo == null)
            {
                cInfo = controller.GetControllerInfo;
            }

			// When gameObject is null, pointSelectable keeps its value at this point.
			// RaycastController then calls UpdateCursor with false, which clears it.
			if (this.gameObject)
			{
				var tPointSelectable = gameObject.GetComponent<PointSelectable>();
				// A component that is missing, disabled or the same as the stored one goes to the
				// else branch, which clears pointSelectable.
				if (tPointSelectable != null && tPointSelectable != pointSelectable && tPointSelectable.enabled)
				{
					pointSelectable = tPointSelectable;
					// Both the haptic pulse and the hover sound depend on the selectable's
					// SendImpulse flag.
					if (pointSelectable.SendImpulse)
					{
						cInfo.SendImpulse(0.7f, 0.1f);
						cInfo.AudioSrc.PlayOneShot(hoverClip, 0.5f);
					}
				}
				else
				{
					pointSelectable = null;
				}
			}
		}

		public bool Hovering { get => gameObject != null; }

		public bool HoveringSelectable { get => pointSelectable != null; }

		/// <summary>
		/// This runs on trigger release. It invokes OnSelect directly, without the enabled check
		/// that PointSelectable.Select makes.
		/// </summary>
		public void TryInvoke()
		{
			if (HoveringSelectable)
			{
				cInfo.AudioSrc.PlayOneShot(selectClip, 0.5f);
				pointSelectable.OnSelect?.Invoke();
				cInfo.SendImpulse(0.7f, 0.1f);
			}
		}

		/// <summary>
		/// With val false, the hit is ignored, the cursor is hidden and the selectable is
		/// forgotten, so a later release selects nothing. Callers pass a default RaycastHit in that
		/// case.
		/// </summary>
		public void UpdateCursor(RaycastHit hit, bool val = true)
		{
			if (cursorTransform == null)
				return;
			cursorTransform.gameObject.SetActive(val);
			if (!val)
			{
				pointSelectable = null;
				return;
			}
			cursorTransform.position = hit.point;
			// Turns the cursor to face the controller that cast the ray.
			cursorTransform.LookAt(controller.transform.position);
		}

		/// <summary>
		/// Only plays the press sound when engagement begins; selection waits for TryInvoke on
		/// release.
		/// </summary>
		public void ButtonDown()
		{
			if (HoveringSelectable)
				cInfo.AudioSrc.PlayOneShot(downClip, 0.5f);
		}
	}
	/// <summary>
	/// One Hover per hand. Awake initialises both, and Update updates them in place every frame.
	/// </summary>
	Hover hoverRight, hoverLeft;
	/// <summary>
	/// Resolved again on each access for the current inputType; Sub and Unsub both reach the
	/// control through these properties.
	/// </summary>
	public ControlInfo controlLeft { get => controllerLeft.GetControllerInfo.ControlInfo(inputType); }
	public ControlInfo controlRight { get => controllerRight.GetControllerInfo.ControlInfo(inputType); }

	bool initialized = false;
	/// <summary>
	/// Stops listeners from being added twice. Update calls Sub whenever this is false, so
	/// listeners return after a disable once updates resume.
	/// </summary>
	bool subbed = false;

	/// <summary>
	/// Cursors are created here so they exist before the first Update raycast.
	/// </summary>
	void Awake()
	{
		hoverLeft.Init(selectableCursor, controllerLeft, hoverClip, selectClip, downClip);
		hoverRight.Init(selectableCursor, controllerRight, hoverClip, selectClip, downClip);
	}

	public void Start()
	{
		Sub();
	}
	
	void Sub()
	{
		if (subbed) return;

		controlRight.FullTriggerEngagedBegan.AddListener(OnRightEngagedBegan);
		controlLeft.FullTriggerEngagedBegan.AddListener(OnLeftEngagedBegan);
		controlLeft.FullTriggerEngagedEnded.AddListener(OnLeftEngagedEnded);
		controlRight.FullTriggerEngagedEnded.AddListener(OnRightEngagedEnded);
		subbed = true;
	}

	void Unsub()
	{
		if (!subbed) return;

		controlRight.FullTriggerEngagedBegan.RemoveListener(OnRightEngagedBegan);
		controlLeft.FullTriggerEngagedBegan.RemoveListener(OnLeftEngagedBegan);
		controlLeft.FullTriggerEngagedEnded.RemoveListener(OnLeftEngagedEnded);
		controlRight.FullTriggerEngagedEnded.RemoveListener(OnRightEngagedEnded);
		subbed = false;
	}

	void OnDisable()
	{
		Unsub();
		// Hides both cursors and drops any hovered selectable, so a disabled component leaves no
		// cursor in the scene.
		hoverLeft.UpdateCursor(new RaycastHit(), false);
		hoverRight.UpdateCursor(new RaycastHit(), false);
		subbed = false;
	}

	/// <summary>
	/// Selection happens on release of the full engagement; the begin handlers below only play a
	/// sound.
	/// </summary>
	void OnLeftEngagedEnded(InteractorInfo info)
	{
		hoverLeft.TryInvoke();
	}

	void OnRightEngagedEnded(InteractorInfo info)
	{
		hoverRight.TryInvoke();
	}

	void OnLeftEngagedBegan(InteractorInfo info)
	{
		hoverLeft.ButtonDown();
	}

	void OnRightEngagedBegan(InteractorInfo info)
	{
		hoverRight.ButtonDown();
	}

	public void Update()
	{
		if (!subbed)
		{
			Sub();
		}
		RaycastController(controllerLeft, ref hoverLeft);
		RaycastController(controllerRight, ref hoverRight);
	}

	/// <summary>
	/// Set runs before UpdateCursor in every branch. On a miss or when unavailable, Set(null)
	/// leaves the old selectable in place and UpdateCursor(false) then clears it.
	/// </summary>
	void RaycastController(Controller controller, ref Hover hover) {
		if (dispatcher.capabilities.ColliderSelect.Available) {
			if (Physics.Raycast(new Ray(controller.transform.position, controller.transform.forward), out RaycastHit hit, maxDistance, (int)layerMask))
			{
				hover.Set(hit.collider.gameObject);
				hover.UpdateCursor(hit);
			}
			else
			{
				hover.Set(null);
				hover.UpdateCursor(hit, false);
			}
		} else {
			hover.Set(null);
			hover.UpdateCursor(new RaycastHit(), false);
		}
	}

}
