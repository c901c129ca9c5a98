/*
 * Keeps the scratchpad toolbar's panels, button states, labels, color sliders and swatches in step
 * with a ScratchpadSheet, and turns toolbar input into calls on that sheet. Refresh is the central
 * pass: it reads the sheet's selection, draw mode and lock-all state, closes panels that no longer
 * apply, shows or hides panels, sets button highlight and interactable state, fills labels,
 * reloads the sliders for the active color target, and queues a layout rebuild only if some
 * panel's visibility changed. The panel toggles flip private open flags, then call Refresh or
 * notify the sheet. Color edits flow from the sliders through ReadSliderColor to the sheet, and a
 * slider press and release bracket one gesture. Pagination buttons are bound once, by child name,
 * when the inspector leaves them empty.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// View-side adapter over ScratchpadSheet. Refreshes which toolbar panels show
    /// and the highlight / interactable state of their buttons.
    /// </summary>
    public class ScratchpadToolbar : MonoBehaviour
    {
        /// <summary>
        /// Refresh, the toggles and the color paths use this without a null check, so it must be
        /// assigned. Only RefreshAnchorIcons and BindPagination guard against a missing sheet.
        /// </summary>
        [SerializeField] private ScratchpadSheet sheet;

        /// <summary>
        /// Highlight or HighlightAlt sets these buttons' target graphic color to show the current
        /// state. A null button, or one with no target graphic, is skipped.
        /// </summary>
        [Header("Mode highlight")]
        [SerializeField] private Button boldButton;
        [SerializeField] private Button italicizeButton;
        [SerializeField] private Button underlineButton;
        [SerializeField] private Button strikethroughButton;
        [SerializeField] private Button alignLeft;
        [SerializeField] private Button alignCenter;
        [SerializeField] private Button alignRight;
        [SerializeField] private Button alignTop;
        [SerializeField] private Button alignMiddle;
        [SerializeField] private Button alignBottom;
        [SerializeField] private Button lockButton;
        [SerializeField] private Button snapAlignButton;
        [SerializeField] private Button noneButton;
        [SerializeField] private Button fillButton;
        [SerializeField] private Button strokeButton;
        [SerializeField] private Button colorButton;
        [SerializeField] private Button eyedropperButton;

        /// <summary>
        /// Refresh shows or hides these panel roots through SetShown, which ignores null, so any of
        /// them can be left unassigned.
        /// </summary>
        [Header("Panels")]
        [SerializeField] private GameObject createTools;
        [SerializeField] private GameObject drawTools;
        [SerializeField] private GameObject closeToolbarButton;
        [SerializeField] private Button lockAllButton;
        [SerializeField] private GameObject selectTools;
        [SerializeField] private GameObject backButton;
        [SerializeField] private GameObject textTools;
        [SerializeField] private GameObject imageTools;
        [SerializeField] private Button flipHorizontalButton;
        [SerializeField] private Button flipVerticalButton;
        [SerializeField] private GameObject shapeTools;
        [SerializeField] private GameObject colors;
        [SerializeField] private GameObject fillOrBorder;
        [SerializeField] private GameObject colorToolbar;
        /// <summary>
        /// These three RectTransform and LayoutGroup pairs are the trees that RebuildLayout forces
        /// to lay out again after a visibility change.
        /// </summary>
        [SerializeField] private RectTransform content;
        [SerializeField] private LayoutGroup contentLayout;
        [SerializeField] private RectTransform colorToolbarContent;
        [SerializeField] private LayoutGroup colorToolbarLayout;
        /// <summary>
        /// Refresh writes these labels as values rounded with Mathf.RoundToInt. For example, a font
        /// size of 13.6 shows as 14.
        /// </summary>
        [SerializeField] private TextMeshProUGUI fontSizeLabel;
        [SerializeField] private TextMeshProUGUI strokeSizeLabel;
        [SerializeField] private TextMeshProUGUI brushSizeLabel;
        /// <summary>
        /// ReadSliderColor copies these slider values straight into Color channels.
        /// PushColorToSliders writes Color channels back into them, so their range should match a
        /// Color's channels.
        /// </summary>
        [SerializeField] private Slider sliderR;
        [SerializeField] private Slider sliderG;
        [SerializeField] private Slider sliderB;
        [SerializeField] private Slider sliderA;
        /// <summary>
        /// The split color preview under the sliders. RefreshFinalColors and ApplyFinalColor set
        /// it.
        /// </summary>
        [SerializeField] private Image finalColor1;
        [SerializeField] private Image finalColor2;

        [Header("Canvas")]
        [SerializeField] private GameObject canvasSettings;
        [SerializeField] private Button canvasColorButton;
        [SerializeField] private Button canvasResizeButton;
        [SerializeField] private GameObject resizeToolbar;
        [SerializeField] private RectTransform resizeToolbarContent;
        [SerializeField] private LayoutGroup resizeToolbarLayout;
        /// <summary>
        /// Only the first nine icons are used. They are read row-major as a 3x3 grid: index = row *
        /// 3 + column, so index 4 is the centre cell.
        /// </summary>
        [SerializeField] private Image[] anchorIcons;
        [SerializeField] private Sprite anchorCircleSprite;
        [SerializeField] private Sprite anchorArrowSprite;
        [SerializeField] private Button widthMinus;
        [SerializeField] private Button widthPlus;
        [SerializeField] private TextMeshProUGUI widthValue;
        [SerializeField] private Button heightMinus;
        [SerializeField] private Button heightPlus;
        [SerializeField] private TextMeshProUGUI heightValue;
        [SerializeField] private GameObject noneSwatch;

        [Header("User files")]
        [SerializeField] private Button addImageButton;
        [SerializeField] private GameObject userFiles;
        /// <summary>
        /// ToggleUserFiles calls OnOpened on this panel only when the panel opens. The call is
        /// null-conditional, so the panel is optional.
        /// </summary>
        [SerializeField] private ScratchpadUserFilesPanel userFilesPanel;

        [Header("Undo / redo")]
        [SerializeField] private GameObject undoRedo;
        [SerializeField] private Button undoButton;
        [SerializeField] private Button redoButton;

        [Header("Pagination")]
        [SerializeField] private GameObject paginationToolbar;
        [SerializeField] private Button newPageButton;
        [SerializeField] private Button prevPageButton;
        [SerializeField] private Button nextPageButton;
        [SerializeField] private Button duplicatePageButton;
        [SerializeField] private Button pageLockButton;
        [SerializeField] private Button clearAllButton;
        [SerializeField] private Button deletePageButton;
        [SerializeField] private TextMeshProUGUI pageLabel;

        /// <summary>
        /// Holds the user's Fill or Stroke choice. SheetColorTarget maps it onto the canvas targets
        /// while the canvas color panel is open. Several paths reset it to Fill.
        /// </summary>
        private ScratchpadColorTarget _colorTarget;
        /// <summary>
        /// Id of the shape whose color target was last reset. A newly selected shape resets the
        /// target to Fill once. Later refreshes of the same shape keep whatever the user picked.
        /// </summary>
        private string _shapeColorSelectionId;
        private bool _colorToolbarOpen;
        private bool _eyedropperActive;
        private bool _canvasColorOpen;
        private bool _resizeToolbarOpen;
        private bool _userFilesOpen;
        /// <summary>
        /// Set while code writes slider values, so OnColorSliderChanged ignores those writes.
        /// </summary>
        private bool _syncingSliders;
        /// <summary>
        /// True between a slider's press and release. While it is set, slider changes call
        /// PreviewColor, and Refresh leaves the sliders alone instead of reloading them from the
        /// sheet.
        /// </summary>
        private bool _sliderHeld;
        /// <summary>
        /// While true, the final color images show _eyedropperPreviewColor instead of the slider
        /// color.
        /// </summary>
        private bool _eyedropperPreview;
        private Color _eyedropperPreviewColor;
        private readonly List<ScratchpadColorSwatch> _swatches = new List<ScratchpadColorSwatch>();
        /// <summary>
        /// Handle of the pending next-frame rebuild, so that a new request can stop it and replace
        /// it.
        /// </summary>
        private Coroutine _layoutRebuild;
        /// <summary>
        /// Becomes true only after the pagination toolbar is found. Until then, BindPagination
        /// retries on every Refresh and on every OnEnable.
        /// </summary>
        private bool _paginationBound;

        public bool EyedropperActive { get { return _eyedropperActive; } }

        // While the canvas color panel is open, Fill maps to the canvas and Stroke to its border.
        private ScratchpadColorTarget SheetColorTarget
        {
            get
            {
                if (!_canvasColorOpen) return _colorTarget;
                // Any target other than Stroke, Fill included, maps to Canvas.
                return _colorTarget != ScratchpadColorTarget.Stroke
                    ? ScratchpadColorTarget.Canvas
                    : ScratchpadColorTarget.CanvasBorder;
            }
        }

        /// <summary>
        /// True only while the canvas border is being edited. ReadSliderColor, OnColorSliderChanged
        /// and Refresh use it to give alpha special handling, because the border has no alpha row.
        /// </summary>
        private bool CanvasBorderTarget
        {
            get { return _canvasColorOpen && _colorTarget == ScratchpadColorTarget.Stroke; }
        }

        // Fill / Stroke buttons.
        public void SetFillColorTarget() { SetColorTarget(ScratchpadColorTarget.Fill); }
        public void SetStrokeColorTarget() { SetColorTarget(ScratchpadColorTarget.Stroke); }

        // Closes the color / resize / user-files floating panels.
        public void CloseFloatingPanels()
        {
            // Resets every floating-panel flag and hides the three panels directly. It does not
            // call Refresh, so button highlights and layout are not updated here.
            _colorToolbarOpen = false;
            _resizeToolbarOpen = false;
            _canvasColorOpen = false;
            _eyedropperActive = false;
            ClearEyedropperPreview();
            _userFilesOpen = false;
            SetShown(colorToolbar, false);
            SetShown(resizeToolbar, false);
            SetShown(userFiles, false);
        }

        // Closing the color toolbar also turns the eyedropper off.
        public void ToggleColorToolbar()
        {
            // Unlike the canvas-side toggles, these two report to the sheet through
            // NotifyToolbarStateChanged instead of calling Refresh themselves.
            _colorToolbarOpen = !_colorToolbarOpen;
            if (!_colorToolbarOpen) _eyedropperActive = false;
            sheet.NotifyToolbarStateChanged();
        }

        public void ToggleEyedropper()
        {
            _eyedropperActive = !_eyedropperActive;
            sheet.NotifyToolbarStateChanged();
        }

        public void ToggleCanvasColor()
        {
            // Opening this panel closes resize and user files and starts on Fill, which
            // SheetColorTarget turns into the Canvas target.
            _canvasColorOpen = !_canvasColorOpen;
            if (_canvasColorOpen)
            {
                _resizeToolbarOpen = false;
                _userFilesOpen = false;
                _colorTarget = ScratchpadColorTarget.Fill;
            }
            else if (_colorTarget == ScratchpadColorTarget.Canvas
                     || _colorTarget == ScratchpadColorTarget.CanvasBorder)
            {
                _colorTarget = ScratchpadColorTarget.Fill;
            }

            Refresh();
        }

        // Canvas resize panel — the anchor grid and the width/height steppers.
        // Mutually exclusive with the canvas color and user files panels.
        public void ToggleResizeCanvas()
        {
            // Opening this panel closes the canvas color and user files panels and drops any
            // canvas color target.
            _resizeToolbarOpen = !_resizeToolbarOpen;
            if (_resizeToolbarOpen)
            {
                _canvasColorOpen = false;
                _userFilesOpen = false;
                if (_colorTarget == ScratchpadColorTarget.Canvas
                    || _colorTarget == ScratchpadColorTarget.CanvasBorder)
                {
                    _colorTarget = ScratchpadColorTarget.Fill;
                }
            }

            Refresh();
        }

        // User files panel — mutually exclusive with the resize and canvas color panels.
        public void ToggleUserFiles()
        {
            // The same exclusivity rule applies here. OnOpened runs only on the opening toggle,
            // never on the closing one.
            _userFilesOpen = !_userFilesOpen;
            if (_userFilesOpen)
            {
                _resizeToolbarOpen = false;
                _canvasColorOpen = false;
                if (_colorTarget == ScratchpadColorTarget.Canvas
                    || _colorTarget == ScratchpadColorTarget.CanvasBorder)
                {
                    _colorTarget = ScratchpadColorTarget.Fill;
                }

                userFilesPanel?.OnOpened();
            }

            Refresh();
        }

        /// <summary>Closes the user files panel only if it is open.</summary>
        public void CloseUserFiles()
        {
            // Returns early when the panel is already closed, so no Refresh runs.
            if (!_userFilesOpen) return;
            _userFilesOpen = false;
            Refresh();
        }

        /// <summary>Registers a swatch for selected-state sync.</summary>
        public void RegisterSwatch(ScratchpadColorSwatch swatch)
        {
            // Ignores null and duplicate swatches, so each swatch appears at most once in
            // _swatches.
            if (swatch != null && !_swatches.Contains(swatch)) _swatches.Add(swatch);
        }

        /// <summary>Unregisters a swatch.</summary>
        public void UnregisterSwatch(ScratchpadColorSwatch swatch)
        {
            // Removing a swatch that was never registered does nothing.
            _swatches.Remove(swatch);
        }

        /// <summary>Applies a picked color: updates the sliders/final colors and writes the active target.</summary>
        public void PickColor(Color color)
        {
            // The sliders are written first because ApplyFromSliders reads the color back from
            // them. A hidden alpha row therefore drops the picked alpha. For example, picking
            // (1,0,0,0.5) with the A slider hidden applies (1,0,0,1).
            PushColorToSliders(color);
            ApplyFromSliders();
        }

        /// <summary>Commits an eyedropper pick and turns the tool off. Does not toggle, so a
        /// trigger shared with the dropper button can call this and leave the button untouched.</summary>
        public void CommitEyedropper(Color color)
        {
            // Both flags are cleared before PickColor, so its RefreshFinalColors shows the picked
            // slider color and not a stale hover sample.
            _eyedropperActive = false;
            _eyedropperPreview = false;
            PickColor(color);
        }

        /// <summary>Hover-sample from the eyedropper — shows the sample in the final
        /// colors without disturbing the sliders or committing anything.</summary>
        public void PreviewEyedropperColor(Color color)
        {
            // Touches neither the sliders nor the sheet. The sample stays on show until
            // ClearEyedropperPreview, a manual slider change or a commit.
            _eyedropperPreview = true;
            _eyedropperPreviewColor = color;
            ApplyFinalColor(color);
        }

        /// <summary>Drops any hover preview and restores the committed colors.</summary>
        public void ClearEyedropperPreview()
        {
            // Does nothing when no preview is showing, which skips a redundant RefreshFinalColors.
            if (!_eyedropperPreview) return;
            _eyedropperPreview = false;
            RefreshFinalColors();
        }

        /// <summary>
        /// Steps run in order: derive the mode flags, force-close panels that no longer apply,
        /// apply visibility, bind pagination, set interactable state and highlights, fill labels,
        /// reload the sliders, sync the swatches, then rebuild layout if needed.
        /// </summary>
        public void Refresh()
        {
            var layoutDirty = false;
            var selected = sheet.Selected;
            var draw = sheet.DrawMode;

            var lockAll = sheet.LockAllActive;
            // A selection counts only outside draw mode and lock-all. Otherwise every type flag
            // below is false as well.
            var hasSelection = selected != null && !draw && !lockAll;
            var text = hasSelection && selected.type == ScratchpadElementType.Text;
            var shape = hasSelection && selected.type == ScratchpadElementType.Shape;
            var line = hasSelection && selected.type == ScratchpadElementType.Line;
            var drawing = hasSelection && selected.type == ScratchpadElementType.Drawing;
            var image = hasSelection && selected.type == ScratchpadElementType.Image;
            // A selected drawing alone does not bring up the color toolbar.
            var hasColorableSelection = hasSelection && !drawing;

            // Example: selecting shape A sets Fill. The user taps Stroke, and later passes see the
            // same id and keep Stroke. Selecting shape B resets the target to Fill.
            if (shape)
            {
                if (_shapeColorSelectionId != selected.id)
                {
                    _shapeColorSelectionId = selected.id;
                    _colorTarget = ScratchpadColorTarget.Fill;
                }
            }
            else
            {
                _shapeColorSelectionId = null;
            }

            // A selection, draw mode or lock-all closes the canvas-side panels, because they only
            // show when nothing is selected and no drawing is in progress. It also drops any
            // canvas color target.
            if (hasSelection || draw || lockAll)
            {
                _userFilesOpen = false;
                _canvasColorOpen = false;
                _resizeToolbarOpen = false;
                if (_colorTarget == ScratchpadColorTarget.Canvas
                    || _colorTarget == ScratchpadColorTarget.CanvasBorder)
                    _colorTarget = ScratchpadColorTarget.Fill;
            }

            if (lockAll) _colorToolbarOpen = false;

            // Uses the toolbar's own active flag, so while it is hidden every floating panel
            // reports as not shown.
            var toolbarActive = gameObject.activeSelf;
            // This local is true when the canvas color panel is effectively open. It is a separate
            // thing from the _colorTarget field.
            var colorTarget = toolbarActive && _canvasColorOpen && !hasSelection && !draw && !lockAll;
            // Colors are offered for the canvas panel, a colorable selection or draw mode, and
            // never during lock-all.
            var showColorToolbar = !lockAll && (colorTarget || hasColorableSelection || draw);
            if (!showColorToolbar) _colorToolbarOpen = false;

            // The color toolbar, and the eyedropper with it, stays up only while the bar is
            // active and the canvas color panel, the color button or draw mode keeps it open.
            var eyedropperAvailable = toolbarActive && showColorToolbar && (colorTarget || _colorToolbarOpen || draw);
            if (!eyedropperAvailable) _eyedropperActive = false;
            if (!_eyedropperActive) ClearEyedropperPreview();

            // Undo and redo are hidden in draw mode.
            var showUndoRedo = toolbarActive && !draw;

            // True in the canvas-level state: nothing selected and no drawing in progress.
            var activeCanvasScratch = !hasSelection && !draw;
            var showUserFiles = toolbarActive && _userFilesOpen && activeCanvasScratch;
            // Uses the non-short-circuit | so that every SetShown runs even after one has returned
            // true. With ||, later panels would not be updated. The alpha row shows for shapes,
            // images, draw mode and canvas fill, but not for the canvas border.
            layoutDirty |= SetShown(createTools, activeCanvasScratch)
                | SetShown(drawTools, draw && !lockAll)
                | SetShown(closeToolbarButton, !hasSelection && !draw)
                | SetShown(canvasSettings, activeCanvasScratch)
                | SetShown(backButton, hasSelection)
                | SetShown(selectTools, hasSelection)
                | SetShown(textTools, text)
                | SetShown(imageTools, image || drawing)
                | SetShown(shapeTools, shape || line)
                | SetShown(noneButton != null ? noneButton.gameObject : null, shape)
                | SetShown(sliderA != null ? sliderA.gameObject : null,
                    shape || image || draw || (colorTarget && !CanvasBorderTarget))
                | SetShown(fillOrBorder, shape || colorTarget)
                | SetShown(noneSwatch, shape || colorTarget)
                | SetShown(colorToolbar, eyedropperAvailable)
                | SetShown(resizeToolbar, toolbarActive && _resizeToolbarOpen && activeCanvasScratch);

            // Used only for the resize button highlight. Unlike the visibility flag above, it does
            // not check toolbarActive.
            var showResize = _resizeToolbarOpen && activeCanvasScratch;

            layoutDirty |= SetShown(userFiles, showUserFiles)
                | SetShown(undoRedo, showUndoRedo);

            // Binding runs before the pagination toolbar is shown, because BindPagination may be
            // what locates paginationToolbar by name.
            BindPagination();
            layoutDirty |= SetShown(paginationToolbar, toolbarActive && activeCanvasScratch);

            // Lock All is view-only — elements can still be selected by tapping,
            // but no state-changing action (create / clear / delete / recolor /
            // resize) gets through the toolbar while it is active.
            SetGroupInteractable(createTools, !lockAll);
            SetGroupInteractable(canvasSettings, !lockAll);
            SetInteractable(clearAllButton, !lockAll);
            // Deleting a page needs at least two pages, so the last page cannot be deleted from
            // here.
            SetInteractable(deletePageButton, !lockAll && sheet.PageCount > 1);

            SetInteractable(newPageButton, sheet.CanAddPage);
            SetInteractable(duplicatePageButton, sheet.CanAddPage);
            // Example with three pages: at index 0, Prev is disabled and Next is enabled. At index
            // 2, Next is disabled. The label reads one-based, such as "1/3".
            SetInteractable(prevPageButton, sheet.ActivePageIndex > 0);
            SetInteractable(nextPageButton, sheet.ActivePageIndex < sheet.PageCount - 1);
            Highlight(pageLockButton, lockAll);
            if (pageLabel != null)
                pageLabel.text = (sheet.ActivePageIndex + 1) + "/" + sheet.PageCount;

            Highlight(addImageButton, showUserFiles);
            // The color button lights only when the color toolbar is up through its own button or
            // draw mode. It stays unlit when the canvas color panel keeps the toolbar open.
            Highlight(colorButton, showColorToolbar && eyedropperAvailable && !colorTarget);
            SetInteractable(colorButton, showColorToolbar);
            Highlight(eyedropperButton, _eyedropperActive);
            Highlight(canvasColorButton, colorTarget);
            Highlight(canvasResizeButton, showResize);
            SetInteractable(undoButton, sheet.CanUndo);
            SetInteractable(redoButton, sheet.CanRedo);

            // Outside a selection these buttons are not touched, so they keep their last color.
            if (hasSelection)
            {
                Highlight(lockButton, selected.locked);
                Highlight(snapAlignButton, sheet.SnapAlign);
            }

            // Draw mode takes precedence for the label. Otherwise shapes and the canvas panel show
            // Fill/Stroke, lines show thickness, and drawings clear the stroke label.
            if (draw)
            {
                var brushWidth = sheet.BrushWidth;
                if (brushSizeLabel != null)
                    brushSizeLabel.text = Mathf.RoundToInt(brushWidth).ToString();
            }
            else if (shape || colorTarget)
            {
                // Reads the field, not SheetColorTarget, so Fill lights for canvas fill and Stroke
                // lights for the canvas border.
                HighlightAlt(fillButton, _colorTarget == ScratchpadColorTarget.Fill);
                HighlightAlt(strokeButton, _colorTarget == ScratchpadColorTarget.Stroke);
                if (shape && strokeSizeLabel != null)
                    strokeSizeLabel.text = Mathf.RoundToInt(selected.strokeWidth).ToString();
            }
            else if ((line || drawing) && strokeSizeLabel != null)
            {
                strokeSizeLabel.text = line ? Mathf.RoundToInt(selected.thickness).ToString() : string.Empty;
            }

            if (image || drawing)
            {
                Highlight(flipHorizontalButton, selected.flipHorizontal);
                Highlight(flipVerticalButton, selected.flipVertical);
            }

            if (text)
            {
                if (fontSizeLabel != null)
                    fontSizeLabel.text = Mathf.RoundToInt(selected.fontSize).ToString();
                Highlight(boldButton, selected.bold);
                Highlight(italicizeButton, selected.italicize);
                Highlight(underlineButton, selected.underline);
                Highlight(strikethroughButton, selected.strikethrough);
                Highlight(alignLeft, selected.hortizontalAlignment == ScratchpadTextAlignH.Left);
                Highlight(alignCenter, selected.hortizontalAlignment == ScratchpadTextAlignH.Center);
                Highlight(alignRight, selected.hortizontalAlignment == ScratchpadTextAlignH.Right);
                Highlight(alignTop, selected.verticalAlignment == ScratchpadTextAlignV.Top);
                Highlight(alignMiddle, selected.verticalAlignment == ScratchpadTextAlignV.Middle);
                Highlight(alignBottom, selected.verticalAlignment == ScratchpadTextAlignV.Bottom);
            }

            // Size labels and anchor icons are refreshed on every pass, even while the resize
            // panel is hidden.
            if (widthValue != null) widthValue.text = sheet.WidthUnits.ToString();
            if (heightValue != null) heightValue.text = sheet.HeightUnits.ToString();
            RefreshAnchorIcons();

            // When the mode or selection changes, load that target's color into the sliders.
            if (!_sliderHeld && sheet.TryGetActiveColor(SheetColorTarget, out var color))
                PushColorToSliders(color);

            RefreshSwatches();
            // Rebuild the layout only when some panel's visibility actually changed.
            if (layoutDirty) QueueLayoutRebuild();
        }

        /// <summary>
        /// Binding may happen here before the first Refresh. The final colors are redrawn from the
        /// current slider values.
        /// </summary>
        private void OnEnable()
        {
            BindPagination();
            RefreshFinalColors();
            // Reopening the toolbar needs its own layout pass.
            QueueLayoutRebuild();
        }

        private void OnDisable()
        {
            // Clearing the handle means a later QueueLayoutRebuild does not call StopCoroutine on
            // a stale coroutine.
            _layoutRebuild = null;
        }

        // Mirrors the sheet's per-element color for the active target onto the swatch highlight.
        private void RefreshSwatches()
        {
            // Swatches are compared against the live slider color rather than the committed one,
            // so the highlight follows a drag. Example: sliders at (0.5,0.5,0.5) and a swatch at
            // (0.51,0.5,0.49) are within tolerance, so that swatch is selected.
            var current = ReadSliderColor();
            var hasColor = sheet.TryGetActiveColor(SheetColorTarget, out var committed);

            for (var i = 0; i < _swatches.Count; i++)
            {
                var swatch = _swatches[i];
                // Skips entries that compare equal to null, such as destroyed swatches.
                if (swatch == null) continue;
                swatch.SetSelected(hasColor && ColorsMatch(swatch.Color, current));
            }
        }

        private void PushColorToSliders(Color color)
        {
            // SetValueWithoutNotify already suppresses callbacks. The flag also guards any change
            // handler reached while writing.
            _syncingSliders = true;
            if (sliderR != null) sliderR.SetValueWithoutNotify(color.r);
            if (sliderG != null) sliderG.SetValueWithoutNotify(color.g);
            if (sliderB != null) sliderB.SetValueWithoutNotify(color.b);
            if (sliderA != null) sliderA.SetValueWithoutNotify(color.a);
            _syncingSliders = false;
            RefreshFinalColors();
        }

        private Color ReadSliderColor()
        {
            // Refresh sets hasA through SetShown on the alpha row. When the row is hidden, alpha
            // reads as fully opaque.
            var hasA = sliderA != null && sliderA.gameObject.activeSelf;
            // The canvas border hides its A row but still reads the alpha slider's value.
            float a;
            // Example: on the border target, a hidden A slider still holding 0.4 yields alpha 0.4.
            // OnColorSliderChanged pins that slider to 1 on any manual change.
            if (CanvasBorderTarget) a = sliderA != null ? sliderA.value : 1f;
            else a = hasA ? sliderA.value : 1f;

            // A missing RGB slider reads as 0.
            return new Color(
                sliderR != null ? sliderR.value : 0f,
                sliderG != null ? sliderG.value : 0f,
                sliderB != null ? sliderB.value : 0f,
                a);
        }

        private void ApplyFromSliders()
        {
            // Commits the slider color to the sheet for the mapped target, then syncs the swatches
            // and the preview against the same slider color.
            sheet.ApplyColor(ReadSliderColor(), SheetColorTarget);
            RefreshSwatches();
            RefreshFinalColors();
        }

        // The split preview under the sliders: finalColor1 = the color fully opaque,
        // finalColor2 = the raw RGBA.
        private void RefreshFinalColors()
        {
            // A hover sample overrides the slider color until it is cleared.
            if (_eyedropperPreview)
            {
                ApplyFinalColor(_eyedropperPreviewColor);
                return;
            }

            ApplyFinalColor(ReadSliderColor());
        }

        private void ApplyFinalColor(Color color)
        {
            // Example: (0.2,0.4,0.6,0.3) shows as (0.2,0.4,0.6,1) in finalColor1 and unchanged in
            // finalColor2.
            if (finalColor1 != null) finalColor1.color = new Color(color.r, color.g, color.b, 1f);
            if (finalColor2 != null) finalColor2.color = color;
        }

        // Hooked to each of the four sliders' OnValueChanged in the inspector.
        public void OnColorSliderChanged(float value)
        {
            // Ignores changes made while sliders are being synced from code.
            if (_syncingSliders) return;

            // Border A is never a valid slider position, so a manual nudge on the
            // border target pins it to opaque.
            if (CanvasBorderTarget && sliderA != null)
            {
                // The flag brackets the pin so that this write is not handled again as a user
                // change.
                _syncingSliders = true;
                sliderA.SetValueWithoutNotify(1f);
                _syncingSliders = false;
            }

            // Any manual slider change ends a hover preview.
            _eyedropperPreview = false;
            RefreshSwatches();
            RefreshFinalColors();
            // The sheet is updated only while a slider is held. A value change outside a press
            // updates only the toolbar's own swatches and preview.
            if (_sliderHeld) sheet.PreviewColor(ReadSliderColor(), SheetColorTarget);
        }

        // Each slider's pointer down and pointer up bracket one continuous color gesture,
        // so dragging still recolors every frame without flooding undo history.
        public void OnColorSliderPressed()
        {
            // Opens the gesture on the sheet for the mapped target before any drag values reach
            // PreviewColor.
            _sliderHeld = true;
            sheet.BeginColorGesture(SheetColorTarget);
        }

        public void OnColorSliderReleased()
        {
            _sliderHeld = false;
            // Closes the gesture, then re-syncs the swatches and preview with the final slider
            // values.
            sheet.EndColorGesture();

            RefreshSwatches();
            RefreshFinalColors();
        }

        // Anchor grid buttons.
        public void SetCanvasAnchor(int index)
        {
            // The index uses the same row-major 0–8 grid that RefreshAnchorIcons reads back
            // through CanvasAnchor.
            sheet.SetCanvasAnchor(index);
        }

        // The anchor cell shows a circle; its direct neighbours show arrows pointing
        // away from it; every other cell is hidden.
        private void RefreshAnchorIcons()
        {
            if (anchorIcons == null) return;

            // At most nine icons are processed, even if the array is longer.
            var count = Mathf.Min(anchorIcons.Length, 9);
            // Without a sheet, the anchor defaults to the centre cell (column 1, row 1).
            var anchorColumn = sheet != null ? sheet.CanvasAnchor % 3 : 1;
            var anchorRow = sheet != null ? sheet.CanvasAnchor / 3 : 1;

            for (var i = 0; i < count; i++)
            {
                var icon = anchorIcons[i];
                if (icon == null) continue;

                var column = i % 3;
                var row = i / 3;
                var dx = column - anchorColumn;
                // dy is the anchor's row minus the cell's row, so a cell above the anchor gets a
                // positive dy.
                var dy = anchorRow - row;

                if (dx == 0 && dy == 0)
                {
                    icon.gameObject.SetActive(true);
                    if (anchorCircleSprite != null) icon.sprite = anchorCircleSprite;
                    icon.rectTransform.localEulerAngles = Vector3.zero;
                    continue;
                }

                // Uses Chebyshev distance 1, so the diagonal cells count as neighbours too. Cells
                // two steps away are hidden.
                var edgeMove = Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) == 1;
                icon.gameObject.SetActive(edgeMove);
                if (!edgeMove) continue;

                if (anchorArrowSprite != null) icon.sprite = anchorArrowSprite;
                // Example with the anchor at the centre: the cell above gets dx 0, dy 1, angle 0.
                // The right cell gets -90, the left cell 90, and the cell below -180.
                var angle = -Mathf.Atan2(dx, dy) * Mathf.Rad2Deg;
                icon.rectTransform.localEulerAngles = new Vector3(0f, 0f, angle);
            }
        }

        // Width/Height steppers — each tap nudges the sheet one unit, keeping
        // the current anchor.
        public void ShrinkCanvasWidth() { NudgeCanvasSize(-1, 0); }
        public void GrowCanvasWidth() { NudgeCanvasSize(1, 0); }
        public void ShrinkCanvasHeight() { NudgeCanvasSize(0, -1); }
        public void GrowCanvasHeight() { NudgeCanvasSize(0, 1); }

        private void NudgeCanvasSize(int dWidth, int dHeight)
        {
            // Passes the new size unclamped with the current anchor. Any limit on the result is
            // left to the sheet.
            sheet.SetSheetSizeUnits(sheet.WidthUnits + dWidth, sheet.HeightUnits + dHeight, sheet.CanvasAnchor);
        }

        private void SetColorTarget(ScratchpadColorTarget target)
        {
            // After the field changes, Refresh reloads the sliders from the sheet's color for the
            // new target.
            _colorTarget = target;
            Refresh();
        }

        private static bool ColorsMatch(Color a, Color b)
        {
            // A transparent selection (the swap-with-None treatment) has a meaningless RGB, so
            // two transparent colors match regardless — and it never matches any real swatch.
            var aTransparent = a.a < 0.01f;
            var bTransparent = b.a < 0.01f;
            if (aTransparent || bTransparent) return aTransparent && bTransparent;

            // Otherwise only RGB is compared, so (1,0,0,0.5) matches a (1,0,0,1) swatch.
            const float tolerance = 0.02f;
            return Mathf.Abs(a.r - b.r) < tolerance
                && Mathf.Abs(a.g - b.g) < tolerance
                && Mathf.Abs(a.b - b.b) < tolerance;
        }

        // Active color when the option is chosen, the normal background otherwise.
        private static void Highlight(Button button, bool on)
        {
            if (button == null || button.targetGraphic == null) return;
            button.targetGraphic.color = on ? ScratchpadUi.ButtonActive : ScratchpadUi.ButtonBg;
        }

        // Alternate treatment for controls on a different background (e.g. Fill/Stroke).
        private static void HighlightAlt(Button button, bool on)
        {
            if (button == null || button.targetGraphic == null) return;
            button.targetGraphic.color = on ? ScratchpadUi.ButtonActive : ScratchpadUi.ButtonBgAlt;
        }

        // Dims a button that is currently unusable instead of hiding it. Only toggles
        // interactable on change, so Highlight's color choice still shows through.
        private static void SetInteractable(Button button, bool on)
        {
            if (button == null || button.interactable == on) return;
            button.interactable = on;
        }

        // Applies SetInteractable to every Button under a panel root in one call —
        // used for the groups that Lock All disables wholesale.
        private static void SetGroupInteractable(GameObject root, bool on)
        {
            if (root == null) return;
            // Passing true includes inactive children, so buttons in hidden subpanels are set as
            // well.
            foreach (var button in root.GetComponentsInChildren<Button>(true))
                SetInteractable(button, on);
        }

        // Finds the pagination toolbar and its buttons by name when they are not wired
        // in the inspector; a missing node is skipped rather than throwing.
        private void BindPagination()
        {
            // Once binding has succeeded, later calls return here without rebinding.
            if (_paginationBound) return;

            if (paginationToolbar == null && sheet != null)
            {
                // Searches the sheet's whole hierarchy, inactive objects included. The first
                // transform with the matching name wins.
                foreach (var transform in sheet.GetComponentsInChildren<Transform>(true))
                {
                    if (transform.name != "PaginationToolbar") continue;
                    paginationToolbar = transform.gameObject;
                    break;
                }
            }

            // Without a toolbar, returns without setting the bound flag, so the lookup is retried
            // later.
            if (paginationToolbar == null) return;

            newPageButton = BindButton(newPageButton, "NewPage", sheet.AddPage);
            prevPageButton = BindButton(prevPageButton, "PrevPage", () => sheet.GoToPage(sheet.ActivePageIndex - 1));
            nextPageButton = BindButton(nextPageButton, "NextPage", () => sheet.GoToPage(sheet.ActivePageIndex + 1));
            duplicatePageButton = BindButton(duplicatePageButton, "Duplicate", sheet.DuplicatePage);
            pageLockButton = BindButton(pageLockButton, "Lock", sheet.ToggleLockAll);

            // Clearing everything and deleting a page are wired as hold actions instead of click
            // listeners.
            clearAllButton = BindHold(clearAllButton, "ClearAll", sheet.RemoveAll);
            deletePageButton = BindHold(deletePageButton, "Delete", sheet.DeletePage);

            if (pageLabel == null)
            {
                // The label is the first direct child named "Text" under the first "Content" node
                // anywhere in the toolbar.
                var content = FindChild(paginationToolbar.transform, "Content");
                if (content != null)
                {
                    for (var i = 0; i < content.childCount; i++)
                    {
                        var child = content.GetChild(i);
                        if (child.name != "Text") continue;
                        pageLabel = child.GetComponent<TextMeshProUGUI>();
                        break;
                    }
                }
            }

            _paginationBound = true;
        }

        private Button BindButton(Button current, string name, UnityAction action)
        {
            if (current == null)
            {
                // Finds the named node anywhere under the toolbar, inactive nodes included. Its
                // Button may be absent, which leaves current null.
                var found = FindChild(paginationToolbar.transform, name);
                if (found != null) current = found.GetComponent<Button>();
            }

            if (current != null)
            {
                // Removing before adding keeps an equal delegate from being stacked twice on the
                // button.
                current.onClick.RemoveListener(action);
                current.onClick.AddListener(action);
            }

            return current;
        }

        private Button BindHold(Button current, string name, UnityAction action)
        {
            if (current == null)
            {
                var found = FindChild(paginationToolbar.transform, name);
                if (found != null) current = found.GetComponent<Button>();
            }

            if (current == null) return null;

            // These buttons act only through the hold, so drop any click listeners.
            current.onClick.RemoveAllListeners();

            // Reuses an existing hold component and adds one only when the button has none.
            var hold = current.GetComponent<ScratchpadHoldButton>();
            if (hold == null) hold = current.gameObject.AddComponent<ScratchpadHoldButton>();

            var selectedBg = FindChild(current.transform, "Selected BG");
            // The highlight image comes from a child named "Selected BG" and may be null.
            hold.Bind(selectedBg != null ? selectedBg.GetComponent<Image>() : null, action.Invoke);
            return current;
        }

        private static Transform FindChild(Transform root, string name)
        {
            if (root == null) return null;
            // GetComponentsInChildren includes the root itself, so a root carrying the searched
            // name is returned.
            foreach (var transform in root.GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == name) return transform;
            }

            return null;
        }

        // Returns true when the visibility actually changed, so Refresh can queue
        // a layout pulse only when the tree's child set really moved.
        private static bool SetShown(GameObject go, bool on)
        {
            // Returns false for a null object or an unchanged state, and only then skips
            // SetActive.
            if (go == null || go.activeSelf == on) return false;
            go.SetActive(on);
            return true;
        }

        // Rebuilds the three layout panels now, then once more on the next frame
        // while the toolbar is active.
        private void QueueLayoutRebuild()
        {
            // The immediate rebuild always runs. The next-frame pass catches sizes that settle
            // only after this frame.
            RebuildLayout();

            // A coroutine cannot be started while inactive, so a disabled toolbar gets only the
            // immediate pass.
            if (!isActiveAndEnabled) return;
            // A newer request replaces any pending next-frame rebuild.
            if (_layoutRebuild != null) StopCoroutine(_layoutRebuild);
            _layoutRebuild = StartCoroutine(RebuildLayoutNextFrame());
        }

        private IEnumerator RebuildLayoutNextFrame()
        {
            // Waits one frame before the second rebuild.
            yield return null;
            RebuildLayout();
            _layoutRebuild = null;
        }

        private void RebuildLayout()
        {
            // Each pair is handled on its own, and inactive or unassigned trees are skipped.
            PulseLayout(contentLayout, content);
            PulseLayout(colorToolbarLayout, colorToolbarContent);
            PulseLayout(resizeToolbarLayout, resizeToolbarContent);
        }

        // Toggling enabled on the top-level LayoutGroup only re-marks that group dirty,
        // so the whole content tree is rebuilt as well.
        private static void PulseLayout(LayoutGroup group, RectTransform tree)
        {
            // Only an active group is toggled. An inactive one would not rebuild anyway.
            if (group != null && group.gameObject.activeInHierarchy)
            {
                group.enabled = false;
                group.enabled = true;
            }

            RebuildTree(tree);
        }

        // Depth-first: every active nested container is rebuilt before its parent.
        private static void RebuildTree(RectTransform root)
        {
            // Inactive subtrees and a null root are skipped.
            if (root == null || !root.gameObject.activeInHierarchy) return;

            for (var i = 0; i < root.childCount; i++)
            {
                // Children are rebuilt first, so each parent lays out using its children's final
                // sizes.
                if (root.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy)
                    RebuildTree(child);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(root);
        }
    }
}
