/*
 * Holds the scratchpad's pages and their elements, and turns local input and received changes into
 * edits of that data and of the element views. Local actions build ScratchpadChange records and
 * send them through Submit. With a gateway, networked changes go to the gateway; otherwise
 * ApplyCommittedData records undo history and hands the change to ScratchpadFieldCodec.Apply. Only
 * the active page has views in _views, and changes for other pages edit the stored page data
 * directly. Move, resize, rotate, color and draw gestures stream uncommitted values through
 * WriteStreamState and ReadStreamState, tagged with a gesture generation. When a gesture ends, its
 * final values are committed and SealStreamGeneration makes peers drop stream frames of that
 * generation or older.
 */
using System;
using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// A single sheet component owns all pages, the element lists, the view instances and the undo
    /// history, so a second copy on the same object would split that state.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("BrabeMex/Scratchpad Sheet")]
    public class ScratchpadSheet : MonoBehaviour
    {
        /// <summary>
        /// CanAddPage compares PageCount against this value, so AddPage and DuplicatePage stop once
        /// 15 pages exist. ApplyPageCreate does not check it.
        /// </summary>
        public const int MaxPageCount = 15;

        /// <summary>
        /// Never left empty once EnsurePages has run. If the first entry is null, EnsurePages
        /// rebuilds the whole list as a single default page.
        /// </summary>
        private readonly List<ScratchpadPageData> _pages = new List<ScratchpadPageData>();
        /// <summary>
        /// May drift out of range after page edits; ActivePage clamps it on every read instead of
        /// trusting it.
        /// </summary>
        private int _activePageIndex;

        [Header("Hierarchy")]
        [SerializeField] private ScratchpadGateway gateway;
        /// <summary>
        /// Element positions, sizes and pointer points are all in this rect's local space, centred
        /// on its origin. In Awake its sizeDelta seeds the sheet size when both axes exceed 1.
        /// </summary>
        [SerializeField] private RectTransform sheetRect;
        /// <summary>
        /// Parent of every root element view and of the live stroke preview. Strokes that belong to
        /// a drawing are reparented under the drawing's view instead.
        /// </summary>
        [SerializeField] private RectTransform elementsRoot;
        [SerializeField] private ScratchpadToolbar toolbar;
        /// <summary>
        /// Shown for the selected element only while authoring, with the toolbar visible, no
        /// eyedropper, no draw mode and an unlocked page (see RefreshChrome).
        /// </summary>
        [SerializeField] private ScratchpadSelectionOverlay selectionOverlay;
        /// <summary>
        /// Told to capture pointer input on top of the elements while the eyedropper or draw mode
        /// is active, so clicks reach the sheet rather than the element under the pointer.
        /// </summary>
        [SerializeField] private ScratchpadSheetInput sheetInput;
        /// <summary>
        /// Enabled only while a text element is selected for editing; SyncKeyboard owns its active
        /// state.
        /// </summary>
        [SerializeField] private VXRLKeyboard keyboard;
        [Header("Templates")]
        [SerializeField] private ScratchpadTextElement textTemplate;
        [SerializeField] private ScratchpadLineElement lineTemplate;
        [SerializeField] private ScratchpadShapeElement shapeTemplate;
        [SerializeField] private ScratchpadImageElement imageTemplate;
        [SerializeField] private ScratchpadDrawingElement drawingTemplate;
        /// <summary>
        /// Besides committed strokes, this template is also used for the single live preview that
        /// shows an uncommitted stroke.
        /// </summary>
        [SerializeField] private ScratchpadStrokeElement strokeTemplate;
        [Header("Canvas")]
        [SerializeField] private Image background;
        [SerializeField] private Image border;
        /// <summary>
        /// Resized together with sheetRect in ApplySheetRect so both always match _sheetSize.
        /// </summary>
        [SerializeField] private RectTransform canvasRect;
        [SerializeField] private Canvas uiCanvas;
        /// <summary>
        /// Toggled with toolbar visibility: raycasts and interaction are on only while authoring
        /// with the toolbar shown.
        /// </summary>
        [SerializeField] private CanvasGroup canvasGroup;
        /// <summary>
        /// Blocks raycasts and interaction on the sheet contents while the active page is locked
        /// (ApplySheetRaycasts).
        /// </summary>
        [SerializeField] private CanvasGroup sheetCanvasGroup;
        /// <summary>
        /// Snap guides are built in Awake only when both guide rects are assigned; otherwise
        /// _snapGuides stays null.
        /// </summary>
        [SerializeField] private RectTransform snapGuideVertical;
        [SerializeField] private RectTransform snapGuideHorizontal;

        /// <summary>
        /// Pixel size of the active page. The 1000×1000 default holds only until Awake or
        /// ApplyActivePageVisuals replaces it. ClampOnSheet and every snap call measure against it.
        /// </summary>
        private Vector2 _sheetSize = new Vector2(1000f, 1000f);
        /// <summary>
        /// Keyed by element id, and only for elements of the active page. Page switches destroy and
        /// rebuild the whole map.
        /// </summary>
        private readonly Dictionary<string, ScratchpadElementView> _views = new Dictionary<string, ScratchpadElementView>();

        /// <summary>
        /// Id of the selected element on the active page, or null. Selected resolves it through
        /// Get, so a stale id reads as no selection.
        /// </summary>
        private string _selectedId;
        /// <summary>
        /// Element driven by the current move, resize or rotate. The Continue* methods look it up
        /// again on every event and do nothing once it is null or removed.
        /// </summary>
        private string _gestureId;
        /// <summary>
        /// Element centre minus the pointer position when the move starts. ContinueMove adds it
        /// back, so the element keeps its grab point instead of jumping its centre under the
        /// pointer.
        /// </summary>
        private Vector2 _moveGrabOffset;
        /// <summary>
        /// Snapshot taken at BeginResize. Every ContinueResize rebuilds the box from these values
        /// rather than from the already-changed data, so small errors do not pile up over many
        /// frames.
        /// </summary>
        private Vector2 _resizeStartPointer;
        private Vector2 _resizeStartPos;
        private Vector2 _resizeStartSize;
        private float _resizeStartRotation;
        private Vector2 _resizeStartLineA;
        private Vector2 _resizeStartLineB;
        /// <summary>
        /// -1 means no resize is running. Update and ContinueResize both test for &gt;= 0.
        /// </summary>
        private int _resizeHandle = -1;
        private ScratchpadResizeHandle.HandleType _resizeHandleType;
        /// <summary>
        /// Grip state seen on the last resize event. Update compares it with the live grip state so
        /// that pressing or releasing the grip re-runs the resize without the pointer moving.
        /// </summary>
        private bool _resizeFromCenter;
        /// <summary>
        /// Pointer of the running resize, kept so Update can re-run ContinueResize with it when the
        /// grip toggles.
        /// </summary>
        private PointerEventData _resizePointer;
        /// <summary>
        /// Set by BeginRotate and cleared by EndPointerGesture; ContinueRotate does nothing while
        /// it is false.
        /// </summary>
        private bool _rotating;
        /// <summary>
        /// Rotation pivot: the element centre, or a line's midpoint, captured once at BeginRotate.
        /// </summary>
        private Vector2 _rotateCenter;
        private float _rotateStartPointerAngle;
        private float _rotateStartRotation;
        /// <summary>
        /// Line endpoints at the start of the rotation. Each ContinueRotate turns these original
        /// points by the total angle, not the previous frame's points.
        /// </summary>
        private Vector2 _rotateStartLineA;
        private Vector2 _rotateStartLineB;
        /// <summary>
        /// Text element whose editing session is open. SyncKeyboard ends it before starting
        /// another.
        /// </summary>
        private ScratchpadTextElement _editingText;
        /// <summary>
        /// True between BeginBulkLoad and EndBulkLoad. It suppresses history recording, view
        /// refreshes on field changes, chrome refreshes and content shifting on canvas resize.
        /// </summary>
        private bool _bulkLoad;
        /// <summary>
        /// Null when the guide rects were not assigned in Awake.
        /// </summary>
        private ScratchpadSnapGuideOverlay _snapGuides;
        private bool _toolbarDismissed;
        private bool _eyedropperHovering;
        /// <summary>
        /// Pointer id of the last eyedropper preview. Update drives the centre-of-screen preview
        /// only while this is -1.
        /// </summary>
        private int _eyedropperPointerId = -1;
        /// <summary>
        /// Reused raycast buffer for the centre-of-screen eyedropper in Update.
        /// </summary>
        private readonly List<RaycastResult> _eyedropperHits = new List<RaycastResult>();
        /// <summary>
        /// Reused buffer: WriteStreamState fills it with outgoing field values, and ReadStreamState
        /// unpacks incoming field frames into it.
        /// </summary>
        private readonly List<ScratchpadChange> _streamScratch = new List<ScratchpadChange>();
        /// <summary>
        /// Reused buffer for the points of an incoming remote draw stream.
        /// </summary>
        private readonly List<Vector2> _drawStreamPoints = new List<Vector2>();
        /// <summary>
        /// Stroke width for new strokes. SetBrushWidth keeps it within 2..30.
        /// </summary>
        private float _brushWidth = 8f;
        /// <summary>
        /// Color for new strokes. While draw mode is on, color picks for non-canvas targets set
        /// this instead of recoloring elements (TrySetBrushColor).
        /// </summary>
        private Color _brushColor = Color.black;
        /// <summary>
        /// Points of the stroke being drawn, relative to _liveStrokeOrigin. The first point is
        /// always zero, so the stroke begins exactly at the origin.
        /// </summary>
        private readonly List<Vector2> _liveStrokePoints = new List<Vector2>();
        private Color _liveStrokeColor = Color.black;
        /// <summary>
        /// Interpolates remote stream frames. Update ticks it only while this client is not
        /// authoring, and SetLocalAuthoringEnabled(true) clears it.
        /// </summary>
        private readonly ScratchpadStreamSmoother _streamSmoother = new ScratchpadStreamSmoother();
        /// <summary>
        /// Local undo stack, used when this sheet is the history authority. LateUpdate flushes it
        /// once per frame.
        /// </summary>
        private readonly ScratchpadHistory _history = new ScratchpadHistory();
        /// <summary>
        /// Values captured at the start of a gesture. During the gesture, PushLocal and the remote
        /// stream change the data without history, so reading the value when the commit arrives
        /// would give the new value. TryTakeHistoryBefore hands these older values to the commit
        /// instead.
        /// </summary>
        private readonly List<ScratchpadChange> _historyBefores = new List<ScratchpadChange>();
        /// <summary>
        /// Incremented by each BeginStreamGesture. Stream frames and the commit that ends a gesture
        /// carry it, so peers can tell which frames are stale.
        /// </summary>
        private int _gestureGeneration;
        /// <summary>
        /// Highest generation committed so far. ReadStreamState drops frames at or below it, so a
        /// frame that arrives after its commit cannot overwrite the committed value.
        /// </summary>
        private int _committedStreamGeneration;
        /// <summary>
        /// Whether a stream gesture of any kind is running. WriteStreamState sends nothing for
        /// field gestures while this is false.
        /// </summary>
        private bool _streamGestureActive;
        private bool _streamGestureIsColor;
        private bool _streamGestureIsDraw;
        /// <summary>
        /// Element id the streamed keys belong to; empty for canvas-level keys such as the canvas
        /// color.
        /// </summary>
        private string _streamGestureId;
        /// <summary>
        /// Keys whose current values WriteStreamState packs each time it is called during the
        /// gesture.
        /// </summary>
        private ScratchpadDataKey[] _streamGestureKeys;
        /// <summary>
        /// Element and keys that EndPointerGesture commits. They are separate from the stream
        /// fields so that ending a pointer gesture does not commit an overlapping color gesture.
        /// </summary>
        private string _pointerCommitId;
        private ScratchpadDataKey[] _pointerCommitKeys;
        /// <summary>
        /// Target id of the running color gesture: empty for canvas colors, the selected element
        /// otherwise. PreviewColor writes to this id even if the selection changes mid-drag.
        /// </summary>
        private string _colorGestureId;
        private bool _drawMode;
        /// <summary>
        /// Id of the stroke being drawn. Null means no stroke is in progress, and
        /// ContinueDrawStroke and EndDrawStroke then do nothing.
        /// </summary>
        private string _liveStrokeId;
        private Vector2 _liveStrokeOrigin;
        /// <summary>
        /// Stroke view outside _views that shows an uncommitted stroke, whether drawn locally or
        /// received through the smoother.
        /// </summary>
        private ScratchpadStrokeElement _livePreviewView;
        /// <summary>
        /// Generation for which _historyBefores was filled. The remote-stream overload uses it to
        /// capture only on the first frame of a generation.
        /// </summary>
        private int _historyBeforeGeneration;
        /// <summary>
        /// Undo and redo availability reported by the history authority; CanUndo and CanRedo use
        /// these flags when this sheet is not the authority.
        /// </summary>
        private bool _remoteCanUndo;
        private bool _remoteCanRedo;

        public RectTransform SheetRect => sheetRect;

        /// <summary>
        /// Camera used to map pointer events into sheet space. For world and camera canvases it is
        /// the canvas's world camera, falling back to Camera.main; overlay canvases also get
        /// Camera.main.
        /// </summary>
        public Camera EventCamera
        {
            get
            {
                if (uiCanvas != null && uiCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    return uiCanvas.worldCamera != null ? uiCanvas.worldCamera : Camera.main;
                }

                return Camera.main;
            }
        }

        public RectTransform ElementsRoot => elementsRoot;
        public VXRLKeyboard Keyboard => keyboard;
        /// <summary>
        /// When false, Submit drops every local change and Update runs the remote stream smoother
        /// instead.
        /// </summary>
        public bool LocalAuthoring { get; private set; }
        public ScratchpadElementData Selected => Get(_selectedId);
        public IReadOnlyList<ScratchpadElementData> Elements => elements;
        public string ActivePageId => ActivePage.id;
        public int ActivePageIndex => _activePageIndex;
        /// <summary>
        /// Reading this creates the default page if needed, so it is never below 1.
        /// </summary>
        public int PageCount
        {
            get
            {
                EnsurePages();
                return _pages.Count;
            }
        }

        public bool CanAddPage => PageCount < MaxPageCount;
        /// <summary>
        /// Index into a 3×3 grid read row by row: index % 3 is the column and index / 3 the row.
        /// Both ApplyCanvasAnchor and ApplyStoredPage keep it within 0..8.
        /// </summary>
        public int CanvasAnchor => ActivePage.anchorIndex;
        public bool LockAllActive => ActivePage.locked;
        public Vector2 SheetSize => _sheetSize;
        /// <summary>
        /// The sheet's pixel size converted back to units by ScratchpadUi.
        /// </summary>
        public int WidthUnits => ScratchpadUi.UnitsFromPixels(_sheetSize.x);
        public int HeightUnits => ScratchpadUi.UnitsFromPixels(_sheetSize.y);
        public Color BackgroundColor => background != null ? background.color : Color.white;
        public Color BorderColor => border != null ? border.color : Color.black;
        public bool SnapAlign { get; private set; }
        public bool EyedropperActive => toolbar != null && toolbar.EyedropperActive;
        public bool DrawMode => _drawMode;
        public float BrushWidth => _brushWidth;
        public ScratchpadGateway Gateway => gateway;
        /// <summary>
        /// True during pointer and color gestures but not while drawing. Undo and Redo refuse while
        /// it is true, because their values would fight the streamed ones.
        /// </summary>
        public bool HistoryGestureActive => _streamGestureActive && !_streamGestureIsDraw;

        /// <summary>
        /// The authority answers from its own stack; other clients use the flags last pushed
        /// through SetRemoteHistoryState.
        /// </summary>
        public bool CanUndo => IsHistoryAuthority ? _history.CanUndo : _remoteCanUndo;
        public bool CanRedo => IsHistoryAuthority ? _history.CanRedo : _remoteCanRedo;
        internal bool BulkLoad => _bulkLoad;
        /// <summary>
        /// True while ApplyHistory replays a step, so the changes it applies are not recorded again
        /// as new history.
        /// </summary>
        internal bool ApplyingHistory { get; private set; }
        /// <summary>
        /// With no gateway this sheet is its own authority; otherwise the gateway decides.
        /// </summary>
        private bool IsHistoryAuthority => gateway == null || gateway.IsHistoryAuthority;

        /// <summary>
        /// Clamps the stored index on every read, so an index left out of range by a page edit
        /// still yields a page instead of throwing.
        /// </summary>
        private ScratchpadPageData ActivePage
        {
            get
            {
                EnsurePages();
                return _pages[Mathf.Clamp(_activePageIndex, 0, _pages.Count - 1)];
            }
        }

        /// <summary>
        /// Both lists are looked up through ActivePage on each read, so after a page switch every
        /// method automatically works on the new page's lists.
        /// </summary>
        private List<ScratchpadElementData> elements => ActivePage.elements;
        private List<string> _draftStrokeIds => ActivePage.draftStrokeIds;

        /// <summary>
        /// Creates one page from the current sheet size and image colors when the list is empty or
        /// its first entry is null. Because of this, Awake sets _sheetSize before the first page
        /// access, so that the default page gets the declared size.
        /// </summary>
        private void EnsurePages()
        {
            if (_pages.Count > 0 && _pages[0] != null) return;
            _pages.Clear();
            _pages.Add(ScratchpadPageData.Create(_sheetSize,
                background != null ? background.color : Color.white,
                border != null ? border.color : Color.black));
        }

        /// <summary>
        /// A null or empty page id means the active page, so changes without a page id always apply
        /// to the active page.
        /// </summary>
        public bool IsActivePage(string pageId) => string.IsNullOrEmpty(pageId) || pageId == ActivePageId;

        /// <summary>
        /// Gives the incoming id to the first page whose id has not been shared yet. Empty ids and
        /// ids that are already known are ignored. This lets a page created locally before any
        /// sync, such as the default from EnsurePages, take on the id that arrives from a peer, so
        /// later changes for that id land on it.
        /// </summary>
        internal void AdoptPageId(string pageId)
        {
            if (string.IsNullOrEmpty(pageId) || FindPage(pageId) != null) return;
            EnsurePages();
            for (int i = 0; i < _pages.Count; i++)
            {
                var page = _pages[i];
                if (page != null && !page.idShared)
                {
                    page.id = pageId;
                    page.idShared = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Copies references to the page objects, not copies of them; editing an entry in the
        /// result edits the live page.
        /// </summary>
        public void CopyPages(List<ScratchpadPageData> into)
        {
            if (into == null) return;
            EnsurePages();
            into.Clear();
            for (int i = 0; i < _pages.Count; i++) into.Add(_pages[i]);
        }

        /// <summary>
        /// A null or empty id returns the active page, and an unknown id returns null. Callers use
        /// the null result to drop changes for pages that do not exist.
        /// </summary>
        public ScratchpadPageData FindPage(string pageId)
        {
            EnsurePages();
            if (string.IsNullOrEmpty(pageId)) return ActivePage;
            for (int i = 0; i < _pages.Count; i++)
            {
                if (_pages[i] != null && _pages[i].id == pageId) return _pages[i];
            }
            return null;
        }

        /// <summary>
        /// Applies a change to the stored data of any page without touching views; it serves pages
        /// that are not the one on screen. Canvas fields update the page record, and element keys
        /// edit its element list the same way the live Receive* methods do for the active page.
        /// </summary>
        internal void ApplyStoredPage(in ScratchpadChange change)
        {
            var page = FindPage(change.PageId);
            if (page == null) return;
            switch (change.Key)
            {
                case ScratchpadDataKey.CanvasWidth:
                    ApplyStoredCanvasSize(page, true, change.I, change.A, change.B);
                    return;
                case ScratchpadDataKey.CanvasHeight:
                    ApplyStoredCanvasSize(page, false, change.I, change.A, change.B);
                    return;
                case ScratchpadDataKey.CanvasColor:
                    page.backgroundColor = ScratchpadGateway.UnpackColor(change.I);
                    return;
                case ScratchpadDataKey.CanvasBorderColor:
                    page.borderColor = ScratchpadGateway.UnpackColor(change.I);
                    return;
                case ScratchpadDataKey.CanvasAnchor:
                    page.anchorIndex = Mathf.Clamp(change.I, 0, 8);
                    return;
                case ScratchpadDataKey.CanvasLocked:
                    page.locked = change.I != 0;
                    return;
                case ScratchpadDataKey.Create:
                    // A Create for an id already on the page is ignored, so the same Create
                    // replayed or received twice does not add a second element.
                    if (page.Find(change.Id) == null)
                    {
                        var data = ScratchpadElementData.Create((ScratchpadElementType)change.I);
                        data.id = change.Id;
                        page.elements.Add(data);
                    }
                    return;
                case ScratchpadDataKey.Remove:
                    RemoveStored(page, change.Id);
                    return;
                case ScratchpadDataKey.Layer:
                    MoveStored(page, change.Id, change.I);
                    return;
                case ScratchpadDataKey.DraftMembers:
                    ReceiveDraftMembers(change.S, page.id);
                    return;
                default:
                    MutateStored(page, in change);
                    return;
            }
        }

        /// <summary>
        /// Sets one axis of the page size and then shifts content by (shiftX, shiftY), re-clamping
        /// it to the new size. With no shift and a size that did not shrink, nothing moves. For
        /// example, width 1000→800 px with zero shift still re-clamps every element into the
        /// narrower sheet, while 800→1000 with zero shift leaves them alone.
        /// </summary>
        private void ApplyStoredCanvasSize(ScratchpadPageData page, bool width, int units, float shiftX, float shiftY)
        {
            float before = width ? page.PixelSize.x : page.PixelSize.y;
            if (width)
            {
                page.widthUnits = units;
            }
            else
            {
                page.heightUnits = units;
            }
            float after = width ? page.PixelSize.x : page.PixelSize.y;
            Vector2 offset = new Vector2(shiftX, shiftY);
            // A squared length of 0.0001 or less (a shift under 0.01 px) counts as no shift.
            if (offset.sqrMagnitude <= 0.0001f && after >= before)
            {
                return;
            }
            ShiftStoredContent(page, offset);
        }

        /// <summary>
        /// Stroke children are skipped because their positions are in their drawing's local space
        /// and move with the drawing. Lines clamp both endpoints together using their thickness;
        /// other elements clamp their centre using size and rotation.
        /// </summary>
        private void ShiftStoredContent(ScratchpadPageData page, Vector2 offset)
        {
            Vector2 size = page.PixelSize;
            for (int i = 0; i < page.elements.Count; i++)
            {
                var data = page.elements[i];
                if (data == null || data.IsChildStroke) continue;
                if (data.type == ScratchpadElementType.Line)
                {
                    Vector2 start = data.lineStart + offset;
                    Vector2 end = data.lineEnd + offset;
                    ScratchpadPointerUtil.ClampLineToSheet(ref start, ref end, data.thickness, size);
                    data.lineStart = start;
                    data.lineEnd = end;
                }
                else
                {
                    data.position = ScratchpadPointerUtil.ClampToSheet(
                        data.position + offset, data.size, size, data.rotation);
                }
            }
        }

        /// <summary>
        /// Removing a drawing first removes its member strokes, last to first, then the drawing
        /// itself. The id is also taken out of the page's draft list. An unknown id changes
        /// nothing.
        /// </summary>
        private static void RemoveStored(ScratchpadPageData page, string id)
        {
            var data = page.Find(id);
            if (data != null && data.type == ScratchpadElementType.Drawing && data.memberStrokeIds != null)
            {
                for (int i = data.memberStrokeIds.Count - 1; i >= 0; i--)
                {
                    RemoveStored(page, data.memberStrokeIds[i]);
                }
            }

            page.draftStrokeIds.Remove(id);
            int index = page.IndexOf(id);
            if (index >= 0) page.elements.RemoveAt(index);
        }

        /// <summary>
        /// target is an absolute index in the element list; the same index or an out-of-range
        /// target does nothing. The element is removed and then inserted, so moving index 1 to 3 in
        /// a list of 5 leaves it at final index 3.
        /// </summary>
        private static void MoveStored(ScratchpadPageData page, string id, int target)
        {
            int index = page.IndexOf(id);
            if (index < 0 || index == target || target < 0 || target >= page.elements.Count) return;
            var data = page.elements[index];
            page.elements.RemoveAt(index);
            page.elements.Insert(target, data);
        }

        /// <summary>
        /// Edits one field of a stored element. Keys that only make sense for some element types
        /// are ignored for other types, and unknown keys or missing ids change nothing.
        /// </summary>
        private static void MutateStored(ScratchpadPageData page, in ScratchpadChange change)
        {
            var data = page.Find(change.Id);
            if (data == null) return;
            switch (change.Key)
            {
                case ScratchpadDataKey.Position:
                    data.position = new Vector2(change.A, change.B);
                    return;
                case ScratchpadDataKey.Size:
                    data.size = new Vector2(change.A, change.B);
                    return;
                case ScratchpadDataKey.Rotation:
                    data.rotation = change.A;
                    return;
                case ScratchpadDataKey.Locked:
                    data.locked = change.I != 0;
                    return;
                case ScratchpadDataKey.AuthoredSize:
                    if (data.type == ScratchpadElementType.Drawing)
                    {
                        data.authoredSize = new Vector2(change.A, change.B);
                    }
                    return;
                case ScratchpadDataKey.Text:
                    if (data.type == ScratchpadElementType.Text) data.text = change.S;
                    return;
                case ScratchpadDataKey.Color:
                    // Colors travel as packed ints, and ScratchpadGateway.UnpackColor turns them
                    // back into a Color.
                    data.color = ScratchpadGateway.UnpackColor(change.I);
                    return;
                case ScratchpadDataKey.AlignH:
                    if (data.type == ScratchpadElementType.Text)
                        data.hortizontalAlignment = (ScratchpadTextAlignH)change.I;
                    return;
                case ScratchpadDataKey.AlignV:
                    if (data.type == ScratchpadElementType.Text)
                        data.verticalAlignment = (ScratchpadTextAlignV)change.I;
                    return;
                case ScratchpadDataKey.Bold:
                    if (data.type == ScratchpadElementType.Text) data.bold = change.I != 0;
                    return;
                case ScratchpadDataKey.Italic:
                    if (data.type == ScratchpadElementType.Text) data.italicize = change.I != 0;
                    return;
                case ScratchpadDataKey.Underline:
                    if (data.type == ScratchpadElementType.Text) data.underline = change.I != 0;
                    return;
                case ScratchpadDataKey.Strikethrough:
                    if (data.type == ScratchpadElementType.Text) data.strikethrough = change.I != 0;
                    return;
                case ScratchpadDataKey.FontSize:
                    if (data.type == ScratchpadElementType.Text) data.fontSize = change.A;
                    return;
                case ScratchpadDataKey.LineStart:
                    data.lineStart = new Vector2(change.A, change.B);
                    return;
                case ScratchpadDataKey.LineEnd:
                    data.lineEnd = new Vector2(change.A, change.B);
                    return;
                case ScratchpadDataKey.Thickness:
                    data.thickness = change.A;
                    return;
                case ScratchpadDataKey.ShapeKind:
                    if (data.type == ScratchpadElementType.Shape)
                        data.shapeKind = (ScratchpadShapeKind)change.I;
                    return;
                case ScratchpadDataKey.FillColor:
                    data.fillColor = ScratchpadGateway.UnpackColor(change.I);
                    return;
                case ScratchpadDataKey.StrokeColor:
                    data.strokeColor = ScratchpadGateway.UnpackColor(change.I);
                    return;
                case ScratchpadDataKey.StrokeWidth:
                    data.strokeWidth = change.A;
                    return;
                case ScratchpadDataKey.ImageId:
                    data.imageId = change.S;
                    return;
                case ScratchpadDataKey.FlipHorizontal:
                    if (data.type == ScratchpadElementType.Image || data.type == ScratchpadElementType.Drawing)
                        data.flipHorizontal = change.I != 0;
                    return;
                case ScratchpadDataKey.FlipVertical:
                    if (data.type == ScratchpadElementType.Image || data.type == ScratchpadElementType.Drawing)
                        data.flipVertical = change.I != 0;
                    return;
                case ScratchpadDataKey.Members:
                    if (data.type == ScratchpadElementType.Drawing)
                    {
                        // S holds the member ids joined into one string; SplitMembers turns it
                        // back into a list.
                        data.memberStrokeIds = ScratchpadElementData.SplitMembers(change.S);
                    }
                    return;
                case ScratchpadDataKey.Parent:
                    if (data.type == ScratchpadElementType.Stroke)
                    {
                        // A null parent becomes the empty string, which every check here treats as
                        // a stroke that belongs to no drawing.
                        data.parentId = change.S ?? string.Empty;
                    }
                    return;
            }
        }

        /// <summary>
        /// Stored-page counterpart of ReceiveStroke. An unreadable payload, an empty id or an id
        /// held by a non-stroke element is ignored, and a missing stroke is created only when
        /// createIfMissing is set. A stroke with no parent joins the page's draft list once.
        /// </summary>
        private void ApplyStoredStroke(string pageId, string id, byte[] payload, bool createIfMissing)
        {
            var page = FindPage(pageId);
            if (page == null || string.IsNullOrEmpty(id))
                return;
            if (!ScratchpadStrokeCodec.TryDeserialize(payload, out var position, out var thickness, out var color, out var points))
                return;
            var data = page.Find(id);
            if (data == null)
            {
                if (!createIfMissing)
                    return;
                data = ScratchpadElementData.Create(ScratchpadElementType.Stroke);
                data.id = id;
                page.elements.Add(data);
            }
            else if (data.type != ScratchpadElementType.Stroke)
                return;
            data.position = position;
            data.thickness = thickness;
            data.color = ScratchpadGateway.UnpackColor(color);
            data.relativePoints = points;
            if (string.IsNullOrEmpty(data.parentId) && !page.draftStrokeIds.Contains(id))
                page.draftStrokeIds.Add(id);
        }

        /// <summary>
        /// Converts a pointer event into sheetRect local space using EventCamera; returns false
        /// when the conversion fails.
        /// </summary>
        private bool TrySheetLocalPoint(PointerEventData eventData, out Vector2 local)
        {
            return ScratchpadPointerUtil.TryGetLocalPoint(sheetRect, eventData, out local, EventCamera);
        }

        /// <summary>
        /// Linear search of the active page only. Elements on other pages are reached through
        /// FindPage(...).Find.
        /// </summary>
        public ScratchpadElementData Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null && elements[i].id == id) return elements[i];
            }
            return null;
        }

        /// <summary>
        /// Steps run in order: the sheet size is taken from sheetRect before the first page access
        /// so the default page gets it, then views are built, history events are hooked up, and the
        /// sheet starts in the non-authoring state.
        /// </summary>
        private void Awake()
        {
            if (snapGuideVertical != null && snapGuideHorizontal != null)
            {
                _snapGuides = new ScratchpadSnapGuideOverlay
                {
                    Vertical = snapGuideVertical,
                    Horizontal = snapGuideHorizontal,
                };
            }
            if (sheetRect != null)
            {
                var declared = sheetRect.sizeDelta;
                if (declared.x > 1f && declared.y > 1f) _sheetSize = declared;
            }
            ApplySheetRect();
            RebuildViews();
            _history.Changed += OnHistoryChanged;
            RefreshChrome();
            // LocalAuthoring is still false here, so this only hides the toolbar and sets raycast
            // state; it does not run FinishLocalInteraction.
            SetLocalAuthoringEnabled(false);
        }

        private void OnDestroy()
        {
            _history.Changed -= OnHistoryChanged;
        }

        private void OnEnable()
        {
            RefreshChrome();
        }

        /// <summary>
        /// Each frame: remote stream smoothing when not authoring, a re-run of the active resize
        /// when the grip state flips, and a centre-of-screen eyedropper preview when the cursor is
        /// locked.
        /// </summary>
        private void Update()
        {
            if (!LocalAuthoring && _streamSmoother.HasWork)
            {
                _streamSmoother.Tick(this, Time.unscaledDeltaTime);
            }

            // Re-runs the resize with the last pointer when the grip state differs from the one
            // last seen, so centre-resize toggles on grip press or release without pointer motion.
            if (_resizeHandle >= 0 && _resizePointer != null &&
                ScratchpadPointerUtil.IsGripHeld(_resizePointer) != _resizeFromCenter)
            {
                ContinueResize(_resizePointer);
            }

            // The centre-of-screen path runs only while an eyedropper hover that started from
            // pointer id -1 is in progress and the cursor is locked.
            if (!EyedropperActive || !LocalAuthoring || !_eyedropperHovering)
                return;
            if (_eyedropperPointerId != -1 || Cursor.lockState != CursorLockMode.Locked)
                return;
            var es = EventSystem.current;
            if (es == null)
                return;
            // Synthetic pointer at the screen centre. Keeping pointerId -1 keeps
            // _eyedropperPointerId at -1 after PreviewEyedropper, so this path keeps running on
            // later frames.
            var fake = new PointerEventData(es)
            {
                pointerId = -1,
                position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f),
            };
            es.RaycastAll(fake, _eyedropperHits);
            fake.pointerCurrentRaycast = FirstSheetHit(_eyedropperHits);
            if (fake.pointerCurrentRaycast.gameObject == null)
            {
                ClearEyedropperPreview();
                return;
            }
            PreviewEyedropper(fake);
        }

        /// <summary>
        /// Flushes the local history once per frame, after Update and the input events. Only the
        /// history authority does this.
        /// </summary>
        private void LateUpdate()
        {
            if (IsHistoryAuthority)
            {
                _history.Flush();
            }
        }

        /// <summary>
        /// Returns the first hit, in raycast order, that lies under sheetRect. With no such hit it
        /// returns default, whose null gameObject the caller treats as a miss.
        /// </summary>
        private RaycastResult FirstSheetHit(List<RaycastResult> hits)
        {
            for (int i = 0; i < hits.Count; i++)
            {
                var hit = hits[i];
                if (hit.gameObject == null)
                    continue;
                if (sheetRect == null || !hit.gameObject.transform.IsChildOf(sheetRect))
                    continue;
                return hit;
            }
            return default;
        }

        public void AddLine()
        {
            SpawnLine();
        }

        public void AddRectangle()
        {
            AddShape(ScratchpadShapeKind.Rectangle);
        }

        public void AddEllipse()
        {
            AddShape(ScratchpadShapeKind.Ellipse);
        }

        public void AddTriangle()
        {
            AddShape(ScratchpadShapeKind.Triangle);
        }

        /// <summary>
        /// Refused when not authoring or when the page is locked. Deselecting comes first because
        /// Select refuses while draw mode is on, so a selection left over would otherwise get
        /// stuck.
        /// </summary>
        public void SetDrawMode()
        {
            if (!LocalAuthoring || LockAllActive) return;
            Deselect();
            _drawMode = true;
            _colorGestureId = null;
            if (toolbar != null) toolbar.SetStrokeColorTarget();
            RefreshChrome();
        }

        /// <summary>
        /// Drops any stroke in progress but keeps the committed draft strokes; FinalizeDraw is what
        /// turns those into a drawing.
        /// </summary>
        public void ExitDrawMode()
        {
            if (!_drawMode) return;
            CancelLiveStroke();
            _drawMode = false;
            RefreshChrome();
        }

        /// <summary>
        /// Keeps the width within 2..30, so GrowBrush at 30 stays at 30 and ShrinkBrush at 3 gives
        /// 2.
        /// </summary>
        public void SetBrushWidth(float width)
        {
            _brushWidth = Mathf.Clamp(width, 2f, 30f);
            RefreshChrome();
        }

        /// <summary>
        /// Removes the newest draft stroke with a networked Remove. Strokes already grouped into a
        /// drawing are no longer drafts and are not affected.
        /// </summary>
        public void UndoDrawing()
        {
            if (!LocalAuthoring || _draftStrokeIds.Count == 0) return;
            RemoveLastDraftStroke();
        }

        /// <summary>
        /// Each RemoveLastDraftStroke shortens the draft list by one, so the loop ends once every
        /// draft has been removed.
        /// </summary>
        public void ClearDrawing()
        {
            if (!LocalAuthoring) return;
            CancelLiveStroke();
            while (_draftStrokeIds.Count > 0)
                RemoveLastDraftStroke();
        }

        /// <summary>
        /// Requires a non-empty draft list. The id is taken off the list before the Remove is
        /// pushed; ReceiveRemove removes it from the list again without harm.
        /// </summary>
        private void RemoveLastDraftStroke()
        {
            var drafts = _draftStrokeIds;
            string id = drafts[drafts.Count - 1];
            _draftStrokeIds.RemoveAt(_draftStrokeIds.Count - 1);
            Push(ScratchpadDataKey.Remove, id);
        }

        /// <summary>
        /// Groups the draft strokes into one new Drawing element sized to their bounds, then leaves
        /// draw mode and selects the drawing. With no drafts it just leaves draw mode; if none of
        /// the draft ids still resolve to strokes, it clears the list and leaves draw mode.
        /// </summary>
        public void FinalizeDraw()
        {
            if (!LocalAuthoring) return;
            if (_draftStrokeIds.Count == 0)
            {
                ExitDrawMode();
                return;
            }
            CancelLiveStroke();

            var strokes = new List<ScratchpadElementData>(_draftStrokeIds.Count);
            for (int i = 0; i < _draftStrokeIds.Count; i++)
            {
                var data = Get(_draftStrokeIds[i]);
                if (data != null && data.type == ScratchpadElementType.Stroke)
                    strokes.Add(data);
            }
            if (strokes.Count == 0)
            {
                _draftStrokeIds.Clear();
                ExitDrawMode();
                return;
            }
            // Bounds are in sheet space. The drawing's centre and size come from them, and
            // EmitDrawing sets its authored size equal to that size.
            ScratchpadStrokeCodec.ComputeBounds(strokes, out Vector2 center, out Vector2 size);

            // The drawing's Create and field changes form one history group, so a single undo
            // removes the whole drawing element.
            BeginHistoryGroup();
            string drawingId;
            try
            {
                // Passes a copy because the draft list is cleared right after; the drawing's
                // member list must not be that same list object.
                drawingId = EmitDrawing(center, size, 0f, new List<string>(_draftStrokeIds));
            }
            finally
            {
                EndHistoryGroup();
            }
            _draftStrokeIds.Clear();
            ExitDrawMode();
            // Select runs after ExitDrawMode because Select refuses while draw mode is on.
            Select(drawingId);
        }

        /// <summary>
        /// Starts a new stroke at the pointer with a fresh id, using the brush color at this
        /// moment. It begins a draw stream gesture, which bumps the generation but skips history
        /// capture, then shows the preview. A stroke still in progress is dropped first.
        /// </summary>
        public void BeginDrawStroke(PointerEventData eventData)
        {
            if (!LocalAuthoring || !_drawMode || LockAllActive || EyedropperActive)
                return;
            if (!TrySheetLocalPoint(eventData, out var point))
                return;
            CancelLiveStroke();
            _liveStrokeId = Guid.NewGuid().ToString("N");
            _liveStrokeOrigin = point;
            _liveStrokePoints.Clear();
            // The first relative point is zero, so the stroke starts exactly at its origin.
            _liveStrokePoints.Add(Vector2.zero);
            _liveStrokeColor = _brushColor;
            BeginStreamGesture(_liveStrokeId, false, true);
            EnsureLivePreview();
            UpdateLivePreview();
        }

        public void ContinueDrawStroke(PointerEventData eventData)
        {
            if (!LocalAuthoring || !_drawMode || string.IsNullOrEmpty(_liveStrokeId))
                return;
            if (!TrySheetLocalPoint(eventData, out var point))
                return;
            // A new point is kept only if it lies at least 1 px from the last kept point. For
            // example, a move of (0.5, 0.5) has squared length 0.5 and is skipped.
            Vector2 relative = point - _liveStrokeOrigin;
            if (_liveStrokePoints.Count > 0 &&
                (relative - _liveStrokePoints[_liveStrokePoints.Count - 1]).sqrMagnitude < 1f)
            {
                return;
            }
            _liveStrokePoints.Add(relative);
            UpdateLivePreview();
        }

        /// <summary>
        /// Adds the final pointer position, if any, then commits the stroke. With a null event
        /// nothing is added; FinishLocalInteraction uses that to commit a stroke in progress as it
        /// stands.
        /// </summary>
        public void EndDrawStroke(PointerEventData eventData)
        {
            if (!LocalAuthoring || !_drawMode || string.IsNullOrEmpty(_liveStrokeId))
                return;
            if (eventData != null)
            {
                ContinueDrawStroke(eventData);
            }
            if (_liveStrokePoints.Count < 1)
            {
                CancelLiveStroke();
                return;
            }

            // State is copied into locals before being cleared, because the commit below must see
            // the final values while WriteStreamState must stop sending this stroke.
            string strokeId = _liveStrokeId;
            int gen = _gestureGeneration;
            Vector2 origin = _liveStrokeOrigin;
            Color color = _liveStrokeColor;
            var relativePoints = new List<Vector2>(_liveStrokePoints);
            DestroyLivePreview();
            _liveStrokeId = null;
            _liveStrokePoints.Clear();
            // The draw stream ends before the commit. The commit carries this stroke's generation,
            // so peers seal it and ignore stream frames for it that arrive late.
            ClearStreamGesture();
            CommitStroke(strokeId, origin, _brushWidth, color, relativePoints, gen);
        }

        /// <summary>
        /// Drops the uncommitted stroke and its preview. The stream gesture is cleared only if it
        /// is a draw gesture, so a running pointer or color gesture is not cut short.
        /// </summary>
        private void CancelLiveStroke()
        {
            DestroyLivePreview();
            _liveStrokeId = null;
            _liveStrokePoints.Clear();
            if (_streamGestureIsDraw)
                ClearStreamGesture();
        }

        /// <summary>
        /// Reports the color a picker should show for the target. In draw mode, element targets
        /// show the brush color. Canvas targets read the images, and shapes pick fill or outline by
        /// target. Drawings, or no selection, return false with black.
        /// </summary>
        public bool TryGetActiveColor(ScratchpadColorTarget target, out Color color)
        {
            if (_drawMode && !IsCanvasColorTarget(target))
            {
                color = _brushColor;
                return true;
            }
            if (target == ScratchpadColorTarget.Canvas)
            {
                color = BackgroundColor;
                return true;
            }
            if (target == ScratchpadColorTarget.CanvasBorder)
            {
                color = BorderColor;
                return true;
            }
            var data = Selected;
            if (data == null || !SupportsElementColor(data.type))
            {
                color = Color.black;
                return false;
            }
            color = data.type == ScratchpadElementType.Shape
                ? target == ScratchpadColorTarget.Fill ? data.fillColor : data.strokeColor
                : data.color;
            return true;
        }

        /// <summary>
        /// Creates the preview once from the stroke template under elementsRoot. It is not entered
        /// in _views, so page switches and view rebuilds do not destroy it.
        /// </summary>
        private void EnsureLivePreview()
        {
            if (_livePreviewView != null || strokeTemplate == null || elementsRoot == null) return;
            _livePreviewView = Instantiate(strokeTemplate, elementsRoot);
            _livePreviewView.gameObject.name = "StrokePreview";
            _livePreviewView.gameObject.SetActive(true);
        }

        private void UpdateLivePreview()
        {
            if (_livePreviewView != null)
            {
                _livePreviewView.ShowPreview(_liveStrokeOrigin, _liveStrokePoints, _brushWidth, _liveStrokeColor);
            }
        }

        private void DestroyLivePreview()
        {
            if (_livePreviewView == null) return;
            Destroy(_livePreviewView.gameObject);
            _livePreviewView = null;
        }

        public void AlignLeft()
        {
            SetSelectedHorizontalAlignment(ScratchpadTextAlignH.Left);
        }

        public void AlignCenter()
        {
            SetSelectedHorizontalAlignment(ScratchpadTextAlignH.Center);
        }

        public void AlignRight()
        {
            SetSelectedHorizontalAlignment(ScratchpadTextAlignH.Right);
        }

        public void AlignTop()
        {
            SetSelectedVerticalAlignment(ScratchpadTextAlignV.Top);
        }

        public void AlignMiddle()
        {
            SetSelectedVerticalAlignment(ScratchpadTextAlignV.Middle);
        }

        public void AlignBottom()
        {
            SetSelectedVerticalAlignment(ScratchpadTextAlignV.Bottom);
        }

        /// <summary>
        /// Turning snapping off also hides any guides left on screen.
        /// </summary>
        public void ToggleSnapAlign()
        {
            SnapAlign = !SnapAlign;
            if (!SnapAlign) HideSnapGuides();
            RefreshChrome();
        }

        public void ShrinkFont()
        {
            NudgeSelectedFontSize(-1f);
        }

        public void GrowFont()
        {
            NudgeSelectedFontSize(1f);
        }

        public void ShrinkStroke()
        {
            NudgeSelectedStroke(-1f);
        }

        public void GrowStroke()
        {
            NudgeSelectedStroke(1f);
        }

        public void ShrinkBrush()
        {
            SetBrushWidth(_brushWidth - 2f);
        }

        public void GrowBrush()
        {
            SetBrushWidth(_brushWidth + 2f);
        }

        /// <summary>
        /// A null or empty id deselects. Draw mode and a locked page refuse the call. Stroke
        /// elements, loose or inside a drawing, cannot be selected, and unknown ids are ignored.
        /// </summary>
        public void Select(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                Deselect();
                return;
            }
            if (_drawMode || LockAllActive) return;
            var data = Get(id);
            if (data == null || data.IsChildStroke || data.type == ScratchpadElementType.Stroke) return;
            _selectedId = id;
            RefreshChrome();
        }

        public void Deselect()
        {
            _selectedId = null;
            RefreshChrome();
        }

        /// <summary>
        /// When authoring is switched off, gestures and drawing are finished while LocalAuthoring
        /// is still true, so their commits pass Submit's check. When it is switched on, the
        /// smoother is cleared so leftover remote interpolation does not overwrite local edits.
        /// </summary>
        public void SetLocalAuthoringEnabled(bool enabled)
        {
            if (LocalAuthoring && !enabled) FinishLocalInteraction();
            LocalAuthoring = enabled;
            if (enabled) _streamSmoother.Clear();
            ApplyAuthoringChrome(enabled);
        }

        /// <summary>
        /// Finishes any interaction before hiding the toolbar. The flag keeps the toolbar, the
        /// selection overlay and the keyboard hidden until RestoreToolbar runs.
        /// </summary>
        public void DismissToolbar()
        {
            if (!LocalAuthoring || _toolbarDismissed) return;
            FinishLocalInteraction();
            _toolbarDismissed = true;
            ApplyAuthoringChrome(true);
        }

        /// <summary>
        /// Shows the toolbar again only if this client is still authoring; otherwise the flag is
        /// just cleared.
        /// </summary>
        public void RestoreToolbar()
        {
            if (!_toolbarDismissed) return;
            _toolbarDismissed = false;
            if (LocalAuthoring) ApplyAuthoringChrome(true);
        }

        public void NotifyToolbarStateChanged()
        {
            RefreshChrome();
        }

        /// <summary>
        /// Refused while a pointer or color gesture is running. With a gateway the request is sent
        /// to it; without one the local stack is used directly.
        /// </summary>
        public void Undo()
        {
            if (!LocalAuthoring || HistoryGestureActive) return;
            if (gateway != null)
            {
                gateway.RequestUndo();
                return;
            }
            PerformUndo();
        }

        public void Redo()
        {
            if (!LocalAuthoring || HistoryGestureActive) return;
            if (gateway != null)
            {
                gateway.RequestRedo();
                return;
            }
            PerformRedo();
        }

        /// <summary>
        /// Replays the undo actions of the popped step; does nothing when the stack has nothing to
        /// undo.
        /// </summary>
        public void PerformUndo()
        {
            if (!_history.TryUndo(out var step)) return;
            ApplyHistory(step.Undo);
        }

        public void PerformRedo()
        {
            if (!_history.TryRedo(out var step)) return;
            ApplyHistory(step.Redo);
        }

        public void ClearHistory()
        {
            _history.Clear();
        }

        /// <summary>
        /// Stores the authority's undo and redo flags for CanUndo and CanRedo on this client and
        /// refreshes the toolbar.
        /// </summary>
        public void SetRemoteHistoryState(bool canUndo, bool canRedo)
        {
            _remoteCanUndo = canUndo;
            _remoteCanRedo = canRedo;
            RefreshChrome();
        }

        public bool HistoryCanUndo => _history.CanUndo;
        public bool HistoryCanRedo => _history.CanRedo;

        public void AddText()
        {
            Spawn(ScratchpadElementType.Text);
        }

        /// <summary>
        /// A null url becomes empty. The new image starts 320×320 px with a white tint, which
        /// leaves the texture colors unchanged.
        /// </summary>
        public void AddImage(string url)
        {
            Spawn(ScratchpadElementType.Image, data =>
            {
                data.imageId = url ?? string.Empty;
                data.size = new Vector2(320f, 320f);
                data.color = Color.white;
            });
        }

        /// <summary>
        /// Only applies to image elements; the size is a networked change and so goes into history.
        /// </summary>
        public void SetImageSize(string id, Vector2 size)
        {
            var data = Get(id);
            if (data == null || data.type != ScratchpadElementType.Image) return;
            Push(ScratchpadDataKey.Size, id, a: size.x, b: size.y);
        }

        /// <summary>
        /// Lets every image view react to a peer becoming ready.
        /// </summary>
        internal void NotifyPeerReady()
        {
            foreach (var view in _views.Values)
            {
                if (view is ScratchpadImageElement image)
                    image.OnPeerReady();
            }
        }

        /// <summary>
        /// New lines are horizontal, 280 px long and centred on the sheet origin, with thickness 8.
        /// </summary>
        private void SpawnLine()
        {
            Spawn(ScratchpadElementType.Line, data =>
            {
                data.lineStart = new Vector2(-140f, 0f);
                data.lineEnd = new Vector2(140f, 0f);
                data.thickness = 8f;
            });
        }

        /// <summary>
        /// New shapes are 220×220 px with the default fill and a black outline.
        /// </summary>
        private void AddShape(ScratchpadShapeKind kind)
        {
            Spawn(ScratchpadElementType.Shape, data =>
            {
                data.shapeKind = kind;
                data.size = new Vector2(220f, 220f);
                data.fillColor = ScratchpadUi.DefaultShapeFill;
                data.strokeColor = Color.black;
            });
        }

        /// <summary>
        /// The setup callback runs before the element is emitted, so its values are included in the
        /// emitted field changes. When not authoring, Submit drops the changes, Get then finds
        /// nothing and the Select call has no effect.
        /// </summary>
        private void Spawn(ScratchpadElementType type, Action<ScratchpadElementData> setup = null)
        {
            if (LockAllActive) return;
            var data = ScratchpadElementData.Create(type);
            setup?.Invoke(data);
            EmitElement(data);
            Select(data.id);
        }

        /// <summary>
        /// Selection is cleared when the removal is applied, because ReceiveRemove checks whether
        /// the removed id was selected.
        /// </summary>
        public void RemoveSelected()
        {
            if (string.IsNullOrEmpty(_selectedId)) return;
            Push(ScratchpadDataKey.Remove, _selectedId);
        }

        /// <summary>
        /// Ids are collected first because each Remove changes the element list. Stroke children
        /// are skipped because removing their drawing removes them. All removals form one history
        /// group, so one undo restores everything.
        /// </summary>
        public void RemoveAll()
        {
            if (!LocalAuthoring || LockAllActive) return;
            EndPointerGesture();
            _selectedId = null;
            var ids = new List<string>(elements.Count);
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null && !string.IsNullOrEmpty(elements[i].id) && !elements[i].IsChildStroke)
                {
                    ids.Add(elements[i].id);
                }
            }
            BeginHistoryGroup();
            try
            {
                for (int i = 0; i < ids.Count; i++) Push(ScratchpadDataKey.Remove, ids[i]);
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        /// <summary>
        /// LeavePage commits pending edits on the current page before the switch, which is itself a
        /// networked ActivePage change carrying the index in I.
        /// </summary>
        public void GoToPage(int index)
        {
            EnsurePages();
            if (!LocalAuthoring || index < 0 || index >= _pages.Count || index == _activePageIndex)
            {
                return;
            }
            LeavePage();
            Push(ScratchpadDataKey.ActivePage, "", index);
        }

        /// <summary>
        /// The new page is appended and activated. The create and the switch share one history
        /// group, so one undo reverses both.
        /// </summary>
        public void AddPage()
        {
            if (!LocalAuthoring || !CanAddPage) return;
            LeavePage();
            EnsurePages();
            string id = Guid.NewGuid().ToString("N");
            int index = _pages.Count;
            BeginHistoryGroup();
            try
            {
                // The new page's id travels both as the change id and as its page id.
                Push(ScratchpadDataKey.PageCreate, id, index, pageId: id);
                Push(ScratchpadDataKey.ActivePage, "", index);
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        /// <summary>
        /// Adds a copy of the active page at the end and switches to it. Elements get fresh ids
        /// with parent and member links remapped, strokes are sent as payloads, and unparented
        /// stroke copies become the new page's drafts. Everything is one history group.
        /// </summary>
        public void DuplicatePage()
        {
            if (!LocalAuthoring || !CanAddPage) return;
            LeavePage();
            EnsurePages();
            var source = ActivePage;
            string id = Guid.NewGuid().ToString("N");
            int index = _pages.Count;
            var duplicate = ClonePageElements(source, out var strokes);

            BeginHistoryGroup();
            try
            {
                Push(ScratchpadDataKey.PageCreate, id, index, pageId: id);
                Push(ScratchpadDataKey.CanvasWidth, "", source.widthUnits, pageId: id);
                Push(ScratchpadDataKey.CanvasHeight, "", source.heightUnits, pageId: id);
                Push(ScratchpadDataKey.CanvasColor, "", ScratchpadGateway.PackColor(source.backgroundColor), pageId: id);
                Push(ScratchpadDataKey.CanvasBorderColor, "", ScratchpadGateway.PackColor(source.borderColor), pageId: id);
                Push(ScratchpadDataKey.CanvasAnchor, "", source.anchorIndex, pageId: id);
                Push(ScratchpadDataKey.CanvasLocked, "", source.locked ? 1 : 0, pageId: id);

                for (int i = 0; i < duplicate.Count; i++)
                {
                    // Each cloned element is emitted with its layer index i and the new page id,
                    // so the copies keep the source's stacking order.
                    foreach (var change in ScratchpadFieldCodec.EnumerateElement(duplicate[i], i, id))
                    {
                        Submit(in change, network: true);
                    }
                }
                for (int i = 0; i < strokes.Count; i++)
                {
                    var stroke = strokes[i];
                    var payload = ScratchpadStrokeCodec.Serialize(stroke);
                    if (gateway != null)
                    {
                        // Stroke geometry travels as a serialized payload. Generation 0 means this
                        // is not the end of a stream gesture, so nothing is sealed.
                        gateway.ApplyStroke(stroke.id, payload, id, 0);
                    }
                    else
                    {
                        ApplyCommittedStroke(stroke.id, payload, id, 0, record: true);
                    }
                }
                // Only stroke copies without a parent are listed as drafts, matching how draft
                // strokes sit on the source page.
                if (source.draftStrokeIds.Count > 0)
                {
                    var drafts = new List<string>();
                    for (int i = 0; i < duplicate.Count; i++)
                    {
                        if (duplicate[i].type == ScratchpadElementType.Stroke && string.IsNullOrEmpty(duplicate[i].parentId))
                        {
                            drafts.Add(duplicate[i].id);
                        }
                    }
                    if (drafts.Count > 0)
                    {
                        Push(ScratchpadDataKey.DraftMembers, "",
                            s: ScratchpadElementData.JoinMembers(drafts), pageId: id);
                    }
                }
                Push(ScratchpadDataKey.ActivePage, "", index);
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        /// <summary>
        /// Refused on a locked page and when only one page is left; ApplyPageDelete refuses that
        /// case as well.
        /// </summary>
        public void DeletePage()
        {
            EnsurePages();
            if (!LocalAuthoring || LockAllActive || _pages.Count <= 1) return;
            LeavePage();
            Push(ScratchpadDataKey.PageDelete, ActivePageId);
        }

        /// <summary>
        /// Commits pointer and color gestures, finishes any draw, clears the selection and closes
        /// toolbar panels, so no edit is left pending on the page being left.
        /// </summary>
        private void LeavePage()
        {
            EndPointerGesture();
            EndColorGesture();
            if (_drawMode || _draftStrokeIds.Count > 0) FinalizeDraw();
            Deselect();
            if (toolbar) toolbar.CloseFloatingPanels();
        }

        /// <summary>
        /// Deep-copies each element through a JSON round trip. A first pass builds the old→new id
        /// map for the whole page, so parent and member links can be rewritten even when they point
        /// to elements later in the list. Links to ids not on the page keep their old values.
        /// </summary>
        private static List<ScratchpadElementData> ClonePageElements(ScratchpadPageData source, out List<ScratchpadElementData> strokes)
        {
            var clones = new List<ScratchpadElementData>();
            strokes = new List<ScratchpadElementData>();
            if (source?.elements == null) return clones;

            var remap = new Dictionary<string, string>();
            for (int i = 0; i < source.elements.Count; i++)
            {
                var data = source.elements[i];
                if (data != null && !string.IsNullOrEmpty(data.id))
                    remap[data.id] = Guid.NewGuid().ToString("N");
            }
            for (int i = 0; i < source.elements.Count; i++)
            {
                var data = source.elements[i];
                if (data == null || string.IsNullOrEmpty(data.id) ||
                    !remap.TryGetValue(data.id, out string nextId))
                    continue;

                var copy = JsonUtility.FromJson<ScratchpadElementData>(JsonUtility.ToJson(data));
                copy.id = nextId;
                if (!string.IsNullOrEmpty(copy.parentId) && remap.TryGetValue(copy.parentId, out string nextParent))
                    copy.parentId = nextParent;
                if (copy.memberStrokeIds != null)
                {
                    for (int j = 0; j < copy.memberStrokeIds.Count; j++)
                    {
                        if (remap.TryGetValue(copy.memberStrokeIds[j], out string member))
                            copy.memberStrokeIds[j] = member;
                    }
                }
                clones.Add(copy);
                if (copy.type == ScratchpadElementType.Stroke)
                    strokes.Add(copy);
            }
            return clones;
        }

        public void SetSelectedText(string text)
        {
            SetElementText(_selectedId, text);
        }

        /// <summary>
        /// Only text elements accept text; other ids are ignored.
        /// </summary>
        public void SetElementText(string id, string text)
        {
            var data = Get(id);
            if (data == null || data.type != ScratchpadElementType.Text) return;
            Push(ScratchpadDataKey.Text, id, s: text);
        }

        public void ToggleSelectedImageFlipHorizontal()
        {
            ToggleSelectedImageFlag(ScratchpadDataKey.FlipHorizontal, data => data.flipHorizontal);
        }

        public void ToggleSelectedImageFlipVertical()
        {
            ToggleSelectedImageFlag(ScratchpadDataKey.FlipVertical, data => data.flipVertical);
        }

        public void ToggleSelectedBold()
        {
            ToggleSelectedTextFlag(ScratchpadDataKey.Bold, data => data.bold);
        }

        public void ToggleSelectedItalicize()
        {
            ToggleSelectedTextFlag(ScratchpadDataKey.Italic, data => data.italicize);
        }

        public void ToggleSelectedUnderline()
        {
            ToggleSelectedTextFlag(ScratchpadDataKey.Underline, data => data.underline);
        }

        public void ToggleSelectedStrikethrough()
        {
            ToggleSelectedTextFlag(ScratchpadDataKey.Strikethrough, data => data.strikethrough);
        }

        public void SetSelectedHorizontalAlignment(ScratchpadTextAlignH align)
        {
            PushSelectedText(ScratchpadDataKey.AlignH, (int)align);
        }

        public void SetSelectedVerticalAlignment(ScratchpadTextAlignV align)
        {
            PushSelectedText(ScratchpadDataKey.AlignV, (int)align);
        }

        /// <summary>
        /// The font size is kept within 2..36, so GrowFont at 36 stays at 36.
        /// </summary>
        public void NudgeSelectedFontSize(float delta)
        {
            if (!TrySelectedText(out var data)) return;
            Push(ScratchpadDataKey.FontSize, data.id, a: Mathf.Clamp(data.fontSize + delta, 2f, 36f));
        }

        /// <summary>
        /// In draw mode, element targets set the brush color. Otherwise the color is committed to
        /// the selection. If a color gesture is running, the commit carries its generation, so
        /// peers seal and drop late stream frames.
        /// </summary>
        public void ApplyColor(Color color, ScratchpadColorTarget target)
        {
            if (TrySetBrushColor(color, target, true)) return;
            ApplyColorValue(color, target, _selectedId, false);
        }

        /// <summary>
        /// Applies the color locally only, without network or history, and starts a color gesture
        /// on the first call. That captures the value from before the drag and streams the
        /// intermediate colors to peers until EndColorGesture commits.
        /// </summary>
        public void PreviewColor(Color color, ScratchpadColorTarget target)
        {
            if (TrySetBrushColor(color, target, false)) return;
            if (!_streamGestureIsColor)
            {
                BeginColorGesture(target);
            }
            ApplyColorValue(color, target, _colorGestureId, true);
        }

        /// <summary>
        /// Returns true when the color was taken as the brush color, meaning the caller must not
        /// also apply it to an element.
        /// </summary>
        private bool TrySetBrushColor(Color color, ScratchpadColorTarget target, bool refreshChrome)
        {
            if (!_drawMode || IsCanvasColorTarget(target)) return false;
            _brushColor = color;
            if (refreshChrome) RefreshChrome();
            return true;
        }

        private bool TrySelectedText(out ScratchpadElementData data)
        {
            data = Selected;
            return data != null && data.type == ScratchpadElementType.Text;
        }

        /// <summary>
        /// Only images and drawings can be flipped. The pushed value is the inverse of the current
        /// flag, as 0 or 1.
        /// </summary>
        private void ToggleSelectedImageFlag(ScratchpadDataKey key, Func<ScratchpadElementData, bool> current)
        {
            var data = Selected;
            if (data == null || (data.type != ScratchpadElementType.Image &&
                data.type != ScratchpadElementType.Drawing)) return;
            Push(key, data.id, current(data) ? 0 : 1);
        }

        private void ToggleSelectedTextFlag(ScratchpadDataKey key, Func<ScratchpadElementData, bool> current)
        {
            if (!TrySelectedText(out var data)) return;
            Push(key, data.id, current(data) ? 0 : 1);
        }

        private void PushSelectedText(ScratchpadDataKey key, int i = 0, float a = 0f)
        {
            if (!TrySelectedText(out var data)) return;
            Push(key, data.id, i, a);
        }

        /// <summary>
        /// Canvas targets use the empty id; element targets use the current selection. If the
        /// target cannot take a color, no gesture starts. A second call while a color gesture is
        /// running does nothing.
        /// </summary>
        public void BeginColorGesture(ScratchpadColorTarget target)
        {
            if (_streamGestureIsColor && _streamGestureActive)
                return;
            _colorGestureId = IsCanvasColorTarget(target) ? string.Empty : _selectedId;
            if (!TryColorKey(target, _colorGestureId, out var key, out var elementId))
                return;
            _colorGestureId = elementId;
            BeginStreamGesture(elementId, true, key);
        }

        /// <summary>
        /// Commits the current values of the streamed color keys as one history group. Because
        /// their before-values were captured at gesture start, undo goes back to the color from
        /// before the drag.
        /// </summary>
        public void EndColorGesture()
        {
            if (_streamGestureIsColor)
                CommitKeys(_streamGestureId, _streamGestureKeys);
            ClearStreamGesture();
            _colorGestureId = null;
        }

        /// <summary>
        /// local=true applies without network or history (preview). Otherwise the change goes out
        /// and is recorded, tagged with the running color gesture's generation if there is one.
        /// </summary>
        private void ApplyColorValue(Color color, ScratchpadColorTarget target, string id, bool local)
        {
            if (!TryColorKey(target, id, out var key, out string elementId)) return;
            var change = new ScratchpadChange(key, elementId, ScratchpadGateway.PackColor(color), 0f, 0f, "", ActivePageId);
            if (local)
            {
                Submit(in change, network: false);
                return;
            }
            Submit(in change, network: true, generation: _streamGestureIsColor ? _gestureGeneration : 0);
        }

        /// <summary>
        /// Canvas targets map to the canvas color keys with no element id. A shape takes
        /// StrokeColor for the Stroke target and FillColor for any other target; other colorable
        /// types use Color. On failure the key is only a filler for the out parameter.
        /// </summary>
        private bool TryColorKey(ScratchpadColorTarget target, string id, out ScratchpadDataKey key, out string elementId)
        {
            if (target == ScratchpadColorTarget.Canvas)
            {
                key = ScratchpadDataKey.CanvasColor;
                elementId = string.Empty;
                return true;
            }
            if (target == ScratchpadColorTarget.CanvasBorder)
            {
                key = ScratchpadDataKey.CanvasBorderColor;
                elementId = string.Empty;
                return true;
            }
            var data = Get(id);
            if (data == null || !SupportsElementColor(data.type))
            {
                key = ScratchpadDataKey.CanvasWidth;
                elementId = id;
                return false;
            }
            elementId = data.id;
            key = data.type == ScratchpadElementType.Shape
                ? target == ScratchpadColorTarget.Stroke
                    ? ScratchpadDataKey.StrokeColor
                    : ScratchpadDataKey.FillColor
                : ScratchpadDataKey.Color;
            return true;
        }

        private static bool IsCanvasColorTarget(ScratchpadColorTarget target)
        {
            return target == ScratchpadColorTarget.Canvas || target == ScratchpadColorTarget.CanvasBorder;
        }

        /// <summary>
        /// Drawings have no color field of their own; their color lives in the member strokes.
        /// </summary>
        private static bool SupportsElementColor(ScratchpadElementType type)
        {
            return type != ScratchpadElementType.Drawing;
        }

        /// <summary>
        /// Before locking, pending gestures and any draw are completed and the selection is
        /// dropped, because a locked page refuses those edits afterwards. Unlocking just pushes the
        /// flag.
        /// </summary>
        public void ToggleLockAll()
        {
            if (!LocalAuthoring) return;
            bool locking = !LockAllActive;
            if (locking)
            {
                EndPointerGesture();
                EndColorGesture();
                if (_drawMode) FinalizeDraw();
                Deselect();
                if (toolbar) toolbar.CloseFloatingPanels();
            }
            Push(ScratchpadDataKey.CanvasLocked, "", locking ? 1 : 0);
        }

        public void ToggleSelectedLock()
        {
            var data = Selected;
            if (data == null) return;
            Push(ScratchpadDataKey.Locked, data.id, data.locked ? 0 : 1);
        }

        /// <summary>
        /// The whole duplicate is one history group, and the early return for drawings still ends
        /// the group through finally. The copy starts unlocked, is moved by DuplicateNudge, is
        /// clamped to the sheet and is placed one layer above the source.
        /// </summary>
        public void DuplicateSelected()
        {
            var source = Selected;
            if (source == null) return;
            BeginHistoryGroup();
            try
            {
                if (source.type == ScratchpadElementType.Drawing)
                {
                    DuplicateDrawing(source);
                    return;
                }

                var copy = CloneElement(source);
                copy.locked = false;
                Vector2 nudge = DuplicateNudge;
                if (copy.type == ScratchpadElementType.Line)
                {
                    copy.lineStart += nudge;
                    copy.lineEnd += nudge;
                    ClampLineOnSheet(ref copy.lineStart, ref copy.lineEnd, copy.thickness);
                }
                else
                {
                    copy.position = ClampOnSheet(copy.position + nudge, copy.size, copy.rotation);
                }
                int layer = IndexOf(source.id) + 1;
                EmitElement(copy, layer);
                Select(copy.id);
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        /// <summary>
        /// SyncDrawingHierarchy first pulls the member view positions into the data. Each member is
        /// then committed as a new stroke at its sheet position plus the nudge. The new drawing is
        /// emitted with the source's size, rotation, authored size and flips, so the strokes are
        /// placed back into drawing space when they become members.
        /// </summary>
        private void DuplicateDrawing(ScratchpadElementData source)
        {
            SyncDrawingHierarchy(source);
            Vector2 nudge = DuplicateNudge;
            var memberIds = new List<string>();
            int layer = IndexOf(source.id) + 1;
            for (int i = 0; i < source.memberStrokeIds.Count; i++)
            {
                var member = Get(source.memberStrokeIds[i]);
                if (member == null || member.type != ScratchpadElementType.Stroke)
                    continue;
                string strokeId = Guid.NewGuid().ToString("N");
                Vector2 origin = DrawingLocalToSheet(member.position, source) + nudge;
                CommitStroke(strokeId, origin, member.thickness, member.color, member.relativePoints);
                memberIds.Add(strokeId);
            }
            string drawingId = EmitDrawing(
                source.position + nudge, source.size, source.rotation, memberIds, layer,
                source.authoredSize, source.flipHorizontal, source.flipVertical);
            Select(drawingId);
        }

        public void SendForward()
        {
            MoveSelected(1);
        }

        public void SendBackward()
        {
            MoveSelected(-1);
        }

        /// <summary>
        /// The last index is the top of the stacking order.
        /// </summary>
        public void SendToFront()
        {
            MoveSelectedTo(elements.Count - 1);
        }

        /// <summary>
        /// Moves the element to the first non-null slot, the bottom of the stacking order.
        /// </summary>
        public void SendToBack()
        {
            MoveSelectedTo(FirstSelectableIndex());
        }

        /// <summary>
        /// Shapes change their outline width within 0..30 (0 means no outline); lines change
        /// thickness within 2..30; other types are ignored.
        /// </summary>
        public void NudgeSelectedStroke(float delta)
        {
            var data = Selected;
            if (data == null) return;
            if (data.type == ScratchpadElementType.Shape)
            {
                Push(ScratchpadDataKey.StrokeWidth, data.id,
                    a: Mathf.Clamp(data.strokeWidth + delta, 0f, 30f));
            }
            else if (data.type == ScratchpadElementType.Line)
            {
                Push(ScratchpadDataKey.Thickness, data.id,
                    a: Mathf.Clamp(data.thickness + delta, 2f, 30f));
            }
        }

        /// <summary>
        /// A click on an empty spot samples a color when the eyedropper is on, is ignored in draw
        /// mode, and otherwise clears the selection.
        /// </summary>
        public void HandleSheetClick(Vector2 local)
        {
            if (!LocalAuthoring) return;
            if (TryEyedropperAt(local)) return;
            if (_drawMode) return;
            Select(null);
        }

        public bool TryEyedropper(PointerEventData eventData)
        {
            if (!EyedropperActive) return false;
            if (!TrySheetLocalPoint(eventData, out var local)) return false;
            return TryEyedropperAt(local);
        }

        /// <summary>
        /// Marks a hover as in progress and remembers the pointer id, which Update uses to choose
        /// the centre-of-screen path. A point outside the sheet clears the shown color but keeps
        /// the hover flag set.
        /// </summary>
        public void PreviewEyedropper(PointerEventData eventData)
        {
            if (!EyedropperActive || !LocalAuthoring || toolbar == null)
            {
                ClearEyedropperPreview();
                return;
            }
            _eyedropperHovering = true;
            _eyedropperPointerId = eventData?.pointerId ?? -1;
            if (!TrySheetLocalPoint(eventData, out var local) || !ContainsSheetPoint(local))
            {
                toolbar.ClearEyedropperPreview();
                return;
            }
            toolbar.PreviewEyedropperColor(SampleCanvasColor(local));
        }

        public void ClearEyedropperPreview()
        {
            _eyedropperHovering = false;
            if (toolbar) toolbar.ClearEyedropperPreview();
        }

        /// <summary>
        /// Locked elements and locked pages refuse the move. A line commits both endpoints and
        /// other elements commit their position when the gesture ends.
        /// </summary>
        public void BeginMove(string id, PointerEventData eventData)
        {
            var data = Get(id);
            if (data == null || data.locked || LockAllActive) return;
            if (!TrySheetLocalPoint(eventData, out var local)) return;
            BeginPointerGesture(id, data.type == ScratchpadElementType.Line
                ? new[] { ScratchpadDataKey.LineStart, ScratchpadDataKey.LineEnd }
                : new[] { ScratchpadDataKey.Position });
            _moveGrabOffset = CurrentCenter(data) - local;
        }

        /// <summary>
        /// Streams the new position locally each event. Snapping runs before clamping, so staying
        /// on the sheet wins over a snap. A line keeps its shape by moving both endpoints by the
        /// same delta between the target and its current centre.
        /// </summary>
        public void ContinueMove(PointerEventData eventData)
        {
            var data = Get(_gestureId);
            if (data == null) return;
            if (!TrySheetLocalPoint(eventData, out var local)) return;

            Vector2 target = local + _moveGrabOffset;
            if (data.type == ScratchpadElementType.Line)
            {
                Vector2 delta = target - CurrentCenter(data);
                Vector2 start = data.lineStart + delta;
                Vector2 end = data.lineEnd + delta;
                ScratchpadSnapResult snap;
                if (SnapAlign)
                {
                    snap = ScratchpadAlignSnap.SnapLineMove(ref start, ref end, _sheetSize);
                    ShowSnapGuides(snap);
                }
                else
                {
                    HideSnapGuides();
                }
                ClampLineOnSheet(ref start, ref end, data.thickness);
                PushLocalLine(data.id, start, end);
            }
            else
            {
                Vector2 next = target;
                if (SnapAlign)
                {
                    var snap = ScratchpadAlignSnap.SnapMove(next, data.size, data.rotation, _sheetSize);
                    next = snap.Position;
                    ShowSnapGuides(snap);
                }
                else
                {
                    HideSnapGuides();
                }
                next = ClampOnSheet(next, data.size, data.rotation);
                PushLocal(ScratchpadDataKey.Position, data.id, a: next.x, b: next.y);
            }
        }

        /// <summary>
        /// Works on the selected element. The start box, rotation and grip state are captured here,
        /// and the size and position commit together when the gesture ends (lines commit their
        /// endpoints).
        /// </summary>
        public void BeginResize(ScratchpadResizeHandle.HandleType handleType, int handleIndex, PointerEventData eventData)
        {
            var data = Selected;
            if (data == null || data.locked || LockAllActive) return;
            if (!TrySheetLocalPoint(eventData, out var local)) return;
            BeginPointerGesture(data.id, data.type == ScratchpadElementType.Line
                ? new[] { ScratchpadDataKey.LineStart, ScratchpadDataKey.LineEnd }
                : new[] { ScratchpadDataKey.Size, ScratchpadDataKey.Position });

            _resizeHandleType = handleType;
            _resizeHandle = handleIndex;
            _resizeStartPointer = local;
            _resizeStartRotation = data.rotation;
            _resizeFromCenter = ScratchpadPointerUtil.IsGripHeld(eventData);
            _resizePointer = eventData;
            CaptureResizeGeometry(data);
        }

        /// <summary>
        /// The pointer is taken into the element's unrotated frame at the start of the resize, and
        /// the box is rebuilt as min/max around the old centre. For example, a 200×100 box at (0,0)
        /// with the right edge (handle 1) dragged to x=150 gets max.x=150, min.x=-100, so size
        /// 250×100 and centre (25,0).
        /// </summary>
        public void ContinueResize(PointerEventData eventData)
        {
            var data = Get(_gestureId);
            if (data == null || _resizeHandle < 0) return;
            if (!TrySheetLocalPoint(eventData, out var local)) return;

            _resizePointer = eventData;
            bool fromCenter = ScratchpadPointerUtil.IsGripHeld(eventData);
            _resizeFromCenter = fromCenter;

            if (data.type == ScratchpadElementType.Line)
            {
                ContinueLineResize(data, local, fromCenter);
                return;
            }

            // Undoing the start rotation lets edges and corners be handled as axis-aligned,
            // whatever the element's rotation.
            Vector2 pointerLocal = ScratchpadPointerUtil.Rotate(local - _resizeStartPos, -_resizeStartRotation);
            Vector2 min = -_resizeStartSize * 0.5f;
            Vector2 max = _resizeStartSize * 0.5f;
            bool freeMinX = false;
            bool freeMaxX = false;
            bool freeMinY = false;
            bool freeMaxY = false;

            if (_resizeHandleType == ScratchpadResizeHandle.HandleType.EDGE)
            {
                ApplyEdgeResize(pointerLocal, fromCenter, ref min, ref max,
                    ref freeMinX, ref freeMaxX, ref freeMinY, ref freeMaxY);
            }
            else
            {
                ApplyAspectCornerResize(pointerLocal, fromCenter, ref min, ref max,
                    ref freeMinX, ref freeMaxX, ref freeMinY, ref freeMaxY);
            }

            // The minimum size is applied before snapping so snap targets never see a box smaller
            // than 24 px.
            EnforceMinSize(ref min, ref max, fromCenter);

            ScratchpadSnapResult snap;
            if (SnapAlign)
            {
                if (_resizeHandleType == ScratchpadResizeHandle.HandleType.CORNER)
                {
                    snap = ScratchpadAlignSnap.SnapResizeUniform(_resizeStartPos, _resizeStartRotation,
                        CornerResizePivot(fromCenter), ref min, ref max, _sheetSize);
                }
                else
                {
                    snap = ScratchpadAlignSnap.SnapResize(_resizeStartPos, _resizeStartRotation,
                        ref min, ref max,
                        freeMinX, freeMaxX, freeMinY, freeMaxY, _sheetSize);
                }
                ShowSnapGuides(snap);
            }
            else
            {
                HideSnapGuides();
            }

            // Snapping may move only one side, so a centre resize is made symmetric again
            // afterwards; otherwise the minimum size is applied a second time.
            if (fromCenter)
                MirrorAboutCenter(ref min, ref max, freeMinX, freeMaxX, freeMinY, freeMaxY);
            else
                EnforceMinSize(ref min, ref max, false);

            Vector2 newSize = max - min;
            Vector2 centerLocal = (min + max) * 0.5f;
            // The new local centre is rotated back into sheet space and clamped using the new
            // size.
            Vector2 newCenter = ClampOnSheet(
                _resizeStartPos + ScratchpadPointerUtil.Rotate(centerLocal, _resizeStartRotation),
                newSize, _resizeStartRotation);

            PushLocal(ScratchpadDataKey.Size, data.id, a: newSize.x, b: newSize.y);
            PushLocal(ScratchpadDataKey.Position, data.id, a: newCenter.x, b: newCenter.y);
        }

        /// <summary>
        /// Lines rotate their endpoints around their midpoint and commit both endpoints; other
        /// elements commit rotation and position.
        /// </summary>
        public void BeginRotate(PointerEventData eventData)
        {
            var data = Selected;
            if (data == null || data.locked || LockAllActive) return;
            if (!TrySheetLocalPoint(eventData, out var local)) return;
            BeginPointerGesture(data.id, data.type == ScratchpadElementType.Line
                ? new[] { ScratchpadDataKey.LineStart, ScratchpadDataKey.LineEnd }
                : new[] { ScratchpadDataKey.Rotation, ScratchpadDataKey.Position });
            _rotating = true;
            _rotateCenter = CurrentCenter(data);
            _rotateStartPointerAngle = ScratchpadPointerUtil.AngleTo(_rotateCenter, local);
            _rotateStartRotation = data.rotation;
            _rotateStartLineA = data.lineStart;
            _rotateStartLineB = data.lineEnd;
        }

        /// <summary>
        /// Mathf.DeltaAngle gives the shortest signed angle in -180..180, so a pointer crossing the
        /// ±180° line does not make the element jump a full turn.
        /// </summary>
        public void ContinueRotate(PointerEventData eventData)
        {
            var data = Get(_gestureId);
            if (data == null || !_rotating) return;
            if (!TrySheetLocalPoint(eventData, out var local)) return;
            float delta = Mathf.DeltaAngle(_rotateStartPointerAngle,
                ScratchpadPointerUtil.AngleTo(_rotateCenter, local));
            // Snapping works on the absolute angle: the line's start direction, or the element's
            // start rotation.
            if (SnapAlign)
            {
                float start = data.type == ScratchpadElementType.Line
                    ? ScratchpadPointerUtil.AngleTo(_rotateStartLineA, _rotateStartLineB)
                    : _rotateStartRotation;
                delta = ScratchpadAlignSnap.SnapAngleDelta(start, delta);
            }

            if (data.type == ScratchpadElementType.Line)
            {
                Vector2 start = ScratchpadPointerUtil.RotateAround(_rotateStartLineA, _rotateCenter, delta);
                Vector2 end = ScratchpadPointerUtil.RotateAround(_rotateStartLineB, _rotateCenter, delta);
                ClampLineOnSheet(ref start, ref end, data.thickness);
                PushLocalLine(data.id, start, end);
                HideSnapGuides();
                return;
            }

            float rotation = _rotateStartRotation + delta;
            // The centre is clamped again from the original pivot each frame, because rotated
            // bounds can stick out of the sheet.
            Vector2 center = ClampOnSheet(_rotateCenter, data.size, rotation);
            PushLocal(ScratchpadDataKey.Rotation, data.id, a: rotation);
            PushLocal(ScratchpadDataKey.Position, data.id, a: center.x, b: center.y);
            HideSnapGuides();
        }

        /// <summary>
        /// Commits the pointer gesture's keys and resets all move, resize and rotate state. A
        /// running color gesture's stream is left alone. With no gesture running, only the guides
        /// are hidden, because CommitKeys returns on null keys.
        /// </summary>
        public void EndPointerGesture()
        {
            HideSnapGuides();
            CommitKeys(_pointerCommitId, _pointerCommitKeys);
            _pointerCommitId = null;
            _pointerCommitKeys = null;
            if (!_streamGestureIsColor)
                ClearStreamGesture();
            _gestureId = null;
            _resizeHandle = -1;
            _resizeFromCenter = false;
            _resizePointer = null;
            _rotating = false;
        }

        /// <summary>
        /// Destroys every view and recreates one per element of the active page, then restores the
        /// drawing and stroke parenting.
        /// </summary>
        public void RebuildViews()
        {
            foreach (var view in _views.Values)
            {
                if (view == null) continue;
                if (Application.isPlaying) Destroy(view.gameObject);
                else DestroyImmediate(view.gameObject);
            }
            _views.Clear();

            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null) CreateView(elements[i]);
            }
            RefreshDrawingParents();
        }

        public void ReceiveData(int key, string id, int i, float a, float b, string s)
        {
            ReceiveData(key, id, i, a, b, s, true);
        }

        public void ReceiveData(int key, string id, int i, float a, float b, string s, bool refreshChrome)
        {
            ReceiveData(key, id, i, a, b, s, string.Empty, refreshChrome);
        }

        /// <summary>
        /// Stops smoothing for this field first, so an interpolation still running cannot overwrite
        /// the value just received.
        /// </summary>
        public void ReceiveData(int key, string id, int i, float a, float b, string s, string pageId, bool refreshChrome)
        {
            _streamSmoother.StopField(id, (ScratchpadDataKey)key);
            ScratchpadFieldCodec.Apply(this, new ScratchpadChange((ScratchpadDataKey)key, id, i, a, b, s, pageId), refreshChrome);
        }

        /// <summary>
        /// Drawing member positions are pulled from the views first, so the snapshot matches what
        /// is on screen.
        /// </summary>
        public void CollectFullState(List<ScratchpadChange> into)
        {
            if (into == null) return;
            EnsurePages();
            SyncDrawingHierarchy();
            for (int p = 0; p < _pages.Count; p++)
            {
                // Only the active page gets the live draft stroke.
                CollectPage(_pages[p], p == Mathf.Clamp(_activePageIndex, 0, _pages.Count - 1), into);
            }
        }

        /// <summary>
        /// Emits the page's canvas fields, then every element in layer order, then the live stroke
        /// if one is in progress, and finally the draft list if it is not empty.
        /// </summary>
        private void CollectPage(ScratchpadPageData page, bool includeLiveDraft, List<ScratchpadChange> into)
        {
            if (page == null) return;
            string pageId = page.id ?? string.Empty;
            into.Add(new ScratchpadChange(ScratchpadDataKey.CanvasWidth, string.Empty, page.widthUnits, 0f, 0f, "", pageId));
            into.Add(new ScratchpadChange(ScratchpadDataKey.CanvasHeight, string.Empty, page.heightUnits, 0f, 0f, "", pageId));
            into.Add(new ScratchpadChange(ScratchpadDataKey.CanvasColor, string.Empty, ScratchpadGateway.PackColor(page.backgroundColor), 0f, 0f, "", pageId));
            into.Add(new ScratchpadChange(ScratchpadDataKey.CanvasBorderColor, string.Empty, ScratchpadGateway.PackColor(page.borderColor), 0f, 0f, "", pageId));
            into.Add(new ScratchpadChange(ScratchpadDataKey.CanvasAnchor, string.Empty, page.anchorIndex, 0f, 0f, "", pageId));
            into.Add(new ScratchpadChange(ScratchpadDataKey.CanvasLocked, string.Empty, page.locked ? 1 : 0, 0f, 0f, "", pageId));
            var members = page.elements;
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i] == null) continue;
                foreach (var change in ScratchpadFieldCodec.EnumerateElement(members[i], i, pageId))
                {
                    into.Add(change);
                }
            }
            // The live stroke is included only while it is not yet a committed element, so the
            // same stroke is never emitted twice.
            ScratchpadElementData liveDraft = includeLiveDraft ? CaptureLiveDraftStroke() : null;
            if (liveDraft != null)
            {
                foreach (var change in ScratchpadFieldCodec.EnumerateElement(liveDraft, -1, pageId))
                {
                    into.Add(change);
                }
            }
            var memberIds = new List<string>();
            var draftIds = page.draftStrokeIds;
            for (int i = 0; i < draftIds.Count; i++)
            {
                string id = draftIds[i];
                if (!string.IsNullOrEmpty(id) && !memberIds.Contains(id)) memberIds.Add(id);
            }
            // The live stroke's id is added to the draft list, matching how it will be listed once
            // committed.
            if (liveDraft != null && !memberIds.Contains(liveDraft.id)) memberIds.Add(liveDraft.id);
            if (memberIds.Count > 0)
            {
                into.Add(new ScratchpadChange(ScratchpadDataKey.DraftMembers, string.Empty, 0, 0f, 0f,
                    ScratchpadElementData.JoinMembers(memberIds), pageId));
            }
        }

        /// <summary>
        /// Fills three parallel lists, so entry i of each belongs to the same stroke. The live
        /// stroke is added last and only if its id is not already listed.
        /// </summary>
        public void CollectStrokePayloads(List<string> ids, List<string> pageIds, List<byte[]> payloads)
        {
            if (ids == null || pageIds == null || payloads == null) return;
            EnsurePages();
            SyncDrawingHierarchy();
            for (int p = 0; p < _pages.Count; p++)
            {
                var page = _pages[p];
                var members = page?.elements;
                if (members == null) continue;
                for (int i = 0; i < members.Count; i++)
                {
                    var data = members[i];
                    if (data == null || data.type != ScratchpadElementType.Stroke) continue;
                    ids.Add(data.id);
                    pageIds.Add(page.id ?? string.Empty);
                    payloads.Add(ScratchpadStrokeCodec.Serialize(data));
                }
            }
            var liveDraft = CaptureLiveDraftStroke();
            if (liveDraft != null && !ids.Contains(liveDraft.id))
            {
                ids.Add(liveDraft.id);
                pageIds.Add(ActivePageId);
                payloads.Add(ScratchpadStrokeCodec.Serialize(liveDraft));
            }
        }

        /// <summary>
        /// Replaces all pages with copies of the given pages' canvas fields only. Elements and
        /// drafts are not copied, so the new pages start empty. Entries without an id are skipped,
        /// and if none remain a default page is created. All gesture, stream and history-before
        /// state is reset first.
        /// </summary>
        public void InstallPages(IReadOnlyList<ScratchpadPageData> pages, int activeIndex = 0)
        {
            Deselect();
            _gestureId = null;
            _pointerCommitId = null;
            _pointerCommitKeys = null;
            CancelLiveStroke();
            ClearStreamGesture();
            _streamSmoother.Clear();
            _drawMode = false;
            _committedStreamGeneration = 0;
            _gestureGeneration = 0;
            ClearHistoryBefores();
            _rotating = false;
            _resizeHandle = -1;
            _resizeFromCenter = false;
            _resizePointer = null;
            foreach (var view in _views.Values)
            {
                if (view == null) continue;
                if (Application.isPlaying) Destroy(view.gameObject);
                else DestroyImmediate(view.gameObject);
            }
            _views.Clear();
            _pages.Clear();
            if (pages != null)
            {
                for (int p = 0; p < pages.Count; p++)
                {
                    var source = pages[p];
                    if (source == null || string.IsNullOrEmpty(source.id)) continue;
                    _pages.Add(new ScratchpadPageData
                    {
                        id = source.id,
                        idShared = true,
                        widthUnits = source.widthUnits,
                        heightUnits = source.heightUnits,
                        anchorIndex = Mathf.Clamp(source.anchorIndex, 0, 8),
                        backgroundColor = source.backgroundColor,
                        borderColor = source.borderColor,
                        locked = source.locked
                    });
                }
            }
            EnsurePages();
            _activePageIndex = Mathf.Clamp(activeIndex, 0, _pages.Count - 1);
            ApplyActivePageVisuals();
        }

        /// <summary>
        /// Empties the active page: cancels every gesture, clears drafts and stream state, and
        /// destroys all its views. Other pages are untouched and no change is sent or recorded.
        /// </summary>
        public void ClearContents()
        {
            Deselect();
            _gestureId = null;
            _pointerCommitId = null;
            _pointerCommitKeys = null;
            CancelLiveStroke();
            ClearStreamGesture();
            _streamSmoother.Clear();
            _draftStrokeIds.Clear();
            _drawMode = false;
            _committedStreamGeneration = 0;
            _gestureGeneration = 0;
            ClearHistoryBefores();
            _rotating = false;
            _resizeHandle = -1;
            _resizeFromCenter = false;
            _resizePointer = null;
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                var data = elements[i];
                if (data != null && !string.IsNullOrEmpty(data.id)) DestroyView(data.id);
            }
            elements.Clear();
            MaybeRefreshChrome();
        }

        public void BeginBulkLoad()
        {
            _bulkLoad = true;
        }

        /// <summary>
        /// Field changes received during the load skipped their view refreshes, so every view is
        /// refreshed once here.
        /// </summary>
        public void EndBulkLoad()
        {
            _bulkLoad = false;
            foreach (var view in _views.Values)
            {
                if (view) view.Refresh();
            }
            RefreshChrome();
        }

        /// <summary>
        /// Networked change; an omitted page id means the active page.
        /// </summary>
        private void Push(ScratchpadDataKey key, string id = "",
            int i = 0, float a = 0f, float b = 0f, string s = "", string pageId = null)
        {
            var change = new ScratchpadChange(key, id, i, a, b, s, pageId ?? ActivePageId);
            Submit(in change, network: true);
        }

        /// <summary>
        /// Local-only change: Submit passes network=false, which also makes ApplyCommittedData skip
        /// recording, so these intermediate gesture values never reach history.
        /// </summary>
        private void PushLocal(ScratchpadDataKey key, string id = "", int i = 0, float a = 0f, float b = 0f, string s = "")
        {
            var change = new ScratchpadChange(key, id, i, a, b, s, ActivePageId);
            Submit(in change, network: false);
        }

        private void PushLocalLine(string id, Vector2 start, Vector2 end)
        {
            PushLocal(ScratchpadDataKey.LineStart, id, a: start.x, b: start.y);
            PushLocal(ScratchpadDataKey.LineEnd, id, a: end.x, b: end.y);
        }

        /// <summary>
        /// Serializes the stroke and sends it through the gateway, or applies and records it
        /// locally when there is no gateway.
        /// </summary>
        private void CommitStroke(string id, Vector2 origin, float width, Color color, IReadOnlyList<Vector2> points, int generation = 0)
        {
            var payload = ScratchpadStrokeCodec.Serialize(origin, width, ScratchpadGateway.PackColor(color), points);
            if (gateway != null)
            {
                gateway.ApplyStroke(id, payload, ActivePageId, generation);
            }
            else
            {
                ApplyCommittedStroke(id, payload, ActivePageId, generation, record: true);
            }
        }

        /// <summary>
        /// Drops everything unless this client is authoring. A missing page id becomes the active
        /// page. Networked changes go to the gateway when there is one; otherwise the change is
        /// applied here, and it is recorded in history only when it is networked.
        /// </summary>
        private void Submit(in ScratchpadChange change, bool network, int generation = 0)
        {
            if (!LocalAuthoring) return;
            var change2 = string.IsNullOrEmpty(change.PageId) ? change.WithPage(ActivePageId) : change;
            if (network && gateway != null)
            {
                gateway.ApplyData(in change2, generation);
                return;
            }
            ApplyCommittedData((int)change2.Key, change2.Id, change2.I, change2.A, change2.B, change2.S,
                change2.PageId, generation, network);
        }

        /// <summary>
        /// History is recorded only when asked, outside bulk loads and outside replays. A canvas
        /// size change on the active page is recorded with the element moves it causes. A positive
        /// generation is sealed afterwards, so older stream frames are dropped.
        /// </summary>
        public void ApplyCommittedData(int key, string id, int i, float a, float b, string s, string pageId,
            int generation, bool record)
        {
            bool history = record && !_bulkLoad && !ApplyingHistory;
            var after = new ScratchpadChange((ScratchpadDataKey)key, id, i, a, b, s, pageId);
            if (string.IsNullOrEmpty(after.PageId)) after = after.WithPage(ActivePageId);
            // Resizing the canvas can shift and clamp elements, so these changes go through
            // RecordCanvasMutation, which records the size change and every element move it causes
            // as one group.
            if (history && IsCanvasSizeKey(after.Key) && IsActivePage(after.PageId))
            {
                RecordCanvasMutation(in after, generation, () =>
                    ReceiveData(key, id, i, a, b, s, after.PageId, true));
                if (generation > 0)
                {
                    SealStreamGeneration(generation);
                }
                return;
            }
            if (history)
            {
                RecordCommittedData(in after, generation);
            }
            ReceiveData(key, id, i, a, b, s, after.PageId, true);
            if (generation > 0)
            {
                SealStreamGeneration(generation);
            }
        }

        /// <summary>
        /// When recording, the stroke's previous payload is kept as the undo value, or null if the
        /// stroke is new. rebuildDrafts is set for new or unparented strokes on the active page.
        /// The stroke is then applied, creating it if needed, and the generation is sealed.
        /// </summary>
        public void ApplyCommittedStroke(string id, byte[] payload, string pageId, int generation, bool record)
        {
            if (string.IsNullOrEmpty(pageId)) pageId = ActivePageId;
            if (record && !_bulkLoad && !ApplyingHistory && !string.IsNullOrEmpty(pageId))
            {
                var page = FindPage(pageId);
                var existing = page?.Find(id);
                byte[] before = existing != null && existing.type == ScratchpadElementType.Stroke
                    ? ScratchpadStrokeCodec.Serialize(existing) : null;
                bool rebuildDrafts = IsActivePage(pageId) && (existing == null || string.IsNullOrEmpty(existing.parentId));
                _history.RecordStroke(id, before, payload, rebuildDrafts, generation, pageId);
            }
            ReceiveStroke(id, payload, pageId, true);
            if (generation > 0)
            {
                SealStreamGeneration(generation);
            }
        }

        /// <summary>
        /// With a gateway, grouping is handed to the gateway; otherwise the local stack groups
        /// directly. Calls must always be paired with EndHistoryGroup, which is why every caller
        /// puts it in finally.
        /// </summary>
        private void BeginHistoryGroup()
        {
            if (gateway != null)
            {
                gateway.BeginHistoryGroup();
                return;
            }
            _history.BeginGroup();
        }

        private void EndHistoryGroup()
        {
            if (gateway != null)
            {
                gateway.EndHistoryGroup();
                return;
            }
            _history.EndGroup();
        }

        /// <summary>
        /// Group markers from the network count only on the history authority.
        /// </summary>
        internal void ApplyHistoryGroupBegin()
        {
            if (!IsHistoryAuthority) return;
            _history.BeginGroup();
        }

        internal void ApplyHistoryGroupEnd()
        {
            if (!IsHistoryAuthority) return;
            _history.EndGroup();
        }

        /// <summary>
        /// Builds an undo entry from the change. A Remove stores restore actions, a Create is
        /// undone by a Remove, a PageCreate by a PageDelete, and a PageDelete by a full page
        /// restore. Draft lists are never recorded. Other fields record their earlier value, taken
        /// from the stored page, a gesture capture or the live data.
        /// </summary>
        private void RecordCommittedData(in ScratchpadChange after, int generation)
        {
            if (after.Key == ScratchpadDataKey.Remove)
            {
                var restore = new List<ScratchpadHistoryAction>();
                // Capturing happens before the remove is applied, so the element still exists.
                // Nothing is recorded when nothing could be captured.
                CaptureRestore(after.Id, restore);
                if (restore.Count == 0) return;
                _history.RecordRemove(after.Id, restore, generation);
                return;
            }
            if (after.Key == ScratchpadDataKey.Create)
            {
                _history.RecordField(
                    new ScratchpadChange(ScratchpadDataKey.Remove, after.Id, 0, 0f, 0f, "", after.PageId),
                    after, generation);
                return;
            }
            if (after.Key == ScratchpadDataKey.PageCreate)
            {
                _history.RecordField(
                    new ScratchpadChange(ScratchpadDataKey.PageDelete, after.Id, after.I, 0f, 0f, "", ""),
                    after, generation);
                return;
            }
            if (after.Key == ScratchpadDataKey.PageDelete)
            {
                var restore = CapturePageRestore(after.Id);
                if (restore.Count == 0) return;
                _history.RecordRestore(restore, ScratchpadHistoryAction.Field(in after), generation);
                return;
            }
            if (after.Key == ScratchpadDataKey.DraftMembers)
            {
                return;
            }
            // Fields on pages that are not shown are read from the stored page data.
            if (!string.IsNullOrEmpty(after.PageId) && !IsActivePage(after.PageId))
            {
                if (TryCaptureStored(in after, out var storedBefore))
                {
                    _history.RecordField(in storedBefore, in after, generation);
                }
                return;
            }
            // A value captured at gesture start wins over the live value, which a gesture has
            // already overwritten. This runs before ReceiveData in ApplyCommittedData, so
            // TryCapture still reads the value from before the change.
            if (!TryTakeHistoryBefore(after.Key, after.Id, out var before) &&
                !ScratchpadFieldCodec.TryCapture(this, after.Id, after.Key, out before))
            {
                return;
            }
            _history.RecordField(before, after, generation);
        }

        /// <summary>
        /// Reads the stored-page value that the change is about to replace. Canvas fields and layer
        /// index are read here; element fields are read by ScratchpadFieldCodec from the page's
        /// element.
        /// </summary>
        private bool TryCaptureStored(in ScratchpadChange after, out ScratchpadChange before)
        {
            before = default;
            var page = FindPage(after.PageId);
            if (page == null) return false;
            string pid = after.PageId;
            switch (after.Key)
            {
                case ScratchpadDataKey.CanvasWidth:
                    before = new ScratchpadChange(after.Key, string.Empty, page.widthUnits, 0f, 0f, "", pid);
                    return true;
                case ScratchpadDataKey.CanvasHeight:
                    before = new ScratchpadChange(after.Key, string.Empty, page.heightUnits, 0f, 0f, "", pid);
                    return true;
                case ScratchpadDataKey.CanvasColor:
                    before = new ScratchpadChange(after.Key, string.Empty, ScratchpadGateway.PackColor(page.backgroundColor), 0f, 0f, "", pid);
                    return true;
                case ScratchpadDataKey.CanvasBorderColor:
                    before = new ScratchpadChange(after.Key, string.Empty, ScratchpadGateway.PackColor(page.borderColor), 0f, 0f, "", pid);
                    return true;
                case ScratchpadDataKey.CanvasAnchor:
                    before = new ScratchpadChange(after.Key, string.Empty, page.anchorIndex, 0f, 0f, "", pid);
                    return true;
                case ScratchpadDataKey.CanvasLocked:
                    before = new ScratchpadChange(after.Key, string.Empty, page.locked ? 1 : 0, 0f, 0f, "", pid);
                    return true;
                case ScratchpadDataKey.Layer:
                    int layer = page.IndexOf(after.Id);
                    if (layer < 0) return false;
                    before = new ScratchpadChange(after.Key, after.Id, layer, 0f, 0f, "", pid);
                    return true;
            }
            var data = page.Find(after.Id);
            return data != null && ScratchpadFieldCodec.TryCapture(data, after.Key, out before, pid);
        }

        /// <summary>
        /// Called at local gesture start; only the history authority keeps these values.
        /// </summary>
        private void CaptureHistoryBefores(string id, ScratchpadDataKey[] keys)
        {
            if (!IsHistoryAuthority || keys == null) return;
            _historyBefores.Clear();
            _historyBeforeGeneration = _gestureGeneration;
            for (int i = 0; i < keys.Length; i++)
            {
                if (ScratchpadFieldCodec.TryCapture(this, id, keys[i], out var before))
                    _historyBefores.Add(before);
            }
        }

        /// <summary>
        /// Remote-stream version. It captures on the first frame of a generation and skips later
        /// frames of the same generation, because by then the data holds streamed values, not the
        /// values from before the gesture.
        /// </summary>
        private void CaptureHistoryBefores(List<ScratchpadChange> incoming, int generation)
        {
            if (!IsHistoryAuthority || incoming == null || generation <= 0) return;
            if (_historyBeforeGeneration == generation && _historyBefores.Count > 0) return;
            _historyBefores.Clear();
            _historyBeforeGeneration = generation;
            for (int i = 0; i < incoming.Count; i++)
            {
                var change = incoming[i];
                if (ScratchpadFieldCodec.TryCapture(this, change.Id, change.Key, out var before))
                    _historyBefores.Add(before);
            }
        }

        /// <summary>
        /// Each captured value is used once: it is removed when matched, so a second commit of the
        /// same key reads the live value instead.
        /// </summary>
        private bool TryTakeHistoryBefore(ScratchpadDataKey key, string id, out ScratchpadChange before)
        {
            string elementId = id ?? string.Empty;
            for (int i = 0; i < _historyBefores.Count; i++)
            {
                var candidate = _historyBefores[i];
                if (candidate.Key != key || candidate.Id != elementId)
                    continue;
                before = candidate;
                _historyBefores.RemoveAt(i);
                return true;
            }
            before = default;
            return false;
        }

        private void ClearHistoryBefores()
        {
            _historyBefores.Clear();
            _historyBeforeGeneration = 0;
        }

        /// <summary>
        /// Records a canvas resize together with every root element it moved. Size and transforms
        /// are captured before and after apply runs, then recorded in one group.
        /// </summary>
        private void RecordCanvasMutation(in ScratchpadChange after, int generation, Action apply)
        {
            ScratchpadFieldCodec.TryCapture(this, string.Empty, after.Key, out var sizeBefore);
            var beforeElements = new List<ScratchpadChange>();
            CaptureRootTransforms(beforeElements);
            apply?.Invoke();

            var afterElements = new List<ScratchpadChange>();
            CaptureRootTransforms(afterElements);

            _history.BeginGroup();
            try
            {
                // The undo entry keeps only the old unit count, with zero shift, so undoing
                // restores the size without shifting content again. The recorded transform
                // differences put the elements back.
                var beforeSize = sizeBefore.Key == after.Key
                    ? new ScratchpadChange(sizeBefore.Key, string.Empty, sizeBefore.I, 0f, 0f, "", sizeBefore.PageId)
                    : sizeBefore;
                _history.RecordFieldSequential(beforeSize, after, generation);
                RecordTransformDiffs(beforeElements, afterElements, generation);
            }
            finally
            {
                _history.EndGroup();
            }
        }

        /// <summary>
        /// Records only elements found in both snapshots whose values changed.
        /// </summary>
        private void RecordTransformDiffs(List<ScratchpadChange> before, List<ScratchpadChange> after, int generation)
        {
            for (int i = 0; i < before.Count; i++)
            {
                var oldChange = before[i];
                if (!TryFindChange(after, oldChange.Key, oldChange.Id, out var newChange))
                    continue;
                if (ScratchpadHistory.ChangesEqual(oldChange, newChange))
                    continue;
                _history.RecordFieldSequential(oldChange, newChange, generation);
            }
        }

        private static bool TryFindChange(List<ScratchpadChange> changes, ScratchpadDataKey key, string id,
            out ScratchpadChange found)
        {
            for (int i = 0; i < changes.Count; i++)
            {
                if (changes[i].Key == key && changes[i].Id == id)
                {
                    found = changes[i];
                    return true;
                }
            }
            found = default;
            return false;
        }

        /// <summary>
        /// Child strokes are left out because they move with their drawing. Lines contribute both
        /// endpoints; other elements contribute their position.
        /// </summary>
        private void CaptureRootTransforms(List<ScratchpadChange> into)
        {
            into.Clear();
            for (int i = 0; i < elements.Count; i++)
            {
                var data = elements[i];
                if (data == null || data.IsChildStroke) continue;
                if (data.type == ScratchpadElementType.Line)
                {
                    if (ScratchpadFieldCodec.TryCapture(data, ScratchpadDataKey.LineStart, out var start))
                        into.Add(start);
                    if (ScratchpadFieldCodec.TryCapture(data, ScratchpadDataKey.LineEnd, out var end))
                        into.Add(end);
                    continue;
                }
                if (ScratchpadFieldCodec.TryCapture(data, ScratchpadDataKey.Position, out var position))
                    into.Add(position);
            }
        }

        /// <summary>
        /// Builds actions that rebuild the page: create it at its old index, restore its canvas
        /// fields, elements and stroke payloads, then the draft list, and finally make it active
        /// again. If the page cannot be found in the list, index 0 is used.
        /// </summary>
        private void CapturePageRestore(string pageId, List<ScratchpadHistoryAction> into)
        {
            var page = FindPage(pageId);
            if (page == null || into == null) return;
            int index = 0;
            for (int i = 0; i < _pages.Count; i++)
            {
                if (_pages[i] != null && _pages[i].id == pageId)
                {
                    index = i;
                    break;
                }
            }
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.PageCreate, pageId, index, 0f, 0f, "", "")));
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.CanvasWidth, string.Empty, page.widthUnits, 0f, 0f, "", pageId)));
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.CanvasHeight, string.Empty, page.heightUnits, 0f, 0f, "", pageId)));
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.CanvasColor, string.Empty, ScratchpadGateway.PackColor(page.backgroundColor), 0f, 0f, "", pageId)));
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.CanvasBorderColor, string.Empty, ScratchpadGateway.PackColor(page.borderColor), 0f, 0f, "", pageId)));
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.CanvasAnchor, string.Empty, page.anchorIndex, 0f, 0f, "", pageId)));
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.CanvasLocked, string.Empty, page.locked ? 1 : 0, 0f, 0f, "", pageId)));
            for (int i = 0; i < page.elements.Count; i++)
            {
                var data = page.elements[i];
                if (data == null) continue;
                foreach (var change in ScratchpadFieldCodec.EnumerateElement(data, i, pageId))
                {
                    into.Add(ScratchpadHistoryAction.Field(in change));
                }
                if (data.type == ScratchpadElementType.Stroke)
                    into.Add(ScratchpadHistoryAction.Stroke(data.id, ScratchpadStrokeCodec.Serialize(data), pageId));
            }
            if (page.draftStrokeIds.Count > 0)
            {
                into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(
                    ScratchpadDataKey.DraftMembers, string.Empty, 0, 0f, 0f, ScratchpadElementData.JoinMembers(page.draftStrokeIds), pageId)));
            }
            into.Add(ScratchpadHistoryAction.Field(new ScratchpadChange(ScratchpadDataKey.ActivePage, string.Empty, index, 0f, 0f, "", "")));
        }

        private List<ScratchpadHistoryAction> CapturePageRestore(string pageId)
        {
            var actions = new List<ScratchpadHistoryAction>();
            CapturePageRestore(pageId, actions);
            return actions;
        }

        /// <summary>
        /// Drawings capture their member strokes first, so on restore the strokes exist before the
        /// drawing's member list refers to them. Strokes restore from their payload plus their
        /// other fields, leaving out Create because the payload already creates the stroke.
        /// </summary>
        private void CaptureRestore(string id, List<ScratchpadHistoryAction> into)
        {
            var data = Get(id);
            if (data == null || into == null) return;
            if (data.type == ScratchpadElementType.Drawing && data.memberStrokeIds != null)
            {
                for (int i = 0; i < data.memberStrokeIds.Count; i++)
                {
                    CaptureRestore(data.memberStrokeIds[i], into);
                }
            }
            if (data.type == ScratchpadElementType.Stroke)
            {
                into.Add(ScratchpadHistoryAction.Stroke(id, ScratchpadStrokeCodec.Serialize(data), ActivePageId));
                foreach (var change in ScratchpadFieldCodec.EnumerateElement(data, IndexOf(id)))
                {
                    if (change.Key != ScratchpadDataKey.Create)
                        into.Add(ScratchpadHistoryAction.Field(in change));
                }
                return;
            }
            foreach (var change in ScratchpadFieldCodec.EnumerateElement(data, IndexOf(id)))
            {
                into.Add(ScratchpadHistoryAction.Field(in change));
            }
        }

        /// <summary>
        /// Replays actions with ApplyingHistory set, so none of them is recorded again. The flag is
        /// cleared and the chrome refreshed even if an action throws.
        /// </summary>
        private void ApplyHistory(List<ScratchpadHistoryAction> actions)
        {
            if (actions == null || actions.Count == 0) return;
            ApplyingHistory = true;
            try
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    var action = actions[i];
                    ApplyHistoryAction(in action);
                }
            }
            finally
            {
                ApplyingHistory = false;
                RefreshChrome();
            }
        }

        /// <summary>
        /// With a gateway, the replayed change goes through it so peers see it; without one it is
        /// applied locally without recording. Generation 0 seals nothing.
        /// </summary>
        private void ApplyHistoryAction(in ScratchpadHistoryAction action)
        {
            if (action.IsStroke)
            {
                if (gateway != null)
                {
                    gateway.ApplyStroke(action.Id, action.StrokePayload ?? Array.Empty<byte>(), action.PageId, 0);
                }
                else
                {
                    ApplyCommittedStroke(action.Id, action.StrokePayload, action.PageId, 0, record: false);
                }
                return;
            }
            if (gateway != null)
            {
                gateway.ApplyData(in action.Change, 0);
            }
            else
            {
                ApplyCommittedData((int)action.Change.Key, action.Change.Id, action.Change.I,
                    action.Change.A, action.Change.B, action.Change.S, action.Change.PageId, 0, record: false);
            }
        }

        /// <summary>
        /// Tells peers about the new undo state, and refreshes the toolbar unless a bulk load is
        /// running.
        /// </summary>
        private void OnHistoryChanged()
        {
            gateway?.BroadcastHistoryState();
            if (!_bulkLoad) RefreshChrome();
        }

        private static bool IsCanvasSizeKey(ScratchpadDataKey key)
        {
            return key == ScratchpadDataKey.CanvasWidth || key == ScratchpadDataKey.CanvasHeight;
        }

        /// <summary>
        /// The same id and keys serve both the stream and the commit that EndPointerGesture
        /// performs.
        /// </summary>
        private void BeginPointerGesture(string id, ScratchpadDataKey[] keys)
        {
            _gestureId = id;
            _pointerCommitId = id;
            _pointerCommitKeys = keys;
            BeginStreamGesture(id, false, keys);
        }

        private void BeginStreamGesture(string id, bool isColor, params ScratchpadDataKey[] keys)
        {
            BeginStreamGesture(id, isColor, false, keys);
        }

        /// <summary>
        /// Each call raises the generation by one, so the third gesture since the last reset
        /// streams as generation 3. Draw gestures skip capturing before-values, because strokes are
        /// recorded as payloads.
        /// </summary>
        private void BeginStreamGesture(string id, bool isColor, bool isDraw, params ScratchpadDataKey[] keys)
        {
            _streamGestureActive = true;
            _streamGestureIsColor = isColor;
            _streamGestureIsDraw = isDraw;
            _streamGestureId = id ?? string.Empty;
            _streamGestureKeys = keys;
            _gestureGeneration++;
            if (!isDraw)
                CaptureHistoryBefores(id, keys);
        }

        private void ClearStreamGesture()
        {
            _streamGestureActive = false;
            _streamGestureIsColor = false;
            _streamGestureIsDraw = false;
            _streamGestureId = null;
            _streamGestureKeys = null;
        }

        /// <summary>
        /// Submits the current values of the keys, already applied locally during the gesture, as
        /// networked changes tagged with the gesture's generation. They form one history group.
        /// </summary>
        private void CommitKeys(string id, ScratchpadDataKey[] keys)
        {
            if (keys == null || keys.Length == 0) return;
            int generation = _gestureGeneration;
            BeginHistoryGroup();
            try
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    if (ScratchpadFieldCodec.TryCapture(this, id, keys[i], out var change))
                        Submit(in change, network: true, generation: generation);
                }
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        /// <summary>
        /// While drawing, returns a draw stream with the whole point list. For other gestures,
        /// returns the current values of the gesture keys. With no running gesture, returns an
        /// empty array.
        /// </summary>
        public object[] WriteStreamState()
        {
            if (_streamGestureIsDraw && !string.IsNullOrEmpty(_liveStrokeId))
            {
                return ScratchpadChangePack.PackDrawStream(
                    _gestureGeneration, _liveStrokeId, ScratchpadGateway.PackColor(_liveStrokeColor),
                    _brushWidth, _liveStrokeOrigin, ActivePageId, _liveStrokePoints);
            }

            if (!_streamGestureActive || _streamGestureKeys == null || _streamGestureKeys.Length == 0)
                return Array.Empty<object>();

            _streamScratch.Clear();
            for (int i = 0; i < _streamGestureKeys.Length; i++)
            {
                if (ScratchpadFieldCodec.TryCapture(this, _streamGestureId, _streamGestureKeys[i], out var change))
                    _streamScratch.Add(change);
            }
            return ScratchpadChangePack.PackStream(_gestureGeneration, _streamScratch);
        }

        /// <summary>
        /// Ignored while this client is authoring. Kind 1 is a draw stream, shown through the
        /// smoother only for the active page. Other frames are field changes: interpolated keys are
        /// smoothed and the rest applied directly without a chrome refresh. Frames at or below the
        /// committed generation are dropped.
        /// </summary>
        public void ReadStreamState(object[] data)
        {
            if (LocalAuthoring || data == null)
                return;

            if (!ScratchpadChangePack.TryGetStreamKind(data, out int kind))
                return;

            if (kind == 1)
            {
                if (!ScratchpadChangePack.TryUnpackDrawStream(
                        data, out int generation, out string strokeId, out int colorBits, out float width,
                        out Vector2 origin, out string pageId, _drawStreamPoints))
                {
                    return;
                }
                if (generation <= _committedStreamGeneration)
                    return;
                AdoptPageId(pageId);
                if (!IsActivePage(pageId))
                    return;
                _streamSmoother.NoteReceive();
                _streamSmoother.SetStroke(strokeId, origin, width,
                    ScratchpadGateway.UnpackColor(colorBits), _drawStreamPoints);
                return;
            }

            if (!ScratchpadChangePack.TryUnpackStream(data, out int streamGeneration, _streamScratch))
                return;
            if (streamGeneration <= _committedStreamGeneration)
                return;

            // Captures the values from before streaming on the first frame of this generation, so
            // the later commit records the right undo value.
            CaptureHistoryBefores(_streamScratch, streamGeneration);
            _streamSmoother.NoteReceive();
            for (int i = 0; i < _streamScratch.Count; i++)
            {
                var change = _streamScratch[i];
                if (ScratchpadStreamSmoother.IsInterpolated(change.Key))
                    _streamSmoother.SetField(this, in change);
                else
                    ReceiveData((int)change.Key, change.Id, change.I, change.A, change.B, change.S,
                        change.PageId, refreshChrome: false);
            }
        }

        /// <summary>
        /// If the stroke has already been committed, its data and view are updated and the preview
        /// removed. Otherwise the smoothed points are shown in the preview view.
        /// </summary>
        public void ApplySmoothedStroke(string strokeId, Vector2 origin, float width, Color color,
            List<Vector2> relativePoints)
        {
            if (string.IsNullOrEmpty(strokeId))
                return;

            var data = Get(strokeId);
            if (data != null)
            {
                data.position = origin;
                data.thickness = width;
                data.color = color;
                data.relativePoints.Clear();
                if (relativePoints != null)
                {
                    for (int i = 0; i < relativePoints.Count; i++)
                        data.relativePoints.Add(relativePoints[i]);
                }
                RefreshView(strokeId);
                DestroyLivePreview();
                return;
            }

            if (_livePreviewView == null)
                EnsureLivePreview();
            if (_livePreviewView != null)
            {
                _livePreviewView.ShowPreview(origin, relativePoints, width, color);
            }
        }

        /// <summary>
        /// Only raises the mark, so sealing an older generation after a newer one has no effect.
        /// </summary>
        public void SealStreamGeneration(int generation)
        {
            if (generation > _committedStreamGeneration)
                _committedStreamGeneration = generation;
        }

        /// <summary>
        /// Sets both counters to zero, so gesture numbering that restarts at 1 is not rejected as
        /// stale after the change of owner.
        /// </summary>
        public void ResetStreamAfterOwnershipChange()
        {
            _gestureGeneration = 0;
            _committedStreamGeneration = 0;
            ClearStreamGesture();
            ClearHistoryBefores();
            _streamSmoother.Clear();
        }

        /// <summary>
        /// Sends every field of the element as one history group, so one undo removes it.
        /// </summary>
        private void EmitElement(ScratchpadElementData data, int layer = -1)
        {
            BeginHistoryGroup();
            try
            {
                foreach (var change in ScratchpadFieldCodec.EnumerateElement(data, layer))
                {
                    Submit(in change, network: true);
                }
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        /// <summary>
        /// When no usable authored size is passed (both axes must be at least 1), the authored size
        /// is the drawing's size with each axis at least 1. This gives a scale of 1 for a new
        /// drawing. Returns the new drawing's id.
        /// </summary>
        private string EmitDrawing(Vector2 position, Vector2 size, float rotation, List<string> memberIds,
            int layer = -1, Vector2 authoredSize = default, bool flipHorizontal = false, bool flipVertical = false)
        {
            var data = ScratchpadElementData.Create(ScratchpadElementType.Drawing);
            data.position = ClampOnSheet(position, size, rotation);
            data.size = size;
            data.authoredSize = HasAuthoredSize(authoredSize)
                ? authoredSize
                : new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
            data.rotation = rotation;
            data.flipHorizontal = flipHorizontal;
            data.flipVertical = flipVertical;
            data.memberStrokeIds = memberIds ?? new List<string>();
            EmitElement(data, layer);
            return data.id;
        }

        private void MaybeRefreshChrome(bool refreshChrome = true)
        {
            if (refreshChrome && !_bulkLoad) RefreshChrome();
        }

        /// <summary>
        /// Content shifts when a shift is given or when the width shrank, so elements are pulled
        /// back inside a narrower sheet.
        /// </summary>
        internal void ApplyCanvasWidth(int units, float shiftX, float shiftY, bool refreshChrome)
        {
            ActivePage.widthUnits = units;
            float before = _sheetSize.x;
            _sheetSize.x = ScratchpadUi.PixelsFromUnits(units);
            ApplySheetRect();
            MaybeShiftSheetContent(new Vector2(shiftX, shiftY), _sheetSize.x < before);
            MaybeRefreshChrome(refreshChrome);
        }

        internal void ApplyCanvasHeight(int units, float shiftX, float shiftY, bool refreshChrome)
        {
            ActivePage.heightUnits = units;
            float before = _sheetSize.y;
            _sheetSize.y = ScratchpadUi.PixelsFromUnits(units);
            ApplySheetRect();
            MaybeShiftSheetContent(new Vector2(shiftX, shiftY), _sheetSize.y < before);
            MaybeRefreshChrome(refreshChrome);
        }

        internal void ApplyCanvasColor(Color color, bool refreshChrome)
        {
            ActivePage.backgroundColor = color;
            if (background != null)
                background.color = color;
            MaybeRefreshChrome(refreshChrome);
        }

        internal void ApplyCanvasBorderColor(Color color, bool refreshChrome)
        {
            ActivePage.borderColor = color;
            if (border != null)
                border.color = color;
            MaybeRefreshChrome(refreshChrome);
        }

        internal void ApplyCanvasAnchor(int index, bool refreshChrome)
        {
            ActivePage.anchorIndex = Mathf.Clamp(index, 0, 8);
            MaybeRefreshChrome(refreshChrome);
        }

        /// <summary>
        /// Locking also clears the selection and blocks raycasts on the sheet contents.
        /// </summary>
        internal void ApplyCanvasLocked(bool locked, bool refreshChrome)
        {
            ActivePage.locked = locked;
            if (locked) Deselect();
            ApplySheetRaycasts();
            MaybeRefreshChrome(refreshChrome);
        }

        /// <summary>
        /// Switching pages destroys the old page's views, clears the selection, applies the new
        /// page's size and colors and builds its views. Asking for the page already shown only
        /// refreshes the chrome.
        /// </summary>
        internal void ApplyActivePage(int index, bool refreshChrome)
        {
            EnsurePages();
            index = Mathf.Clamp(index, 0, _pages.Count - 1);
            if (index == _activePageIndex)
            {
                MaybeRefreshChrome(refreshChrome);
                return;
            }
            DestroyAllViews();
            Deselect();
            _activePageIndex = index;
            ApplyActivePageVisuals();
            RebuildViews();
            MaybeRefreshChrome(refreshChrome);
        }

        /// <summary>
        /// A new page is 1000×1000 px, white with a black border, and is marked as shared. Empty or
        /// already-known ids are ignored, and the index is clamped to 0..count. The new page does
        /// not become active.
        /// </summary>
        internal void ApplyPageCreate(string id, int index)
        {
            if (string.IsNullOrEmpty(id)) return;
            EnsurePages();
            if (FindPage(id) != null) return;
            var page = ScratchpadPageData.Create(new Vector2(1000f, 1000f), Color.white, Color.black);
            page.id = id;
            page.idShared = true;
            index = Mathf.Clamp(index, 0, _pages.Count);
            _pages.Insert(index, page);
            // Inserting at or before the active page shifts it, so the index is moved to keep the
            // same page showing.
            if (index <= _activePageIndex) _activePageIndex++;
        }

        /// <summary>
        /// The last remaining page is never removed. With pages [A,B,C] and C active (index 2),
        /// deleting A moves the index to 1, so C stays shown. Deleting C while it is active clamps
        /// the index to 1 and shows B.
        /// </summary>
        internal void ApplyPageDelete(string id)
        {
            EnsurePages();
            if (_pages.Count <= 1 || string.IsNullOrEmpty(id)) return;
            int index = -1;
            for (int i = 0; i < _pages.Count; i++)
            {
                if (_pages[i] != null && _pages[i].id == id)
                {
                    index = i;
                    break;
                }
            }
            if (index < 0) return;
            bool wasActive = index == _activePageIndex;
            _pages.RemoveAt(index);
            if (index < _activePageIndex)
            {
                _activePageIndex--;
            }
            else if (wasActive)
            {
                _activePageIndex = Mathf.Clamp(index, 0, _pages.Count - 1);
                ShowActivePage();
            }
        }

        /// <summary>
        /// Same steps as a page switch in ApplyActivePage, used after the active page was deleted.
        /// </summary>
        private void ShowActivePage()
        {
            DestroyAllViews();
            Deselect();
            ApplyActivePageVisuals();
            RebuildViews();
            MaybeRefreshChrome(true);
        }

        private void DestroyAllViews()
        {
            foreach (var view in _views.Values)
            {
                if (view == null) continue;
                if (Application.isPlaying) Destroy(view.gameObject);
                else DestroyImmediate(view.gameObject);
            }
            _views.Clear();
        }

        /// <summary>
        /// Copies the active page's size and colors onto the rects and images and applies its lock
        /// to raycasts.
        /// </summary>
        private void ApplyActivePageVisuals()
        {
            var page = ActivePage;
            _sheetSize = page.PixelSize;
            ApplySheetRect();
            if (background != null) background.color = page.backgroundColor;
            if (border != null) border.color = page.borderColor;
            ApplySheetRaycasts();
        }

        /// <summary>
        /// Empty ids and ids already on the active page are ignored, so a repeated create adds
        /// nothing.
        /// </summary>
        internal void ReceiveCreate(string id, int type)
        {
            if (string.IsNullOrEmpty(id) || Get(id) != null) return;
            var data = ScratchpadElementData.Create((ScratchpadElementType)type);
            data.id = id;
            elements.Add(data);
            CreateView(data);
            MaybeRefreshChrome();
        }

        /// <summary>
        /// Removing a drawing first removes its member strokes. The drawing's index is then looked
        /// up again, because members listed below it shift it down. The removed id also leaves the
        /// draft list, the smoother and the selection.
        /// </summary>
        internal void ReceiveRemove(string id)
        {
            int index = IndexOf(id);
            if (index < 0) return;
            var data = elements[index];
            if (data != null && data.type == ScratchpadElementType.Drawing && data.memberStrokeIds != null)
            {
                for (int i = data.memberStrokeIds.Count - 1; i >= 0; i--)
                {
                    ReceiveRemove(data.memberStrokeIds[i]);
                }
                index = IndexOf(id);
                if (index < 0) return;
            }

            _draftStrokeIds.Remove(id);
            _streamSmoother.StopElement(id);
            bool wasSelected = _selectedId == id;
            DestroyView(id);
            if (index >= 0 && index < elements.Count) elements.RemoveAt(index);
            if (wasSelected) _selectedId = null;
            MaybeRefreshChrome();
        }

        /// <summary>
        /// Same move rule as MoveStored, after which view sibling order is updated to match.
        /// </summary>
        internal void ReceiveLayer(string id, int target)
        {
            int index = IndexOf(id);
            if (index < 0 || index == target || target < 0 || target >= elements.Count) return;
            var data = elements[index];
            elements.RemoveAt(index);
            elements.Insert(target, data);
            SyncViewOrder();
            MaybeRefreshChrome();
        }

        /// <summary>
        /// During a bulk load the data changes but the view and chrome are refreshed later, in
        /// EndBulkLoad.
        /// </summary>
        internal void ReceiveElement(string id, Action<ScratchpadElementData> mutator, bool refreshChrome = true)
        {
            var data = Get(id);
            if (data == null || mutator == null) return;
            mutator(data);
            if (_bulkLoad) return;
            RefreshView(id);
            MaybeRefreshChrome(refreshChrome);
        }

        /// <summary>
        /// Strokes for other pages go to the stored page. On the active page, the committed stroke
        /// replaces any smoothed preview. A new stroke is created only when allowed, and a stroke
        /// without a parent joins the draft list.
        /// </summary>
        public void ReceiveStroke(string id, byte[] payload, string pageId, bool createIfMissing)
        {
            AdoptPageId(pageId);
            if (!IsActivePage(pageId))
            {
                ApplyStoredStroke(pageId, id, payload, createIfMissing);
                return;
            }
            if (string.IsNullOrEmpty(id) || !ScratchpadStrokeCodec.TryDeserialize(payload, out var position,
                out var thickness, out var color, out var points))
            {
                return;
            }

            _streamSmoother.StopStroke();
            DestroyLivePreview();

            var data = Get(id);
            if (data == null)
            {
                if (!createIfMissing) return;
                data = ScratchpadElementData.Create(ScratchpadElementType.Stroke);
                data.id = id;
                elements.Add(data);
                CreateView(data);
            }
            else if (data.type != ScratchpadElementType.Stroke)
            {
                return;
            }

            data.position = position;
            data.thickness = thickness;
            data.color = ScratchpadGateway.UnpackColor(color);
            data.relativePoints = points;

            if (string.IsNullOrEmpty(data.parentId) && !_draftStrokeIds.Contains(id))
            {
                _draftStrokeIds.Add(id);
            }

            RefreshView(id);
            ApplyStrokeParent(id);
            MaybeRefreshChrome();
        }

        public void ReceiveDraftMembers(string joined)
        {
            ReceiveDraftMembers(joined, ActivePageId);
        }

        /// <summary>
        /// Replaces the page's draft list with the joined ids, dropping empty and repeated ids.
        /// </summary>
        public void ReceiveDraftMembers(string joined, string pageId)
        {
            var page = FindPage(pageId);
            if (page == null) return;
            page.draftStrokeIds.Clear();
            var members = ScratchpadElementData.SplitMembers(joined);
            for (int i = 0; i < members.Count; i++)
            {
                string id = members[i];
                if (!string.IsNullOrEmpty(id) && !page.draftStrokeIds.Contains(id))
                    page.draftStrokeIds.Add(id);
            }
        }

        /// <summary>
        /// Groups all unparented strokes into a drawing locally, without sending any change. The
        /// drawing id is a hash of the stroke ids, so peers that run this on the same strokes
        /// arrive at the same id.
        /// </summary>
        public void FinalizeUnparentedStrokesLocal()
        {
            if (!TryCollectUnparentedDrafts(out var strokes, out var ids))
            {
                _draftStrokeIds.Clear();
                _drawMode = false;
                return;
            }
            ScratchpadStrokeCodec.ComputeBounds(strokes, out Vector2 center, out Vector2 size);
            string drawingId = StableDrawingId(ids);
            var drawing = Get(drawingId);
            // Reuses an existing drawing with that id. If the id is already taken by a non-drawing
            // element, a new drawing with a random id is created instead.
            if (drawing == null)
            {
                var data = ScratchpadElementData.Create(ScratchpadElementType.Drawing);
                data.id = drawingId;
                data.position = ClampOnSheet(center, size, 0f);
                data.size = size;
                data.authoredSize = new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
                data.memberStrokeIds = ids;
                elements.Add(data);
                CreateView(data);
            }
            else if (drawing.type == ScratchpadElementType.Drawing)
            {
                drawing.position = ClampOnSheet(center, size, drawing.rotation);
                drawing.size = size;
                if (!HasAuthoredSize(drawing.authoredSize))
                {
                    drawing.authoredSize = new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
                }
                drawing.memberStrokeIds = ids;
            }
            else
            {
                drawingId = Guid.NewGuid().ToString("N");
                var replacement = ScratchpadElementData.Create(ScratchpadElementType.Drawing);
                replacement.id = drawingId;
                replacement.position = ClampOnSheet(center, size, 0f);
                replacement.size = size;
                replacement.authoredSize = new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
                replacement.memberStrokeIds = ids;
                elements.Add(replacement);
                CreateView(replacement);
            }
            ApplyDrawingMembership(drawingId);
            _draftStrokeIds.Clear();
            _drawMode = false;
            SyncViewOrder();
        }

        /// <summary>
        /// Draft ids are taken first, in list order, then any other unparented strokes in layer
        /// order, each only once. Returns false when none are found.
        /// </summary>
        private bool TryCollectUnparentedDrafts(out List<ScratchpadElementData> strokes, out List<string> ids)
        {
            strokes = new List<ScratchpadElementData>();
            ids = new List<string>();
            for (int i = 0; i < _draftStrokeIds.Count; i++)
                ConsiderUnparentedDraft(_draftStrokeIds[i], strokes, ids);
            for (int i = 0; i < elements.Count; i++)
            {
                var data = elements[i];
                if (data != null)
                    ConsiderUnparentedDraft(data.id, strokes, ids);
            }
            return strokes.Count > 0;
        }

        private void ConsiderUnparentedDraft(string id, List<ScratchpadElementData> strokes, List<string> ids)
        {
            if (string.IsNullOrEmpty(id) || ids.Contains(id))
                return;
            var data = Get(id);
            if (data == null || data.type != ScratchpadElementType.Stroke || !string.IsNullOrEmpty(data.parentId))
                return;
            ids.Add(id);
            strokes.Add(data);
        }

        /// <summary>
        /// Returns a stand-alone copy of the stroke in progress, or null when no stroke is in
        /// progress or it has already been committed as an element.
        /// </summary>
        private ScratchpadElementData CaptureLiveDraftStroke()
        {
            if (string.IsNullOrEmpty(_liveStrokeId) || _liveStrokePoints.Count < 1 || Get(_liveStrokeId) != null)
                return null;
            return new ScratchpadElementData
            {
                id = _liveStrokeId,
                type = ScratchpadElementType.Stroke,
                position = _liveStrokeOrigin,
                thickness = _brushWidth,
                color = _liveStrokeColor,
                relativePoints = new List<Vector2>(_liveStrokePoints),
            };
        }

        /// <summary>
        /// Hashes the joined ids with SHA-256 and keeps the first 16 bytes as 32 lowercase hex
        /// characters. The same ids in the same order always give the same id; a different order
        /// gives a different id.
        /// </summary>
        private static string StableDrawingId(IReadOnlyList<string> strokeIds)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(
                    ScratchpadElementData.JoinMembers(strokeIds)));
                char[] chars = new char[32];
                for (int i = 0; i < 16; i++)
                {
                    byte b = bytes[i];
                    chars[i * 2] = ToHexNibble(b >> 4);
                    chars[i * 2 + 1] = ToHexNibble(b & 0xF);
                }
                return new string(chars);
            }
        }

        /// <summary>
        /// Maps 0..15 to '0'..'9' and 'a'..'f'; for example 11 gives 'b'.
        /// </summary>
        private static char ToHexNibble(int n)
        {
            return (char)(n < 10 ? '0' + n : 'a' + (n - 10));
        }

        /// <summary>
        /// Makes every listed stroke a child of the drawing. A stroke whose view already sits under
        /// the drawing keeps its on-screen local position. A loose stroke, or any stroke when the
        /// drawing had no authored size, is converted from sheet space into drawing space. Other
        /// strokes are taken as already local.
        /// </summary>
        public void ApplyDrawingMembership(string drawingId)
        {
            var drawing = Get(drawingId);
            if (drawing == null || drawing.type != ScratchpadElementType.Drawing) return;
            if (drawing.memberStrokeIds == null) drawing.memberStrokeIds = new List<string>();

            bool hadAuthored = HasAuthoredSize(drawing.authoredSize);
            if (GetView(drawingId) is ScratchpadDrawingElement drawingView)
            {
                drawingView.CaptureAuthoredSize();
            }
            else if (!hadAuthored)
            {
                drawing.authoredSize = new Vector2(Mathf.Max(1f, drawing.size.x), Mathf.Max(1f, drawing.size.y));
            }

            for (int i = 0; i < drawing.memberStrokeIds.Count; i++)
            {
                string strokeId = drawing.memberStrokeIds[i];
                var stroke = Get(strokeId);
                if (stroke == null || stroke.type != ScratchpadElementType.Stroke) continue;
                if (TryReadChildStrokeLocal(strokeId, drawingId, out var localPos))
                {
                    stroke.position = localPos;
                }
                else if (string.IsNullOrEmpty(stroke.parentId) || !hadAuthored)
                {
                    stroke.position = SheetToDrawingLocal(stroke.position, drawing);
                }
                stroke.parentId = drawingId;
                _draftStrokeIds.Remove(strokeId);
                ReparentStrokeView(strokeId, drawingId);
            }
            RefreshView(drawingId);
        }

        /// <summary>
        /// Moves a loose stroke's view back under elementsRoot, keeping its world position, or
        /// places a member stroke under its drawing's view.
        /// </summary>
        public void ApplyStrokeParent(string strokeId)
        {
            var stroke = Get(strokeId);
            if (stroke == null || stroke.type != ScratchpadElementType.Stroke) return;

            if (string.IsNullOrEmpty(stroke.parentId))
            {
                var view = GetView(strokeId);
                if (view != null && elementsRoot != null && view.transform.parent != elementsRoot)
                {
                    view.transform.SetParent(elementsRoot, true);
                }
                RefreshView(strokeId);
                return;
            }

            ReparentStrokeView(strokeId, stroke.parentId);
        }

        /// <summary>
        /// Walks elements in layer order, setting up drawings' members and each stroke's parent. A
        /// stroke whose drawing has no view yet stays where it is.
        /// </summary>
        public void RefreshDrawingParents()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                var data = elements[i];
                if (data == null) continue;
                if (data.type == ScratchpadElementType.Drawing)
                {
                    ApplyDrawingMembership(data.id);
                }
                else if (data.type == ScratchpadElementType.Stroke)
                {
                    ApplyStrokeParent(data.id);
                }
            }
        }

        /// <summary>
        /// Placed without keeping world position because the stroke's stored position is already in
        /// drawing-local space; scale is reset to 1 so the drawing's own scaling is not applied
        /// twice.
        /// </summary>
        private void ReparentStrokeView(string strokeId, string drawingId)
        {
            var stroke = Get(strokeId);
            var drawingView = GetView(drawingId);
            var strokeView = GetView(strokeId);
            if (stroke == null || drawingView == null || strokeView == null) return;

            strokeView.transform.SetParent(drawingView.transform, false);
            var rt = strokeView.transform as RectTransform;
            if (rt != null)
            {
                ScratchpadElementView.ApplyCenteredRect(rt, stroke.position, Vector2.one, 0f);
                rt.localScale = Vector3.one;
            }
            RefreshView(strokeId);
        }

        /// <summary>
        /// Copies the on-screen local positions of member stroke views back into their data before
        /// it is serialized.
        /// </summary>
        private void SyncDrawingHierarchy()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                SyncDrawingHierarchy(elements[i]);
            }
        }

        private void SyncDrawingHierarchy(ScratchpadElementData drawing)
        {
            if (drawing == null || drawing.type != ScratchpadElementType.Drawing) return;

            if (GetView(drawing.id) is ScratchpadDrawingElement drawingView)
            {
                drawingView.CaptureAuthoredSize();
            }
            else if (!HasAuthoredSize(drawing.authoredSize))
            {
                drawing.authoredSize = new Vector2(Mathf.Max(1f, drawing.size.x), Mathf.Max(1f, drawing.size.y));
            }

            if (drawing.memberStrokeIds == null) return;
            for (int i = 0; i < drawing.memberStrokeIds.Count; i++)
            {
                var member = Get(drawing.memberStrokeIds[i]);
                if (member == null || member.type != ScratchpadElementType.Stroke) continue;
                if (TryReadChildStrokeLocal(member.id, drawing.id, out var localPos))
                {
                    member.position = localPos;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the stroke's view is a direct child of the drawing's view, and then
        /// returns its anchored position.
        /// </summary>
        private bool TryReadChildStrokeLocal(string strokeId, string drawingId, out Vector2 local)
        {
            local = default;
            var strokeView = GetView(strokeId);
            var drawingView = GetView(drawingId);
            if (strokeView == null || drawingView == null) return false;
            if (strokeView.transform.parent != drawingView.transform) return false;
            var rt = strokeView.transform as RectTransform;
            if (rt == null) return false;
            local = rt.anchoredPosition;
            return true;
        }

        /// <summary>
        /// Both axes must be at least 1 px for the authored size to count.
        /// </summary>
        private static bool HasAuthoredSize(Vector2 size)
        {
            return size.x >= 1f && size.y >= 1f;
        }

        private static Vector2 AuthoredSizeOf(ScratchpadElementData drawing)
        {
            if (drawing != null && HasAuthoredSize(drawing.authoredSize))
            {
                return drawing.authoredSize;
            }
            return drawing != null
                ? new Vector2(Mathf.Max(1f, drawing.size.x), Mathf.Max(1f, drawing.size.y))
                : Vector2.one;
        }

        /// <summary>
        /// Current size divided by authored size; for example authored 200×100 shown at 400×50
        /// gives (2, 0.5).
        /// </summary>
        private static Vector2 DrawingScale(ScratchpadElementData drawing)
        {
            Vector2 authored = AuthoredSizeOf(drawing);
            return new Vector2(
                drawing.size.x / Mathf.Max(1f, authored.x),
                drawing.size.y / Mathf.Max(1f, authored.y));
        }

        /// <summary>
        /// Inverse of DrawingLocalToSheet: translate, undo rotation, undo scale, then undo flips.
        /// For example, with the drawing at (100,0), no rotation and scale (2,1), sheet point
        /// (140,10) becomes (40,10) and then (20,10). Rotations under 0.01° and scales near zero
        /// are skipped.
        /// </summary>
        private static Vector2 SheetToDrawingLocal(Vector2 sheetPoint, ScratchpadElementData drawing)
        {
            var local = sheetPoint - drawing.position;
            if (Mathf.Abs(drawing.rotation) > 0.01f)
            {
                local = ScratchpadPointerUtil.Rotate(local, -drawing.rotation);
            }
            var scale = DrawingScale(drawing);
            if (Mathf.Abs(scale.x) > 0.0001f) local.x /= scale.x;
            if (Mathf.Abs(scale.y) > 0.0001f) local.y /= scale.y;
            if (drawing.flipHorizontal) local.x = -local.x;
            if (drawing.flipVertical) local.y = -local.y;
            return local;
        }

        /// <summary>
        /// Flip first, then scale, rotate and translate into sheet space.
        /// </summary>
        private static Vector2 DrawingLocalToSheet(Vector2 local, ScratchpadElementData drawing)
        {
            if (drawing.flipHorizontal) local.x = -local.x;
            if (drawing.flipVertical) local.y = -local.y;
            var scale = DrawingScale(drawing);
            local = new Vector2(local.x * scale.x, local.y * scale.y);
            if (Mathf.Abs(drawing.rotation) > 0.01f)
            {
                local = ScratchpadPointerUtil.Rotate(local, drawing.rotation);
            }
            return drawing.position + local;
        }

        /// <summary>
        /// Also refreshes the selection overlay when the refreshed element is the selected one.
        /// </summary>
        private void RefreshView(string id)
        {
            var view = GetView(id);
            if (view) view.Refresh();
            if (id == _selectedId && selectionOverlay)
            {
                selectionOverlay.Refresh(Get(id));
            }
        }

        private ScratchpadElementView GetView(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            _views.TryGetValue(id, out var view);
            return view;
        }

        /// <summary>
        /// Instantiates the type's template under elementsRoot, binds it to the element id and
        /// registers it. Types without a template get no view.
        /// </summary>
        private void CreateView(ScratchpadElementData data)
        {
            var template = TemplateFor(data.type);
            if (template == null) return;
            var view = Instantiate(template, elementsRoot);
            view.gameObject.name = $"{data.type}_{data.id.Substring(0, 8)}";
            view.gameObject.SetActive(true);
            view.Bind(this, data.id);
            _views[data.id] = view;
        }

        private ScratchpadElementView TemplateFor(ScratchpadElementType type)
        {
            return type switch
            {
                ScratchpadElementType.Text => textTemplate,
                ScratchpadElementType.Line => lineTemplate,
                ScratchpadElementType.Shape => shapeTemplate,
                ScratchpadElementType.Image => imageTemplate,
                ScratchpadElementType.Drawing => drawingTemplate,
                ScratchpadElementType.Stroke => strokeTemplate,
                _ => null,
            };
        }

        private void DestroyView(string id)
        {
            var view = GetView(id);
            if (view != null) Destroy(view.gameObject);
            _views.Remove(id);
        }

        /// <summary>
        /// -1 when the id is not on the active page.
        /// </summary>
        internal int IndexOf(string id)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null && elements[i].id == id) return i;
            }
            return -1;
        }

        /// <summary>
        /// Moves one layer up or down; it does nothing at either end. For example, index 2 with
        /// delta +1 targets 3.
        /// </summary>
        private void MoveSelected(int delta)
        {
            int index = IndexOf(_selectedId);
            if (index < 0) return;
            int target = index + delta;
            if (target < 0 || target >= elements.Count) return;
            Push(ScratchpadDataKey.Layer, _selectedId, target);
        }

        private void MoveSelectedTo(int target)
        {
            int index = IndexOf(_selectedId);
            if (index < 0 || index == target || target < 0 || target >= elements.Count) return;
            Push(ScratchpadDataKey.Layer, _selectedId, target);
        }

        /// <summary>
        /// Index of the first non-null entry, or 0 if all entries are null.
        /// </summary>
        private int FirstSelectableIndex()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] != null) return i;
            }
            return 0;
        }

        /// <summary>
        /// Sets view sibling order to match element order. Child strokes are skipped because their
        /// views live under drawings, and the slot counter only advances for views that exist.
        /// </summary>
        private void SyncViewOrder()
        {
            int slot = 0;
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] == null || elements[i].IsChildStroke) continue;
                var view = GetView(elements[i].id);
                if (view != null) view.transform.SetSiblingIndex(slot++);
            }
        }

        /// <summary>
        /// Deep copy through JSON with a fresh id. Parent and member links are kept as they are.
        /// </summary>
        private static ScratchpadElementData CloneElement(ScratchpadElementData source)
        {
            var json = JsonUtility.ToJson(source);
            var clone = JsonUtility.FromJson<ScratchpadElementData>(json);
            clone.id = Guid.NewGuid().ToString("N");
            return clone;
        }

        private static Vector2 CurrentCenter(ScratchpadElementData data)
        {
            if (data.type == ScratchpadElementType.Line)
            {
                return (data.lineStart + data.lineEnd) * 0.5f;
            }
            return data.position;
        }

        /// <summary>
        /// Clamped to 0..8, and nothing is sent when the anchor is unchanged.
        /// </summary>
        public void SetCanvasAnchor(int index)
        {
            int clamped = Mathf.Clamp(index, 0, 8);
            if (clamped == CanvasAnchor) return;
            Push(ScratchpadDataKey.CanvasAnchor, "", clamped);
        }

        public void SetBackgroundColor(Color color)
        {
            Push(ScratchpadDataKey.CanvasColor, "", ScratchpadGateway.PackColor(color));
        }

        /// <summary>
        /// The anchor picks which edge or centre stays fixed. For example, width 1000→1200 px with
        /// a left-column anchor gives a shift of (0−1)×200×0.5 = −100, so content keeps its
        /// distance from the left edge. Row 0 gives a positive y shift, so content keeps its
        /// distance from the top.
        /// </summary>
        public void SetSheetSizeUnits(int widthUnits, int heightUnits, int anchorIndex)
        {
            Vector2 newSize = new Vector2(
                ScratchpadUi.PixelsFromUnits(widthUnits),
                ScratchpadUi.PixelsFromUnits(heightUnits));
            if (Mathf.Approximately(newSize.x, _sheetSize.x) && Mathf.Approximately(newSize.y, _sheetSize.y)) return;
            int anchor = Mathf.Clamp(anchorIndex % 3, 0, 2);
            int anchorY = Mathf.Clamp(anchorIndex / 3, 0, 2);
            Vector2 offset = new Vector2((anchor - 1) * (newSize.x - _sheetSize.x) * 0.5f,
                (1 - anchorY) * (newSize.y - _sheetSize.y) * 0.5f);
            bool widthChanged = !Mathf.Approximately(newSize.x, _sheetSize.x);
            bool heightChanged = !Mathf.Approximately(newSize.y, _sheetSize.y);
            BeginHistoryGroup();
            try
            {
                // When both axes change, only the second change carries the shift, so content
                // moves once for both axes.
                if (widthChanged && heightChanged)
                {
                    Push(ScratchpadDataKey.CanvasWidth, "", ScratchpadUi.UnitsFromPixels(newSize.x));
                    Push(ScratchpadDataKey.CanvasHeight, "", ScratchpadUi.UnitsFromPixels(newSize.y), offset.x, offset.y);
                }
                else if (widthChanged)
                {
                    Push(ScratchpadDataKey.CanvasWidth, "", ScratchpadUi.UnitsFromPixels(newSize.x), offset.x, offset.y);
                }
                else
                {
                    Push(ScratchpadDataKey.CanvasHeight, "", ScratchpadUi.UnitsFromPixels(newSize.y), offset.x, offset.y);
                }
            }
            finally
            {
                EndHistoryGroup();
            }
        }

        private void ApplySheetRect()
        {
            if (sheetRect != null) sheetRect.sizeDelta = _sheetSize;
            if (canvasRect != null) canvasRect.sizeDelta = _sheetSize;
        }

        /// <summary>
        /// No shifting during bulk loads; otherwise content shifts when there is a shift or the
        /// sheet shrank.
        /// </summary>
        private void MaybeShiftSheetContent(Vector2 offset, bool shrunk)
        {
            if (_bulkLoad) return;
            if (offset.sqrMagnitude <= 0.0001f && !shrunk) return;
            ShiftSheetContent(offset);
        }

        /// <summary>
        /// Root views are first moved by the offset directly. Each element's data then gets the
        /// offset and is clamped, and its view is refreshed only if clamping moved it further than
        /// the offset already applied.
        /// </summary>
        private void ShiftSheetContent(Vector2 offset)
        {
            if (offset.sqrMagnitude > 0.0001f)
            {
                OffsetElementsRootChildren(offset);
            }
            for (int i = 0; i < elements.Count; i++)
            {
                var data = elements[i];
                if (data == null || data.IsChildStroke) continue;

                if (data.type == ScratchpadElementType.Line)
                {
                    Vector2 start = data.lineStart + offset;
                    Vector2 end = data.lineEnd + offset;
                    Vector2 before = start;
                    Vector2 beforeEnd = end;
                    ClampLineOnSheet(ref start, ref end, data.thickness);
                    data.lineStart = start;
                    data.lineEnd = end;
                    if ((start - before).sqrMagnitude > 0.0001f || (end - beforeEnd).sqrMagnitude > 0.0001f)
                        RefreshView(data.id);
                    continue;
                }

                Vector2 next = data.position + offset;
                Vector2 clamped = ClampOnSheet(next, data.size, data.rotation);
                data.position = clamped;
                if ((clamped - next).sqrMagnitude > 0.0001f) RefreshView(data.id);
            }
        }

        /// <summary>
        /// Only views directly under elementsRoot move; stroke views under a drawing follow their
        /// parent.
        /// </summary>
        private void OffsetElementsRootChildren(Vector2 offset)
        {
            if (elementsRoot == null) return;
            foreach (var view in _views.Values)
            {
                if (view == null) continue;
                if (!(view.transform is RectTransform rt)) continue;
                if (rt.parent != elementsRoot) continue;
                rt.anchoredPosition += offset;
            }
        }

        private Vector2 ClampOnSheet(Vector2 local, Vector2 size, float rotation = 0f)
        {
            return ScratchpadPointerUtil.ClampToSheet(local, size, _sheetSize, rotation);
        }

        private void ClampLineOnSheet(ref Vector2 start, ref Vector2 end, float thickness)
        {
            ScratchpadPointerUtil.ClampLineToSheet(ref start, ref end, thickness, _sheetSize);
        }

        private void ShowSnapGuides(in ScratchpadSnapResult result)
        {
            ScratchpadAlignSnap.ShowGuides(_snapGuides, in result);
        }

        private void HideSnapGuides()
        {
            ScratchpadAlignSnap.HideGuides(_snapGuides);
        }

        /// <summary>
        /// Refreshes the toolbar, the pointer capture, the selection overlay, the eyedropper
        /// preview and the keyboard so they match the current state.
        /// </summary>
        private void RefreshChrome()
        {
            if (toolbar) toolbar.Refresh();
            SyncPointerCapture();
            var data = Selected;
            if (selectionOverlay)
            {
                if (!LocalAuthoring || _toolbarDismissed || EyedropperActive || _drawMode || LockAllActive || data == null)
                    selectionOverlay.Hide();
                else
                    selectionOverlay.Show(data);
            }
            if (!EyedropperActive)
                ClearEyedropperPreview();
            SyncKeyboard();
        }

        private void SyncPointerCapture()
        {
            if (sheetInput)
                sheetInput.SetCaptureOnTop(EyedropperActive || _drawMode);
        }

        /// <summary>
        /// The keyboard is wanted only for a selected text element while authoring with the toolbar
        /// shown. On a change, the old editing session ends before the new one starts, and with no
        /// target the keyboard is disconnected from its input field.
        /// </summary>
        private void SyncKeyboard()
        {
            ScratchpadTextElement wanted = null;
            var data = Selected;
            if (LocalAuthoring && !_toolbarDismissed && data != null && data.type == ScratchpadElementType.Text)
                wanted = GetView(data.id) as ScratchpadTextElement;

            if (_editingText == wanted)
            {
                if (keyboard != null) keyboard.gameObject.SetActive(wanted != null);
                return;
            }

            if (_editingText != null)
                _editingText.EndEditing();

            _editingText = wanted;
            if (keyboard != null) keyboard.gameObject.SetActive(wanted != null);

            if (_editingText != null)
            {
                _editingText.BeginEditing();
            }
            else if (keyboard != null)
            {
                keyboard.DisconnectInputField();
            }
        }

        /// <summary>
        /// Commits pointer and color gestures. In draw mode, the stroke in progress is committed as
        /// it stands and the drafts are finalized; if there are none, draw mode ends. Outside draw
        /// mode, any stroke in progress is dropped.
        /// </summary>
        private void FinishLocalInteraction()
        {
            EndPointerGesture();
            EndColorGesture();
            if (_drawMode)
            {
                EndDrawStroke(null);
                if (_draftStrokeIds.Count > 0) FinalizeDraw();
                else ExitDrawMode();
            }
            else
            {
                CancelLiveStroke();
            }
            Deselect();
        }

        /// <summary>
        /// Toolbar, its panels and the chrome raycasts follow authoring and the dismissed flag; the
        /// sheet's raycasts follow the page lock.
        /// </summary>
        private void ApplyAuthoringChrome(bool enabled)
        {
            bool show = enabled && !_toolbarDismissed;
            if (toolbar)
            {
                if (!show) toolbar.CloseFloatingPanels();
                toolbar.gameObject.SetActive(show);
            }
            if (canvasGroup != null)
            {
                canvasGroup.blocksRaycasts = show;
                canvasGroup.interactable = show;
            }
            ApplySheetRaycasts();
            RefreshChrome();
        }

        private void ApplySheetRaycasts()
        {
            if (sheetCanvasGroup == null) return;
            bool active = !LockAllActive;
            sheetCanvasGroup.blocksRaycasts = active;
            sheetCanvasGroup.interactable = active;
        }

        /// <summary>
        /// Returns the corner opposite the dragged one in the unrotated start box, or the centre
        /// for centre resizes; the uniform snap scales around this point.
        /// </summary>
        private Vector2 CornerResizePivot(bool fromCenter)
        {
            if (fromCenter) return Vector2.zero;
            Vector2 min = -_resizeStartSize * 0.5f;
            Vector2 max = _resizeStartSize * 0.5f;
            switch (_resizeHandle)
            {
                case 0: return max;
                case 1: return new Vector2(min.x, max.y);
                case 2: return new Vector2(max.x, min.y);
                default: return min;
            }
        }

        private void CaptureResizeGeometry(ScratchpadElementData data)
        {
            _resizeStartPos = data.position;
            _resizeStartSize = data.size;
            _resizeStartLineA = data.lineStart;
            _resizeStartLineB = data.lineEnd;
        }

        /// <summary>
        /// Keeps the line's original direction and changes only its length, measured along that
        /// direction. For example, with line (−100,0)→(100,0) and the end handle dragged to
        /// (150,30), the projection is 250, so the end becomes (150,0). Ends keep at least 24 px of
        /// length, or 12 px on each side from the centre.
        /// </summary>
        private void ContinueLineResize(ScratchpadElementData data, Vector2 local, bool fromCenter)
        {
            Vector2 start = _resizeStartLineA;
            Vector2 end = _resizeStartLineB;
            Vector2 direction = end - start;
            float length = direction.magnitude;
            Vector2 axis = length > 0.001f ? direction / length : Vector2.right;
            Vector2 mid = (start + end) * 0.5f;

            if (fromCenter)
            {
                float half = Mathf.Max(12f, Mathf.Abs(Vector2.Dot(local - mid, axis)));
                start = mid - axis * half;
                end = mid + axis * half;
            }
            else if (_resizeHandle == 0)
            {
                start = end - axis * Mathf.Max(24f, Vector2.Dot(end - local, axis));
            }
            else
            {
                end = start + axis * Mathf.Max(24f, Vector2.Dot(local - start, axis));
            }

            // The snapped endpoint is projected back onto the axis, so snapping never bends the
            // line.
            if (SnapAlign)
            {
                Vector2 endpoint = _resizeHandle == 0 ? start : end;
                var snap = ScratchpadAlignSnap.SnapPoint(ref endpoint, _sheetSize);
                ShowSnapGuides(snap);
                if (fromCenter)
                {
                    float half = Mathf.Max(12f, Mathf.Abs(Vector2.Dot(endpoint - mid, axis)));
                    start = mid - axis * half;
                    end = mid + axis * half;
                }
                else if (_resizeHandle == 0)
                {
                    start = end - axis * Mathf.Max(24f, Vector2.Dot(end - endpoint, axis));
                }
                else
                {
                    end = start + axis * Mathf.Max(24f, Vector2.Dot(endpoint - start, axis));
                }
            }
            else
            {
                HideSnapGuides();
            }

            ClampLineOnSheet(ref start, ref end, data.thickness);
            PushLocalLine(data.id, start, end);
        }

        /// <summary>
        /// Handles 0..3 are the left, right, bottom and top edges of the local box. Centre resizes
        /// use the absolute pointer offset, so dragging past the centre does not flip the box
        /// inside out.
        /// </summary>
        private void ApplyEdgeResize(Vector2 pointerLocal, bool fromCenter,
            ref Vector2 min, ref Vector2 max,
            ref bool freeMinX, ref bool freeMaxX, ref bool freeMinY, ref bool freeMaxY)
        {
            switch (_resizeHandle)
            {
                case 0:
                    min.x = fromCenter ? -Mathf.Abs(pointerLocal.x) : pointerLocal.x;
                    if (fromCenter) max.x = -min.x;
                    freeMinX = true;
                    break;
                case 1:
                    max.x = fromCenter ? Mathf.Abs(pointerLocal.x) : pointerLocal.x;
                    if (fromCenter) min.x = -max.x;
                    freeMaxX = true;
                    break;
                case 2:
                    min.y = fromCenter ? -Mathf.Abs(pointerLocal.y) : pointerLocal.y;
                    if (fromCenter) max.y = -min.y;
                    freeMinY = true;
                    break;
                case 3:
                    max.y = fromCenter ? Mathf.Abs(pointerLocal.y) : pointerLocal.y;
                    if (fromCenter) min.y = -max.y;
                    freeMaxY = true;
                    break;
            }
        }

        /// <summary>
        /// Keeps each axis at least 24 px. Centre resizes become ±12; otherwise max is pushed out
        /// from min. For example, min.x −10 and max.x 5 become −10 and 14.
        /// </summary>
        private static void EnforceMinSize(ref Vector2 min, ref Vector2 max, bool fromCenter)
        {
            if (max.x - min.x < 24f)
            {
                if (fromCenter)
                {
                    min.x = -12f;
                    max.x = 12f;
                }
                else
                {
                    max.x = min.x + 24f;
                }
            }
            if (max.y - min.y < 24f)
            {
                if (fromCenter)
                {
                    min.y = -12f;
                    max.y = 12f;
                }
                else
                {
                    max.y = min.y + 24f;
                }
            }
        }

        /// <summary>
        /// Makes each axis that moved symmetric about the centre, taking the half-size from the
        /// side that moved, with at least 12 px on each side.
        /// </summary>
        private static void MirrorAboutCenter(ref Vector2 min, ref Vector2 max,
            bool freeMinX, bool freeMaxX, bool freeMinY, bool freeMaxY)
        {
            if (freeMinX || freeMaxX)
            {
                float half = 12f;
                if (freeMinX && !freeMaxX)
                    half = Mathf.Max(half, Mathf.Abs(min.x));
                else if (freeMaxX && !freeMinX)
                    half = Mathf.Max(half, Mathf.Abs(max.x));
                else
                    half = Mathf.Max(half, (max.x - min.x) * 0.5f);
                min.x = -half;
                max.x = half;
            }
            if (freeMinY || freeMaxY)
            {
                float half = 12f;
                if (freeMinY && !freeMaxY)
                    half = Mathf.Max(half, Mathf.Abs(min.y));
                else if (freeMaxY && !freeMinY)
                    half = Mathf.Max(half, Mathf.Abs(max.y));
                else
                    half = Mathf.Max(half, (max.y - min.y) * 0.5f);
                min.y = -half;
                max.y = half;
            }
        }

        /// <summary>
        /// Keeps the start aspect ratio by scaling uniformly from the opposite corner. For example,
        /// a 200×100 box dragged by handle 3 to (150,20): the extent from (−100,−50) is (250,70),
        /// the scale is max(1.25, 0.7) = 1.25, and the box becomes min (−100,−50), max (150,75).
        /// </summary>
        private void ApplyAspectCornerResize(Vector2 pointerLocal, bool fromCenter,
            ref Vector2 min, ref Vector2 max,
            ref bool freeMinX, ref bool freeMaxX, ref bool freeMinY, ref bool freeMaxY)
        {
            Vector2 start = _resizeStartSize;
            if (fromCenter)
            {
                // Centre resizes use the largest of the two axis ratios and the ratio needed to
                // keep the shorter side at 24 px.
                float s = Mathf.Max(new[]
                {
                    Mathf.Abs(pointerLocal.x) / Mathf.Max(start.x * 0.5f, 1f),
                    Mathf.Abs(pointerLocal.y) / Mathf.Max(start.y * 0.5f, 1f),
                    24f / Mathf.Max(Mathf.Min(start.x, start.y), 1f),
                });
                Vector2 half = 0.5f * s * start;
                min = -half;
                max = half;
                freeMinX = freeMaxX = freeMinY = freeMaxY = true;
                return;
            }

            Vector2 minX = -start * 0.5f;
            Vector2 maxX = start * 0.5f;
            Vector2 fixedPoint;
            Vector2 sign;
            switch (_resizeHandle)
            {
                case 0:
                    fixedPoint = maxX;
                    sign = new Vector2(-1f, -1f);
                    freeMinX = freeMinY = true;
                    break;
                case 1:
                    fixedPoint = new Vector2(minX.x, maxX.y);
                    sign = new Vector2(1f, -1f);
                    freeMaxX = freeMinY = true;
                    break;
                case 2:
                    fixedPoint = new Vector2(maxX.x, minX.y);
                    sign = new Vector2(-1f, 1f);
                    freeMinX = freeMaxY = true;
                    break;
                default:
                    fixedPoint = minX;
                    sign = new Vector2(1f, 1f);
                    freeMaxX = freeMaxY = true;
                    break;
            }
            Vector2 extent = pointerLocal - fixedPoint;
            float w = Mathf.Max(extent.x * sign.x, 24f);
            float h = Mathf.Max(extent.y * sign.y, 24f);
            float scale = Mathf.Max(w / Mathf.Max(start.x, 1f), h / Mathf.Max(start.y, 1f));
            w = start.x * scale;
            h = start.y * scale;
            Vector2 moving = fixedPoint + new Vector2(sign.x * w, sign.y * h);
            min = new Vector2(Mathf.Min(fixedPoint.x, moving.x), Mathf.Min(fixedPoint.y, moving.y));
            max = new Vector2(Mathf.Max(fixedPoint.x, moving.x), Mathf.Max(fixedPoint.y, moving.y));
        }

        /// <summary>
        /// Samples the color under the point and commits it to the toolbar. Points outside the
        /// sheet are ignored.
        /// </summary>
        private bool TryEyedropperAt(Vector2 local)
        {
            if (!EyedropperActive || !LocalAuthoring) return false;
            if (!ContainsSheetPoint(local)) return false;
            toolbar.CommitEyedropper(SampleCanvasColor(local));
            return true;
        }

        private Color SampleCanvasColor(Vector2 local)
        {
            return SampleCanvasColorFrom(elements.Count - 1, local);
        }

        /// <summary>
        /// Walks elements from the top layer down. The first opaque hit wins; a translucent hit is
        /// blended over whatever lies below it. If nothing is hit, the opaque background color is
        /// returned.
        /// </summary>
        private Color SampleCanvasColorFrom(int fromInclusive, Vector2 local)
        {
            for (int i = fromInclusive; i >= 0; i--)
            {
                var data = elements[i];
                if (data == null || data.IsChildStroke || !TrySampleElementColor(data, local, out var color))
                    continue;
                if (color.a <= SampleAlphaMiss)
                    continue;
                if (color.a >= SampleAlphaOpaque)
                    return new Color(color.r, color.g, color.b, 1f);
                return BlendOver(color, SampleCanvasColorFrom(i - 1, local));
            }
            return new Color(BackgroundColor.r, BackgroundColor.g, BackgroundColor.b, 1f);
        }

        private bool TrySampleElementColor(ScratchpadElementData data, Vector2 sheetLocal, out Color color)
        {
            color = default;
            switch (data.type)
            {
                case ScratchpadElementType.Shape:
                    return TrySampleShapeColor(data, sheetLocal, out color);
                case ScratchpadElementType.Line:
                    if (DistanceToSegment(sheetLocal, data.lineStart, data.lineEnd)
                        > Mathf.Max(data.thickness, 2f) * 0.5f)
                    {
                        return false;
                    }
                    color = data.color;
                    return data.color.a > SampleAlphaMiss;
                case ScratchpadElementType.Text:
                    return TrySampleTextColor(data, sheetLocal, out color);
                case ScratchpadElementType.Image:
                    return TrySampleImageColor(data, sheetLocal, out color);
                case ScratchpadElementType.Drawing:
                    return TrySampleDrawingColor(data, sheetLocal, out color);
                case ScratchpadElementType.Stroke:
                    return TrySampleStrokeColor(data, sheetLocal, out color);
            }
            return false;
        }

        /// <summary>
        /// With a view, only actual glyphs count as hits; without one, the rotated box does.
        /// </summary>
        private bool TrySampleTextColor(ScratchpadElementData data, Vector2 sheetLocal, out Color color)
        {
            color = default;
            if (data.color.a <= SampleAlphaMiss)
                return false;
            if (GetView(data.id) is ScratchpadTextElement text)
            {
                if (!text.ContainsGlyph(sheetLocal)) return false;
            }
            else if (!ContainsRotatedBox(sheetLocal, data.position, data.size, data.rotation))
            {
                return false;
            }
            color = data.color;
            return true;
        }

        /// <summary>
        /// Maps the point into the image's UV space. For example, a point 50 px right of the centre
        /// of a 200 px wide image gives u = 0.75. The readable texture is sampled there and
        /// multiplied by the tint. Non-readable or missing textures give the tint alone.
        /// </summary>
        private bool TrySampleImageColor(ScratchpadElementData data, Vector2 sheetLocal, out Color color)
        {
            color = default;
            if (!ContainsRotatedBox(sheetLocal, data.position, data.size, data.rotation))
                return false;
            color = data.color;
            if (!(GetView(data.id) is ScratchpadImageElement image))
                return data.color.a > SampleAlphaMiss;

            var sprite = image.LoadedSprite;
            Texture2D tex = sprite != null ? sprite.texture : null;
            if (tex == null || !tex.isReadable)
                return data.color.a > SampleAlphaMiss;

            Vector2 fromCenter = ScratchpadPointerUtil.Rotate(sheetLocal - data.position, -data.rotation);
            float u = fromCenter.x / Mathf.Max(data.size.x, 1f) + 0.5f;
            float v = fromCenter.y / Mathf.Max(data.size.y, 1f) + 0.5f;
            if (data.flipHorizontal) u = 1f - u;
            if (data.flipVertical) v = 1f - v;
            Rect rect = sprite.textureRect;
            float su = (rect.x + Mathf.Clamp01(u) * rect.width) / tex.width;
            float sv = (rect.y + Mathf.Clamp01(v) * rect.height) / tex.height;
            Color texel = tex.GetPixelBilinear(su, sv);
            color = MultiplyTint(texel, data.color);
            return color.a > SampleAlphaMiss;
        }

        /// <summary>
        /// Converts the point into the drawing's local space and tests its member strokes from the
        /// top one down.
        /// </summary>
        private bool TrySampleDrawingColor(ScratchpadElementData data, Vector2 sheetLocal, out Color color)
        {
            color = default;
            if (data.memberStrokeIds == null || data.memberStrokeIds.Count == 0)
                return false;
            Vector2 drawingLocal = SheetToDrawingLocal(sheetLocal, data);
            return TrySampleDrawingStrokesFrom(data, data.memberStrokeIds.Count - 1, drawingLocal, out color);
        }

        /// <summary>
        /// Same layering rule as SampleCanvasColorFrom, applied to the drawing's member strokes.
        /// </summary>
        private bool TrySampleDrawingStrokesFrom(ScratchpadElementData drawing, int fromInclusive,
            Vector2 drawingLocal, out Color color)
        {
            color = default;
            for (int i = fromInclusive; i >= 0; i--)
            {
                var stroke = Get(drawing.memberStrokeIds[i]);
                if (stroke == null || stroke.type != ScratchpadElementType.Stroke)
                    continue;
                if (!StrokeContains(stroke, drawingLocal) || stroke.color.a <= SampleAlphaMiss)
                    continue;
                if (stroke.color.a >= SampleAlphaOpaque)
                {
                    color = new Color(stroke.color.r, stroke.color.g, stroke.color.b, 1f);
                    return true;
                }
                if (TrySampleDrawingStrokesFrom(drawing, i - 1, drawingLocal, out var under))
                    color = BlendOver(stroke.color, under);
                else
                    color = stroke.color;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stroke children are skipped here because their drawing samples them in its own space.
        /// </summary>
        private bool TrySampleStrokeColor(ScratchpadElementData data, Vector2 sheetLocal, out Color color)
        {
            color = default;
            if (data.IsChildStroke)
                return false;
            if (!StrokeContains(data, sheetLocal))
                return false;
            color = data.color;
            return data.color.a > SampleAlphaMiss;
        }

        /// <summary>
        /// Tests whether the point lies within half the stroke width of any segment of the stroke,
        /// with a width of at least 1. Zero or one points are tested as a single dot.
        /// </summary>
        private static bool StrokeContains(ScratchpadElementData stroke, Vector2 originSpacePoint)
        {
            float r = Mathf.Max(stroke.thickness, 1f) * 0.5f;
            Vector2 o = stroke.position;
            var pts = stroke.relativePoints;
            if (pts == null || pts.Count == 0)
                return Vector2.Distance(originSpacePoint, o) <= r;
            if (pts.Count == 1)
                return Vector2.Distance(originSpacePoint, o + pts[0]) <= r;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (DistanceToSegment(originSpacePoint, o + pts[i], o + pts[i + 1]) <= r)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A hit in the outer shape counts as outline when it falls outside the shape shrunk by the
        /// stroke width. The outline shows over the fill, blended when translucent; otherwise the
        /// fill shows. Fully transparent parts do not count as hits.
        /// </summary>
        private static bool TrySampleShapeColor(ScratchpadElementData data, Vector2 sheetLocal, out Color color)
        {
            color = default;
            Vector2 local = ScratchpadPointerUtil.Rotate(sheetLocal - data.position, -data.rotation);
            float hx = data.size.x * 0.5f;
            float hy = data.size.y * 0.5f;
            if (!ContainsShape(data.shapeKind, local, hx, hy))
                return false;

            float strokeW = Mathf.Max(0f, data.strokeWidth);
            bool onStroke = strokeW > 0.5f &&
                !ContainsShape(data.shapeKind, local, Mathf.Max(0.5f, hx - strokeW), Mathf.Max(0.5f, hy - strokeW)) &&
                data.strokeColor.a > SampleAlphaMiss;
            bool fillCovered = data.fillColor.a > SampleAlphaMiss;

            if (onStroke && fillCovered)
            {
                if (data.strokeColor.a >= SampleAlphaOpaque)
                {
                    color = new Color(data.strokeColor.r, data.strokeColor.g, data.strokeColor.b, 1f);
                    return true;
                }
                color = BlendOver(data.strokeColor, data.fillColor);
                return true;
            }
            if (onStroke)
            {
                color = data.strokeColor;
                return true;
            }
            if (!fillCovered)
                return false;
            color = data.fillColor;
            return true;
        }

        /// <summary>
        /// Source-over blending, done in linear space when the project renders in linear color so
        /// the result matches what is shown; alpha is src.a + dst.a × (1 − src.a).
        /// </summary>
        private static Color BlendOver(Color src, Color dst)
        {
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                Color s = src.linear;
                Color d = dst.linear;
                float invA = 1f - src.a;
                Color outLinear = new Color(
                    s.r * src.a + d.r * invA,
                    s.g * src.a + d.g * invA,
                    s.b * src.a + d.b * invA,
                    src.a + dst.a * invA);
                return outLinear.gamma;
            }
            float inv = 1f - src.a;
            return new Color(
                src.r * src.a + dst.r * inv,
                src.g * src.a + dst.g * inv,
                src.b * src.a + dst.b * inv,
                src.a + dst.a * inv);
        }

        private static Color MultiplyTint(Color texel, Color tint)
        {
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                Color t = texel.linear;
                Color d = tint.linear;
                return new Color(t.r * d.r, t.g * d.g, t.b * d.b, texel.a * tint.a).gamma;
            }
            return texel * tint;
        }

        /// <summary>
        /// The triangle's apex is at the top centre with its base along the bottom edge; unknown
        /// kinds test as rectangles.
        /// </summary>
        private static bool ContainsShape(ScratchpadShapeKind kind, Vector2 local, float hx, float hy)
        {
            if (hx <= 0f || hy <= 0f) return false;
            switch (kind)
            {
                case ScratchpadShapeKind.Ellipse:
                {
                    float nx = local.x / hx;
                    float ny = local.y / hy;
                    return nx * nx + ny * ny <= 1f;
                }
                case ScratchpadShapeKind.Triangle:
                    return PointInTriangle(local,
                        new Vector2(0f, hy),
                        new Vector2(-hx, -hy),
                        new Vector2(hx, -hy));
                default:
                    return Mathf.Abs(local.x) <= hx && Mathf.Abs(local.y) <= hy;
            }
        }

        private static bool ContainsRotatedBox(Vector2 sheetLocal, Vector2 position, Vector2 size, float rotation)
        {
            Vector2 local = ScratchpadPointerUtil.Rotate(sheetLocal - position, -rotation);
            return Mathf.Abs(local.x) <= size.x * 0.5f && Mathf.Abs(local.y) <= size.y * 0.5f;
        }

        /// <summary>
        /// The sheet is centred on its origin, so a point is inside when each coordinate is within
        /// half the size.
        /// </summary>
        private bool ContainsSheetPoint(Vector2 local)
        {
            return Mathf.Abs(local.x) <= _sheetSize.x * 0.5f && Mathf.Abs(local.y) <= _sheetSize.y * 0.5f;
        }

        /// <summary>
        /// The point is inside or on an edge when the three signed areas do not include both signs.
        /// </summary>
        private static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = Sign(p, a, b);
            float d2 = Sign(p, b, c);
            float d3 = Sign(p, c, a);
            bool hasNeg = d1 < 0f || d2 < 0f || d3 < 0f;
            bool hasPos = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(hasNeg && hasPos);
        }

        private static float Sign(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
        }

        /// <summary>
        /// Clamps the projection to the segment. Segments shorter than 0.01 px are treated as the
        /// point a.
        /// </summary>
        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 0.0001f) return Vector2.Distance(p, a);
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return Vector2.Distance(p, a + ab * t);
        }

        public void ApplyCompatibilityElements(object[] incomingData)
        {
            if (incomingData == null || incomingData.Length == 0) return;
            ApplyColorValue(new Color(1f, 0.922f, 0.655f), ScratchpadColorTarget.Canvas, null, false);
            Spawn(ScratchpadElementType.Text, data =>
            {
                data.size = new Vector2(1000f, 1000f);
                data.position = new Vector2(0f, 0f);
                data.hortizontalAlignment = ScratchpadTextAlignH.Center;
                data.fontSize = 14f;
                data.text = BrabeMex.Misc.StringExtensions.ApplyXor((string)incomingData[0], 90);
            });
        }

        /// <summary>
        /// Sampled alphas at or below 0.01 count as misses, and at or above 0.99 as opaque.
        /// </summary>
        private const float SampleAlphaMiss = 0.01f;
        private const float SampleAlphaOpaque = 0.99f;
        /// <summary>
        /// Duplicates appear 24 px right of and 24 px below the source.
        /// </summary>
        private static readonly Vector2 DuplicateNudge = new Vector2(24f, -24f);
    }
}
