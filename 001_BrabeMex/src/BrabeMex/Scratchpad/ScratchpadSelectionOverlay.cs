using UnityEngine;
using UnityEngine.EventSystems;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Selection chrome for the selected element: accent outline plus resize and rotate handles.
    /// Boxes (note / box / circle / image) resize from their edges and corners.
    /// Lines only get their start/end endpoint handles.
    /// Locked elements keep only the outline.
    /// </summary>
    public class ScratchpadSelectionOverlay : MonoBehaviour
    {
        [SerializeField] ScratchpadSheet sheet;
        [SerializeField] RectTransform frame;
        [SerializeField] ScratchpadResizeHandle[] handles;

        /// <summary>
        /// -1 means no resize drag is active; ContinueResize ignores input until BeginResize sets a
        /// handle index.
        /// </summary>
        private int _activeHandle = -1;
        private ScratchpadResizeHandle.HandleType _activeHandleType;

        /// <summary>Hide the outline and all handles and stop any in-flight resize.</summary>
        public void Hide()
        {
            // Raycasts are restored before deactivating so handles are hittable again the next
            // time the overlay is shown.
            RestoreHandleRaycasts();
            gameObject.SetActive(false);
            _activeHandle = -1;
            _rotating = false;
        }

        /// <summary>Shows the selection outline around a given shape.</summary>
        public void Show(ScratchpadElementData data)
        {
            if (data == null)
            {
                Hide();
                return;
            }
            gameObject.SetActive(true);
            Layout(data);
        }

        /// <summary>Re-layouts the outline to the latest shape data during a move.</summary>
        public void Refresh(ScratchpadElementData data)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            Layout(data);
        }

        private void Layout(ScratchpadElementData data)
        {
            if (data == null || frame == null)
            {
                return;
            }
            // Locked elements still get the outline; only the resize and rotate handles are
            // hidden.
            bool showHandles = !data.locked;
            if (data.type == ScratchpadElementType.Line)
            {
                LayoutLine(data, showHandles);
            }
            else
            {
                LayoutBox(data, showHandles);
            }
            LayoutRotateHandle(showHandles);
        }

        private void LayoutLine(ScratchpadElementData data, bool showHandles)
        {
            ScratchpadPointerUtil.GetLineLayout(
                data.lineStart,
                data.lineEnd,
                out Vector2 midpoint,
                out float length,
                out float angle);
            // The line frame is at least 48 units tall so thin lines keep a grabbable outline;
            // thickness 10 gives max(34, 48) = 48.
            ScratchpadElementView.ApplyCenteredRect(
                frame,
                midpoint,
                new Vector2(length, Mathf.Max(data.thickness + 24f, 48f)),
                angle);

            for (int i = 0; i < handles.Length; i++)
            {
                if (handles[i] == null)
                {
                    continue;
                }
                // Only the two endpoint EDGE handles are shown for lines; corner handles stay hidden.
                bool isEndpoint = handles[i].Type == ScratchpadResizeHandle.HandleType.EDGE && handles[i].Index < 2;
                handles[i].gameObject.SetActive(showHandles && isEndpoint);
            }
        }

        private void LayoutBox(ScratchpadElementData data, bool showHandles)
        {
            ScratchpadElementView.ApplyCenteredRect(frame, data.position, data.size, data.rotation);
            for (int i = 0; i < handles.Length; i++)
            {
                if (handles[i] == null)
                {
                    continue;
                }
                // Corner handles follow only the lock state; edge handles may also be hidden by
                // the overlap check below.
                bool show = showHandles;
                if (show && handles[i].Type == ScratchpadResizeHandle.HandleType.EDGE)
                {
                    show = ShouldShowEdgeHandle(handles[i], data.size);
                }
                handles[i].gameObject.SetActive(show);
            }
        }

        /// <summary>Edge resize tabs overlap corner handles; hide a tab when a corner already covers it.</summary>
        private bool ShouldShowEdgeHandle(ScratchpadResizeHandle edge, Vector2 frameSize)
        {
            // The edge handle being dragged is always kept visible, even once the shrinking box
            // makes a corner cover it.
            if (_activeHandle >= 0 && _activeHandleType == ScratchpadResizeHandle.HandleType.EDGE && edge.Index == _activeHandle)
            {
                return true;
            }

            RectTransform edgeRect = edge.transform as RectTransform;
            if (edgeRect == null)
            {
                return true;
            }

            Rect edgeHit = HandleRectInFrame(edgeRect, frameSize);
            for (int j = 0; j < handles.Length; j++)
            {
                if (handles[j] == null || handles[j].Type != ScratchpadResizeHandle.HandleType.CORNER)
                {
                    continue;
                }
                RectTransform corner = handles[j].transform as RectTransform;
                if (corner == null)
                {
                    continue;
                }
                if (edgeHit.Overlaps(HandleRectInFrame(corner, frameSize)))
                {
                    return false;
                }
            }
            return true;
        }

        private static Rect HandleRectInFrame(RectTransform handle, Vector2 frameSize)
        {
            // This rebuilds the handle's rect in frame-centred coordinates from its anchors and
            // pivot. For a 200x100 frame and anchors at (1, 0.5), the anchor lands at (100, 0)
            // before anchoredPosition is added.
            Vector2 anchorCenter = (handle.anchorMin + handle.anchorMax) * 0.5f;
            Vector2 anchorLocal = new Vector2(
                (anchorCenter.x - 0.5f) * frameSize.x + handle.anchoredPosition.x,
                (anchorCenter.y - 0.5f) * frameSize.y + handle.anchoredPosition.y);
            Vector2 size = handle.sizeDelta;
            // Subtracting size times pivot gives the bottom-left corner; a 20x20 handle with pivot
            // (0.5, 0.5) at (100, 0) spans (90, -10) to (110, 10).
            Vector2 min = anchorLocal - Vector2.Scale(size, handle.pivot);
            return new Rect(min, size);
        }

        /// <summary>Drag on a visual edge or corner handle — resizes from that edge or corner.</summary>
        public void BeginResize(ScratchpadResizeHandle.HandleType handleType, int handleIndex, PointerEventData eventData)
        {
            // The eyedropper owns the sheet (preview / pick), so selection handles stay inert.
            if (sheet != null && sheet.EyedropperActive)
            {
                return;
            }
            _activeHandleType = handleType;
            _activeHandle = handleIndex;
            // Other handles stop taking raycasts during the drag so the pointer can pass over them
            // without another handle taking over.
            SetPeerHandleRaycasts(false);
            // The sheet is not null-checked here even though the eyedropper check above allows a
            // missing sheet.
            sheet.BeginResize(handleType, handleIndex, eventData);
        }

        public void ContinueResize(PointerEventData eventData)
        {
            if (_activeHandle < 0)
            {
                return;
            }
            sheet.ContinueResize(eventData);
        }

        /// <summary>Ends the resize drag and restores raycasts on every handle.</summary>
        public void EndResize()
        {
            RestoreHandleRaycasts();
            _activeHandle = -1;
            sheet.EndPointerGesture();
        }

        private void SetPeerHandleRaycasts(bool enabled)
        {
            if (handles == null)
            {
                return;
            }
            for (int i = 0; i < handles.Length; i++)
            {
                ScratchpadResizeHandle handle = handles[i];
                if (handle == null)
                {
                    continue;
                }
                // The dragged handle keeps its raycast so it goes on receiving the drag events.
                bool isActiveHandle = handle.Type == _activeHandleType && handle.Index == _activeHandle;
                handle.SetRaycastTarget(enabled || isActiveHandle);
            }
        }

        private void RestoreHandleRaycasts()
        {
            SetPeerHandleRaycasts(true);
        }

        private bool _rotating;

        /// <summary>Drag the rotate tab — spins the selected element.</summary>
        public void BeginRotate(PointerEventData eventData)
        {
            // _rotating gates ContinueRotate so stray drag events without a begin are ignored.
            _rotating = true;
            sheet.BeginRotate(eventData);
        }

        public void ContinueRotate(PointerEventData eventData)
        {
            if (!_rotating)
            {
                return;
            }
            sheet.ContinueRotate(eventData);
        }

        public void EndRotate()
        {
            _rotating = false;
            sheet.EndPointerGesture();
        }

        [SerializeField] RectTransform rotateHandle;
        [SerializeField] RectTransform rotateStem;

        /// <summary>Shows the rotate tab and its stem, except for locked shapes, which keep only the outline.</summary>
        private void LayoutRotateHandle(bool show)
        {
            if (rotateStem != null)
            {
                rotateStem.gameObject.SetActive(show);
            }
            if (rotateHandle != null)
            {
                rotateHandle.gameObject.SetActive(show);
            }
        }
    }
}
