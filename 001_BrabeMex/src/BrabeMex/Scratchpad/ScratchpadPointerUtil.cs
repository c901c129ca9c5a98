/*
 * Pointer and geometry helpers shared by the scratchpad handles and snapping. The input helpers
 * work out which XR hand, if any, drives a UI pointer event by matching its interactor against the
 * player's registered rays or hand hierarchy, then read that controller's grip, falling back to
 * the Alt keys for pointers with no hand. They also map a pointer to a rect's local point,
 * preferring the raycast hit position. The math helpers rotate 2D points, measure the axis-aligned
 * bounds of rotated boxes, and clamp boxes and lines so they still reach the sheet's inner area.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>Shared pointer / transform math for the shape-based scratchpad.</summary>
    public static class ScratchpadPointerUtil
    {
        /// <summary>
        /// An analog grip value at or above this counts as held.
        /// </summary>
        private const float GripAxisThreshold = 0.55f;

        /// <summary>Unity's 3D raycaster reports pixel drag deltas that are invalid for XR rays.
        /// Disable the global threshold so handles still receive BeginDrag / Drag / EndDrag.</summary>
        public static void DisableDragThreshold(PointerEventData eventData)
        {
            if (eventData == null) return;
            eventData.useDragThreshold = false;
        }

        /// <summary>True while this pointer's hand is holding the grip. No hand input → not held (never a
        /// silent no-op in XR). Keyboard Alt is a desktop fallback when no XR hand drives the UI.</summary>
        public static bool IsGripHeld(PointerEventData eventData)
        {
            // A pointer tied to a hand reports only that hand's grip, and the keyboard is then not
            // checked.
            if (TryGetPointerHand(eventData, out var hand, out var node))
                return IsXrGripPressed(node);

            var keyboard = Keyboard.current;
            if (keyboard == null) return false;
            return keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed;
        }

        private static bool TryGetPointerHand(PointerEventData eventData, out Autohand.Hand hand, out XRNode node)
        {
            hand = null;
            node = XRNode.RightHand;
            // Only tracked-device events carry an interactor, so mouse and touch events fall
            // through to the keyboard check.
            if (eventData is not TrackedDeviceEventData trackedEvent) return false;
            if (trackedEvent.interactor is not XRBaseInputInteractor interactor) return false;

            var raycast = PlayerRaycastHandler.Instance;
            if (raycast != null)
            {
                // Left rays, normal and short, are matched before right rays.
                if (IsRay(interactor, raycast.LeftRay) || IsRay(interactor, raycast.LeftRayShort))
                    return AssignHand(XRNode.LeftHand, out hand, out node);
                if (IsRay(interactor, raycast.RightRay) || IsRay(interactor, raycast.RightRayShort))
                    return AssignHand(XRNode.RightHand, out hand, out node);
            }

            // Fallback when the ray handler is missing or does not own this interactor: an
            // interactor whose transform lies under a hand's transform belongs to that hand.
            var manager = LocalPlayerManager.GetInstance;
            if (IsOnHand(interactor, manager?.LeftHand?.Hand))
                return AssignHand(XRNode.LeftHand, out hand, out node);
            if (IsOnHand(interactor, manager?.RightHand?.Hand))
                return AssignHand(XRNode.RightHand, out hand, out node);
            return false;
        }

        private static bool AssignHand(XRNode assigned, out Autohand.Hand hand, out XRNode node)
        {
            node = assigned;
            var manager = LocalPlayerManager.GetInstance;
            // Returns true once a side is known, even if the player manager or hand is missing and
            // hand ends up null.
            hand = assigned == XRNode.LeftHand ? manager?.LeftHand?.Hand : manager?.RightHand?.Hand;
            return true;
        }

        private static bool IsOnHand(XRBaseInputInteractor interactor, Autohand.Hand candidate)
        {
            return candidate != null && interactor.transform.IsChildOf(candidate.transform);
        }

        private static bool IsRay(XRBaseInputInteractor interactor, PlayerRaycastHandler.RaycastCollection ray)
        {
            if (interactor == null || ray?.RayInteractor == null) return false;
            var rayInteractor = ray.RayInteractor;
            // Matches either the same component or another component on the same GameObject.
            return interactor == rayInteractor || interactor.gameObject == rayInteractor.gameObject;
        }

        private static bool IsXrGripPressed(XRNode node)
        {
            var device = InputDevices.GetDeviceAtXRNode(node);
            if (device.isValid)
            {
                // Checks the XR device's digital grip button first, then its analog grip against
                // the threshold.
                if (device.TryGetFeatureValue(UnityEngine.XR.CommonUsages.gripButton, out var gripPressed) && gripPressed)
                    return true;
                if (device.TryGetFeatureValue(UnityEngine.XR.CommonUsages.grip, out var gripValue) &&
                    gripValue >= GripAxisThreshold)
                    return true;
            }
            // If the device gives no press, the Input System controller for that side is checked
            // by control name, in the same button-then-axis order.
            var controller = node == XRNode.LeftHand ? XRController.leftHand : XRController.rightHand;
            if (controller == null) return false;
            var pressed = controller.TryGetChildControl<ButtonControl>("gripPressed");
            if (pressed != null && pressed.isPressed) return true;
            var grip = controller.TryGetChildControl<AxisControl>("grip");
            return grip != null && grip.ReadValue() >= GripAxisThreshold;
        }

        /// <summary>Point in a rect's local space under the pointer. For controller rays we use the
        /// emulated UI hit's local position — XR pointer data's screen position is stale/invalid for 3D
        /// raycastTarget geometry and made handles drift.</summary>
        public static bool TryGetLocalPoint(RectTransform rect, PointerEventData eventData, out Vector2 local,
            Camera eventCamera = null)
        {
            local = Vector2.zero;
            if (rect == null || eventData == null) return false;

            // The hit position is used for every pointer except the left mouse button while the
            // cursor is locked, which takes the screen-position path.
            var useHit = Cursor.lockState != CursorLockMode.Locked || eventData.pointerId != PointerEventData.kMouseLeftId;
            if (useHit)
            {
                var hit = eventData.pointerCurrentRaycast;
                if (hit.gameObject != null)
                {
                    // Converts the world hit into rect space and drops z, the offset from the
                    // rect's plane.
                    var p = rect.InverseTransformPoint(hit.worldPosition);
                    local = new Vector2(p.x, p.y);
                    return true;
                }
            }

            // Also reached when the pointer hit nothing.
            var cam = ResolveCamera(eventData, eventCamera);
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, cam, out local);
        }

        private static Camera ResolveCamera(PointerEventData eventData, Camera eventCamera)
        {
            // Priority is the press camera, then the enter camera, then the caller's camera, then
            // Camera.main.
            var cam = eventData.pressEventCamera;
            if (cam == null) cam = eventData.enterEventCamera;
            if (cam != null) return cam;
            if (eventCamera != null) return eventCamera;
            return Camera.main;
        }

        /// <summary>World-space orientation layout for a sheet-local line.</summary>
        public static void GetLineLayout(Vector2 start, Vector2 end, out Vector2 center, out float length, out float angle)
        {
            var delta = end - start;
            center = (start + end) * 0.5f;
            // Length is at least 4 so a zero-length segment still has a size; the angle is in
            // degrees from Atan2, between -180 and 180.
            length = Mathf.Max(delta.magnitude, 4f);
            angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        }

        public static Vector2 Rotate(Vector2 point, float degrees)
        {
            var radians = degrees * Mathf.Deg2Rad;
            var cos = Mathf.Cos(radians);
            var sin = Mathf.Sin(radians);
            // Standard 2D rotation matrix; positive degrees turn counterclockwise with y pointing
            // up.
            return new Vector2(point.x * cos - point.y * sin, point.x * sin + point.y * cos);
        }

        public static Vector2 RotateAround(Vector2 point, Vector2 center, float degrees)
        {
            return center + Rotate(point - center, degrees);
        }

        /// <summary>Angle of the direction from one point to another (degrees).</summary>
        public static float AngleTo(Vector2 from, Vector2 to)
        {
            var delta = to - from;
            return Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        }

        public static Vector2 RotatedExtents(Vector2 size, float rotation)
        {
            var radians = rotation * Mathf.Deg2Rad;
            var a = Mathf.Abs(Mathf.Cos(radians));
            var b = Mathf.Abs(Mathf.Sin(radians));
            // Half the width and height of the bounds enclosing a box of this size turned by
            // rotation. Example: 100 by 50 at 45 degrees, with cos and sin about 0.707, gives
            // about 53 by 53.
            return new Vector2((size.x * a + size.y * b) * 0.5f, (size.x * b + size.y * a) * 0.5f);
        }

        /// <summary>
        /// Clamps a sheet-local center position for a (rotated) box so the box still reaches
        /// into the sheet's inner margin area.
        /// </summary>
        public static Vector2 ClampToSheet(Vector2 local, Vector2 size, Vector2 sheetSize, float rotation = 0f)
        {
            // The inner area is the sheet inset by 24 on each side, with each half-size kept at
            // least 1.
            var halfW = Mathf.Max(1f, sheetSize.x * 0.5f - 24f);
            var halfH = Mathf.Max(1f, sheetSize.y * 0.5f - 24f);
            var extents = RotatedExtents(size, rotation);
            // Adding the extents lets the center go until the box's nearer edge just touches the
            // inner margin. Example: an 800-wide sheet gives halfW 376, and a 100-wide box has its
            // center clamped to plus or minus 426, where its left edge sits at 376.
            var rangeX = halfW + extents.x;
            var rangeY = halfH + extents.y;
            local.x = Mathf.Clamp(local.x, -rangeX, rangeX);
            local.y = Mathf.Clamp(local.y, -rangeY, rangeY);
            return local;
        }

        /// <summary>Clamps a sheet-local line by translating the segment without changing its angle.</summary>
        public static void ClampLineToSheet(ref Vector2 start, ref Vector2 end, float thickness,
            Vector2 sheetSize)
        {
            GetLineLayout(start, end, out var center, out var length, out var angle);
            // The line is treated as a box as long as the line and as tall as its thickness (at
            // least 2), turned by the line's angle.
            var clampedCenter = ClampToSheet(center,
                new Vector2(length, Mathf.Max(thickness, 2f)), sheetSize, angle);
            var delta = clampedCenter - center;
            // Both endpoints shift by the center's correction, which keeps length and angle.
            start += delta;
            end += delta;
        }
    }
}
