using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Autohand;
using UnityEngine.InputSystem;

/// <summary>
/// Keeps at most one item selected. Selecting an item activates its grabbable and attaches it to
/// the right hand. Deselecting parks the grabbable at inactiveGrabbablePoint, freezes it and
/// deactivates it.
/// </summary>
public class UIGrabbableSelectionGroup : MonoBehaviour
{
    [HideInInspector] public List<UIGrabbableItemSelection> itemSelections;
    UIGrabbableItemSelection selectedItem;

    public Transform inactiveGrabbablePoint;
    public Color selectedColor = Color.white;
    public Color deselectedColor = Color.gray;

    Coroutine grabCoroutine;
    Coroutine rotationCoroutine;

    public InputAction dropAction;
    public InputAction scrollAction;

    /// <summary>
    /// Bound to dropAction. Each guard returns silently when the player, the right hand or a held
    /// object is missing.
    /// </summary>
    void ForceDropRightHandHeld(InputAction.CallbackContext ctx)
    {
        Debug.Log("0");
        if (AutoHandPlayer.Instance == null)
            return;

        Debug.Log("1");
        var player = AutoHandPlayer.Instance;
        var rightHand = player.handRight;
        if (rightHand == null)
            return;

        Debug.Log("2");
        var heldGrabbable = rightHand.GetHeld();
        if (heldGrabbable == null)
            return;

        Debug.Log("3");
        // Stop any in-flight setup coroutines
        if (grabCoroutine != null)
        {
            StopCoroutine(grabCoroutine);
            grabCoroutine = null;
        }
        if (rotationCoroutine != null)
        {
            StopCoroutine(rotationCoroutine);
            rotationCoroutine = null;
        }

        // If this was our selected UI item, clear selection state
        if (selectedItem != null && selectedItem.grabbable == heldGrabbable)
        {
            selectedItem.image.color = deselectedColor;
            selectedItem = null;
        }

        // Directly force the hand to release
        rightHand.Release();
        rightHand.BreakGrabConnection();
        ResetHandFingerWrap(rightHand);
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive children here, so items under inactive objects are
    /// never registered.
    /// </summary>
    void Awake()
    {
        itemSelections = GetComponentsInChildren<UIGrabbableItemSelection>().ToList();
        foreach (var item in itemSelections)
        {
            // Free root grabbable so it can be parented into your hierarchy without inheriting UI transforms
            if (item.grabbable != null)
                item.grabbable.transform.SetParent(null);
            item.selectionGroup = this;
            item.image.color = deselectedColor;
            if (item.grabbable != null)
            {
                item.grabbable.instantGrab = false;
                item.grabbable.ignoreReleaseTime = 2f;
                item.grabbable.grabType = HandGrabType.GrabbableToHand; // Always use hand.HandGrab(grabbable)
                item.grabbable.handType = HandType.right;

                // Ensure off-UI parking spot at startup
                item.grabbable.transform.position = inactiveGrabbablePoint.position;
                item.grabbable.jointBreakForce = Mathf.Infinity;
                // Kinematic and asleep, parked items neither fall nor drift.
                // SelectGrabbableCoroutine undoes this.
                if (item.grabbable.body != null)
                {
                    item.grabbable.body.Sleep();
                    item.grabbable.body.isKinematic = true;
                }
            }
        }
    }

    /// <summary>
    /// Handlers are removed in OnDisable, so enabling the component again does not subscribe them
    /// twice.
    /// </summary>
    void OnEnable()
    {
        dropAction.Enable();
        dropAction.performed += ForceDropRightHandHeld;
        scrollAction.Enable();
        scrollAction.performed += OnScroll;
    }

    void OnDisable()
    {
        dropAction.Disable();
        dropAction.performed -= ForceDropRightHandHeld;
        scrollAction.Disable();
        scrollAction.performed -= OnScroll;
    }

    void OnScroll(InputAction.CallbackContext ctx)
    {
        if (itemSelections == null || itemSelections.Count == 0)
            return;

        Vector2 scrollValue = ctx.ReadValue<Vector2>();
        float scrollAmount = scrollValue.y;

        // Dead zone on the vertical scroll axis. Values between -0.1 and 0.1 are ignored.
        if (Mathf.Abs(scrollAmount) < 0.1f)
            return;

        int currentIndex = -1;
        if (selectedItem != null)
            currentIndex = itemSelections.IndexOf(selectedItem);

        // Wraps at both ends. With 4 items, scrolling up from index 3 gives 0, and scrolling down
        // from 0 gives (0 - 1 + 4) % 4 = 3. With nothing selected, either direction picks item 0.
        if (currentIndex == -1)
            currentIndex = 0;
        else if (scrollAmount > 0)
            currentIndex = (currentIndex + 1) % itemSelections.Count;
        else
            currentIndex = (currentIndex - 1 + itemSelections.Count) % itemSelections.Count;

        if (currentIndex >= 0 && currentIndex < itemSelections.Count)
            Select(itemSelections[currentIndex]);
    }

    // Reset any per-finger offsets we applied, so the next grab starts clean.
    void ResetHandFingerWrap(Hand hand)
    {
        if (hand == null || hand.fingers == null)
            return;

        foreach (var f in hand.fingers)
        {
            if (f == null)
                continue;
            f.secondaryOffset = 0f;
        }
    }

    // Apply per-finger wrap based on the last ray-bend hit.
    // Call this AFTER you create / update the grab connection.
    void ApplyHandFingerWrapFromLastHits(Hand hand)
    {
        if (hand == null || hand.fingers == null)
            return;

        foreach (var f in hand.fingers)
        {
            if (f == null)
                continue;

            
            float hit = Mathf.Clamp01(f.GetLastHitBend()); // 0 = no contact, 1 = full contact for that finger.

            // Contact beyond the hand's gripOffset becomes extra wrap. A hit of 0.8 with
            // gripOffset 0.2 gives 0.6, and a hit of 0.1 gives 0.
            f.secondaryOffset = Mathf.Clamp01(hit - hand.gripOffset);
        }
    }

    /// <summary>
    /// Selecting the current item does nothing. The previous item is deselected first, which
    /// deactivates it and breaks the right hand's grab connection before the new grab starts.
    /// </summary>
    public void Select(UIGrabbableItemSelection itemSelection)
    {
        if (itemSelection == selectedItem) return;

        // Deselect current item first
        if (selectedItem != null)
        {
            Deselect(selectedItem);
        }

        selectedItem = itemSelection;

        // Cancel any existing grab coroutine
        if (grabCoroutine != null)
        {
            StopCoroutine(grabCoroutine);
        }

        // Use physical dragger grab to avoid Autohand hand/UI RaycastAll issues
        grabCoroutine = StartCoroutine(SelectGrabbableCoroutine(itemSelection));
    }

    IEnumerator SelectGrabbableCoroutine(UIGrabbableItemSelection itemSelection)
    {
        if (itemSelection.grabbable == null)
            yield break;

        var rightHand = AutoHandPlayer.Instance.handRight;
        if (rightHand == null)
            yield break;

        // Activate the object's root prefab
        itemSelection.grabbable.gameObject.SetActive(true);
        itemSelection.grabbable.enabled = true;

        // Wait for body to initialize
        yield return new WaitUntil(() => itemSelection.grabbable.body != null);

        // Force-release any existing held grabbable first
        var heldGrabbable = rightHand.GetHeld();
        if (heldGrabbable != null)
        {
            rightHand.Release();
            ResetHandFingerWrap(rightHand);
            // Gives physics one step to process the release before the new connection is created.
            yield return new WaitForFixedUpdate();
        }

        // Compute base rotation from camera forward
        var cam = AutoHandPlayer.Instance.headCamera;
        // Uses the full camera forward, pitch included. Without a head camera it falls back to
        // world forward.
        Quaternion yawRotation = Quaternion.LookRotation(cam != null ? cam.transform.forward : Vector3.forward);

        // Apply per-item rotation offsets in the computed rotation space
        Quaternion handOffsetRotation = yawRotation * Quaternion.Euler(itemSelection.handRotationOffsetEuler);
        Quaternion grabbableOffsetRotation = yawRotation * Quaternion.Euler(itemSelection.grabbableRotationOffsetEuler);

        // Grabbable pose: center on hand, world-space rotation
        // Compute per-item hand position offset applied in the hand's rotation space
        Vector3 handPos = rightHand.palmTransform != null ? rightHand.palmTransform.position : rightHand.transform.position;
        Vector3 adjustedHandPos = handPos + (handOffsetRotation * itemSelection.handPositionOffset);

        // Grabbable target pose: same as the adjusted hand position
        Vector3 grabbableTargetPos = adjustedHandPos;

        if (itemSelection.grabbable.body != null)
        {
            itemSelection.grabbable.body.isKinematic = false;
            itemSelection.grabbable.body.constraints = RigidbodyConstraints.None;
            itemSelection.grabbable.body.WakeUp();
            itemSelection.grabbable.body.position = grabbableTargetPos;
            itemSelection.grabbable.body.rotation = grabbableOffsetRotation;
            itemSelection.grabbable.body.linearVelocity = Vector3.zero;
            itemSelection.grabbable.body.angularVelocity = Vector3.zero;
        }

        // Apply root pose consistently
        itemSelection.grabbable.transform.position = grabbableTargetPos;
        itemSelection.grabbable.transform.rotation = grabbableOffsetRotation;

        itemSelection.image.color = selectedColor;

        // Pushes the transform writes above into the physics scene before CanGrab and the grab
        // connection use it.
        Physics.SyncTransforms();

        // Use CreateGrabConnection directly to have full control over positioning

        if (rightHand.CanGrab(itemSelection.grabbable) && rightHand.GetHeld() == null)
        {
            // Hand pose offsets are applied while creating the grab connection so visuals use the desired grip.
            Vector3 finalHandPos = adjustedHandPos;
            Quaternion finalHandRot = handOffsetRotation;

            // Grabbable pose: centered on hand, world-space rotation for proper object alignment
            // Apply per-item grabbable offsets in the grabbable's rotation space
            Vector3 finalGrabbablePos = grabbableTargetPos + (grabbableOffsetRotation * itemSelection.grabbablePositionOffset);
            Quaternion finalGrabbableRot = grabbableOffsetRotation;

            rightHand.CreateGrabConnection(
                grabbable: itemSelection.grabbable,
                handPosOffset: finalHandPos,
                handRotOffset: finalHandRot,
                holderPosOffset: finalGrabbablePos,
                holderRotOffset: finalGrabbableRot,
                alignToGrabbable: true,
                withFingerTargeting: false);

            // Fingers are bent to the surface only when the connection produced no held pose and
            // the hand actually holds this item.
            if (rightHand.currentHeldPose == null && rightHand.GetHeld() == itemSelection.grabbable)
            {
                rightHand.BendFingersUntilHit(itemSelection.grabbable);
                ApplyHandFingerWrapFromLastHits(rightHand);
            }

            // IMPORTANT:
            // Do NOT re-run any curl/bend or targeting here.
            // The CreateGrabConnection → (optional) BendFingersUntilHit path will set
            // secondaryOffset and rotation correctly for this object. From here on,
            // we let Autohand manage the connection and rotation entirely.
        } else
        {
            Debug.LogWarning($"Cannot grab {itemSelection.grabbable.name} - CanGrab: {rightHand.CanGrab(itemSelection.grabbable)}, Already holding: {rightHand.GetHeld() != null}");
        }

        // Cleared so that later Select and drop calls do not try to stop a finished coroutine.
        grabCoroutine = null;
    }

    public void Deselect(UIGrabbableItemSelection itemSelection)
    {
        // Calls for an item that is not selected are ignored.
        if (selectedItem != itemSelection) return;

        if (grabCoroutine != null)
        {
            StopCoroutine(grabCoroutine);
            grabCoroutine = null;
        }

        if (rotationCoroutine != null)
        {
            StopCoroutine(rotationCoroutine);
            rotationCoroutine = null;
        }

        // Move selected grabbable off-screen so it cannot sit behind UI
        if (selectedItem.grabbable != null)
            selectedItem.grabbable.transform.position = inactiveGrabbablePoint.position;

        // Sleep physics body so it doesn't jitter while off-screen
        if (selectedItem.grabbable != null &&
            selectedItem.grabbable.HeldCount() == 0 &&
            selectedItem.grabbable.body != null)
        {
            selectedItem.grabbable.body.linearVelocity = Vector3.zero;
            selectedItem.grabbable.body.angularVelocity = Vector3.zero;
            selectedItem.grabbable.body.Sleep();
            selectedItem.grabbable.body.isKinematic = true;
        }

        // Visual feedback
        itemSelection.image.color = deselectedColor;

        ResetHandFingerWrap(AutoHandPlayer.Instance.handRight);
        // Breaks whatever connection the right hand has, whether or not it is this item.
        AutoHandPlayer.Instance.handRight.BreakGrabConnection();

        // Deactivated last, after being parked and frozen.
        if (selectedItem.grabbable != null)
            selectedItem.grabbable.gameObject.SetActive(false);
        selectedItem = null;
    }

    // Hold hand rotation for a few frames so fingers can grip rotated objects
    IEnumerator MaintainHandRotation(Hand hand, Quaternion targetRotation, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            if (hand == null || hand.GetHeld() == null)
                yield break;

            // Override hand rotation
            hand.transform.rotation = targetRotation;
            if (hand.body != null)
            {
                hand.body.rotation = targetRotation;
            }
            if (hand.handGrabPoint != null)
            {
                hand.handGrabPoint.rotation = targetRotation;
            }

            yield return new WaitForFixedUpdate();
        }

        rotationCoroutine = null;
    }

    // Hold hand transform for a few frames so it stays in position even when held
    IEnumerator MaintainHandTransform(Hand hand, Vector3 targetPosition, Quaternion targetRotation, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            if (hand == null || hand.GetHeld() == null)
                yield break;

            // Override both transform and rb position/rotation
            hand.transform.position = targetPosition;
            hand.transform.rotation = targetRotation;

            if (hand.body != null)
            {
                hand.body.position = targetPosition;
                hand.body.rotation = targetRotation;
            }
            if (hand.handGrabPoint != null)
            {
                hand.handGrabPoint.position = targetPosition;
                hand.handGrabPoint.rotation = targetRotation;
            }

            yield return new WaitForFixedUpdate();
        }

        rotationCoroutine = null;
    }

    void DisableAllColliders(Transform root)
    {
        foreach (var col in root.GetComponentsInChildren<Collider>(true))
        {
            if (col != null)
                col.enabled = false;
        }
    }

    void EnableAllColliders(Transform root)
    {
        foreach (var col in root.GetComponentsInChildren<Collider>(true))
        {
            if (col != null)
                col.enabled = true;
        }
    }
}
