/*
 * While the cursor is locked, turns the left mouse button into UI drag events aimed at the screen
 * centre, once per LateUpdate. A press runs BeginPotentialDrag, which raycasts, finds the drag
 * handler and sends initializePotentialDrag. While the button stays held, UpdateDrag raycasts
 * again, adds up mouse movement, sends begin drag once past the threshold and then drag every
 * frame. EndDrag closes the drag and resets it. All three share one reused PointerEventData and
 * the _dragHandler and _dragging state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.UI;

/// <summary>
/// Drives UI drags with the left mouse button while the cursor is locked: raycasts from the screen centre and
/// sends begin/drag/end drag events to the drag handler under it. Tracked-device pointers skip the drag threshold
/// unless they start on a scroll handler. Attach this next to the XRUIInputModule.
/// </summary>
[DefaultExecutionOrder(1000)]
public class LockedCursorReticleDrag : MonoBehaviour
{
  /// <summary>
  /// Reused for every raycast so no list is allocated each frame.
  /// </summary>
  private readonly List<RaycastResult> _raycastHits = new();
  private PointerEventData _eventData;
  /// <summary>
  /// Set while a press is held on something with a drag handler, and LateUpdate calls UpdateDrag
  /// only then.
  /// </summary>
  private GameObject _dragHandler;
  private bool _dragging;
  /// <summary>
  /// Sum of delta magnitudes since the press: frames of 3, 4 and 5 px reach 12, passing a threshold
  /// of 10 on the third frame.
  /// </summary>
  private float _heldMouseDelta;
  private XRUIInputModule _xrInputModule;

  private void OnEnable()
  {
    _xrInputModule = GetComponent<XRUIInputModule>();
    if (_xrInputModule != null)
    {
      _xrInputModule.initializePotentialDrag += OnTrackedInitializePotentialDrag;
    }
  }

  private void OnDisable()
  {
    if (_xrInputModule != null)
    {
      _xrInputModule.initializePotentialDrag -= OnTrackedInitializePotentialDrag;
    }

    // Sends endDrag to a handler still mid-drag so it is not left dragging after disable.
    EndDrag();
  }

  private static void OnTrackedInitializePotentialDrag(GameObject target, PointerEventData eventData)
  {
    if (eventData is not TrackedDeviceEventData)
    {
      return;
    }

    // Only the target itself is checked for a scroll handler, not its parents.
    if (target != null && target.GetComponent<IScrollHandler>() != null)
    {
      return;
    }

    eventData.useDragThreshold = false;
  }

  private void LateUpdate()
  {
    if (Cursor.lockState != CursorLockMode.Locked || Mouse.current == null)
    {
      EndDrag();
      return;
    }

    EventSystem eventSystem = EventSystem.current;
    if (!eventSystem)
    {
      EndDrag();
      return;
    }

    if (Mouse.current.leftButton.wasPressedThisFrame)
    {
      BeginPotentialDrag(eventSystem);
    }

    // This also runs on the press frame, so that frame's delta already counts toward the
    // threshold.
    if (_dragHandler && Mouse.current.leftButton.isPressed)
    {
      UpdateDrag(eventSystem);
    }
    else
    {
      EndDrag();
    }
  }

  private void BeginPotentialDrag(EventSystem eventSystem)
  {
    // Closes any earlier drag and zeroes the accumulated delta before the new press.
    EndDrag();

    PointerEventData eventData = GetEventData(eventSystem);
    PreparePointer(eventData);
    eventData.pointerPressRaycast = default;
    // Reset here because the initializePotentialDrag handler below may turn it off, and UpdateDrag
    // reads it.
    eventData.useDragThreshold = true;

    eventSystem.RaycastAll(eventData, _raycastHits);
    eventData.pointerCurrentRaycast = FindFirstRaycast(_raycastHits);
    eventData.pointerPressRaycast = eventData.pointerCurrentRaycast;

    GameObject target = eventData.pointerCurrentRaycast.gameObject;
    if (!target)
    {
      return;
    }

    // Walks up from the hit object to the nearest object with an IDragHandler.
    _dragHandler = ExecuteEvents.GetEventHandler<IDragHandler>(target);
    if (!_dragHandler)
    {
      return;
    }

    eventData.pointerDrag = _dragHandler;

    ExecuteEvents.Execute(_dragHandler, eventData, ExecuteEvents.initializePotentialDrag);
  }

  private void UpdateDrag(EventSystem eventSystem)
  {
    PointerEventData eventData = GetEventData(eventSystem);
    PreparePointer(eventData);

    eventSystem.RaycastAll(eventData, _raycastHits);
    eventData.pointerCurrentRaycast = FindFirstRaycast(_raycastHits);

    _heldMouseDelta += eventData.delta.magnitude;

    if (!_dragging)
    {
      // With the threshold off, begin drag fires on the first held frame.
      if (eventData.useDragThreshold && _heldMouseDelta < eventSystem.pixelDragThreshold)
      {
        return;
      }

      ExecuteEvents.Execute(_dragHandler, eventData, ExecuteEvents.beginDragHandler);
      _dragging = true;
      eventData.dragging = true;
    }

    // Also sent on the same frame that begin drag fires.
    ExecuteEvents.Execute(_dragHandler, eventData, ExecuteEvents.dragHandler);
  }

  private void EndDrag()
  {
    // endDrag is sent only if begin drag was sent.
    if (_dragging && _dragHandler && _eventData != null)
    {
      ExecuteEvents.Execute(_dragHandler, _eventData, ExecuteEvents.endDragHandler);
    }

    if (_eventData != null)
    {
      _eventData.dragging = false;
      _eventData.pointerDrag = null;
    }

    _dragHandler = null;
    _dragging = false;
    _heldMouseDelta = 0f;
  }

  private PointerEventData GetEventData(EventSystem eventSystem)
  {
    return _eventData ??= new PointerEventData(eventSystem);
  }

  /// <summary>Uses the left mouse pointer id, centred on the screen, with this frame's mouse delta.</summary>
  private static void PreparePointer(PointerEventData eventData)
  {
    eventData.pointerId = -1;
    eventData.button = PointerEventData.InputButton.Left;
    // A 1920x1080 screen gives (960, 540).
    eventData.position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    eventData.delta = Mouse.current.delta.ReadValue();
  }

  /// <summary>
  /// Returns the first hit that has a game object and is not a trigger-only physics hit.
  /// </summary>
  private static RaycastResult FindFirstRaycast(List<RaycastResult> hits)
  {
    for (int i = 0; i < hits.Count; i++)
    {
      if (!hits[i].gameObject)
      {
        continue;
      }

      if (IgnoreTriggerPhysicsRaycaster.IsTriggerOnlyPhysicsHit(hits[i]))
      {
        continue;
      }

      return hits[i];
    }

    // A default result has no game object, so BeginPotentialDrag stops there.
    return default;
  }
}
