using UnityEngine;

namespace BrabeMex.Scratchpad
{
    /// <summary>
    /// Stateless helpers. Every method works only on the sheet or element passed in and keeps no
    /// state between calls.
    /// </summary>
    public static class ScratchpadFieldCodec
    {
        /// <summary>
        /// Applies one change to the sheet. Page-level keys are handled first. Changes for a page
        /// other than the active one go to the sheet's stored-page path. The remaining element and
        /// canvas keys are sent to the sheet's Apply and Receive methods. refreshChrome is passed
        /// through for many keys, but several branches pass a fixed true or false instead.
        /// </summary>
        public static void Apply(ScratchpadSheet sheet, in ScratchpadChange change,
                                 bool refreshChrome)
        {
            // A null sheet makes the whole call a no-op.
            if (sheet == null) return;
            // Every key except page creation and deletion first registers its page id with the
            // sheet, before any branch below runs. ActivePage changes also pass through here.
            if (change.Key != ScratchpadDataKey.PageCreate
                && change.Key != ScratchpadDataKey.PageDelete)
                sheet.AdoptPageId(change.PageId);

            // The page index travels in I. TryCapture emits this key with an empty page id.
            if (change.Key == ScratchpadDataKey.ActivePage)
            {
                sheet.ApplyActivePage(change.I, refreshChrome);
                return;
            }
            // The new page's id travels in Id and its integer argument in I. AdoptPageId was
            // skipped above for this key.
            if (change.Key == ScratchpadDataKey.PageCreate)
            {
                sheet.ApplyPageCreate(change.Id, change.I);
                return;
            }
            if (change.Key == ScratchpadDataKey.PageDelete)
            {
                sheet.ApplyPageDelete(change.Id);
                return;
            }

            // The active-page test runs only after the page-level keys have returned, so it only
            // ever sees canvas and element keys.
            bool active = sheet.IsActivePage(change.PageId);
            // A change for an inactive page is handed over whole to ApplyStoredPage. None of the
            // per-key handlers below run for it, including the canvas ones.
            if (!active)
            {
                sheet.ApplyStoredPage(in change);
                return;
            }

            // Keys with no case here fall through and do nothing.
            switch (change.Key)
            {
                case ScratchpadDataKey.CanvasWidth:
                    sheet.ApplyCanvasWidth(change.I, change.A, change.B, refreshChrome);
                    break;
                case ScratchpadDataKey.CanvasHeight:
                    sheet.ApplyCanvasHeight(change.I, change.A, change.B, refreshChrome);
                    break;
                case ScratchpadDataKey.CanvasColor:
                    sheet.ApplyCanvasColor(ScratchpadGateway.UnpackColor(change.I), refreshChrome);
                    break;
                case ScratchpadDataKey.CanvasBorderColor:
                    sheet.ApplyCanvasBorderColor(ScratchpadGateway.UnpackColor(change.I), refreshChrome);
                    break;
                case ScratchpadDataKey.CanvasAnchor:
                    sheet.ApplyCanvasAnchor(change.I, refreshChrome);
                    break;
                case ScratchpadDataKey.CanvasLocked:
                    sheet.ApplyCanvasLocked(change.I != 0, refreshChrome);
                    break;
                case ScratchpadDataKey.Create:
                    sheet.ReceiveCreate(change.Id, change.I);
                    break;
                case ScratchpadDataKey.Remove:
                    sheet.ReceiveRemove(change.Id);
                    break;
                case ScratchpadDataKey.Layer:
                    sheet.ReceiveLayer(change.Id, change.I);
                    break;
                case ScratchpadDataKey.Position:
                    // The change is copied to a local because C# lambdas cannot capture an in
                    // parameter. Every element branch below repeats this pattern for the same
                    // reason.
                    var p = change;
                    // ReceiveElement receives the element id, a callback that edits that element's
                    // data, and a refresh flag. Here the flag is the caller's refreshChrome.
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.position = new Vector2(p.A, p.B);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.Size:
                    var s = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.size = new Vector2(s.A, s.B);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.Rotation:
                    var rot = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.rotation = rot.A;
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.Locked:
                    var locked = change;
                    // This branch always passes true for the refresh flag, whatever refreshChrome
                    // was.
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.locked = locked.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.AuthoredSize:
                    var authored = change;
                    // The refresh flag is false here. The callback only changes Drawing elements,
                    // so the change is accepted for other types without altering their data.
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Drawing)
                            data.authoredSize = new Vector2(authored.A, authored.B);
                    }, false);
                    break;
                case ScratchpadDataKey.Text:
                    var txt = change;
                    // The text is written only to Text elements, and this branch never requests a
                    // refresh.
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Text) data.text = txt.S;
                    }, false);
                    break;
                case ScratchpadDataKey.Color:
                    var col = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.color = ScratchpadGateway.UnpackColor(col.I);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.AlignH:
                    var h = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // The integer is cast straight back to the enum, mirroring the int cast in
                        // the capture. Non-Text elements are left unchanged.
                        if (data.type == ScratchpadElementType.Text) data.hortizontalAlignment = (ScratchpadTextAlignH)h.I;
                    }, true);
                    break;
                case ScratchpadDataKey.AlignV:
                    var v = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Text) data.verticalAlignment = (ScratchpadTextAlignV)v.I;
                    }, true);
                    break;
                case ScratchpadDataKey.Bold:
                    var b = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Text) data.bold = b.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.Italic:
                    var it = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Text) data.italicize = it.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.Underline:
                    var u = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Text) data.underline = u.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.Strikethrough:
                    var st = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Text) data.strikethrough = st.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.FontSize:
                    var fs = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // Font size is read from float A, not from I.
                        if (data.type == ScratchpadElementType.Text) data.fontSize = fs.A;
                    }, true);
                    break;
                case ScratchpadDataKey.LineStart:
                    var a = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // Line endpoints are stored as vectors built from A and B and use the
                        // caller's refreshChrome. There is no element-type check.
                        data.lineStart = new Vector2(a.A, a.B);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.LineEnd:
                    var e = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.lineEnd = new Vector2(e.A, e.B);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.Thickness:
                    var th = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // Thickness has no type check. EnumerateElement emits it for both Line and
                        // Stroke elements.
                        data.thickness = th.A;
                    }, true);
                    break;
                case ScratchpadDataKey.ShapeKind:
                    var k = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // The shape kind is set only on Shape elements, cast from I.
                        if (data.type == ScratchpadElementType.Shape) data.shapeKind = (ScratchpadShapeKind)k.I;
                    }, true);
                    break;
                case ScratchpadDataKey.FillColor:
                    var f = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.fillColor = ScratchpadGateway.UnpackColor(f.I);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.StrokeColor:
                    var sc = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.strokeColor = ScratchpadGateway.UnpackColor(sc.I);
                    }, refreshChrome);
                    break;
                case ScratchpadDataKey.StrokeWidth:
                    var sw = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        data.strokeWidth = sw.A;
                    }, true);
                    break;
                case ScratchpadDataKey.ImageId:
                    var id = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // The image id is taken from S with no type check. Captures replace a null
                        // id with an empty string.
                        data.imageId = id.S;
                    }, true);
                    break;
                case ScratchpadDataKey.FlipHorizontal:
                    var fh = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // The flip flags here and in the next case are set only on Image and
                        // Drawing elements.
                        if (data.type == ScratchpadElementType.Image ||
                            data.type == ScratchpadElementType.Drawing)
                            data.flipHorizontal = fh.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.FlipVertical:
                    var fv = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Image ||
                            data.type == ScratchpadElementType.Drawing)
                            data.flipVertical = fv.I != 0;
                    }, true);
                    break;
                case ScratchpadDataKey.Members:
                    var mem = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        // The member list is parsed from S with SplitMembers, the counterpart of
                        // JoinMembers in the capture. It is stored only on Drawing elements.
                        if (data.type == ScratchpadElementType.Drawing)
                            data.memberStrokeIds = ScratchpadElementData.SplitMembers(mem.S);
                    }, false);
                    // ApplyDrawingMembership runs after the element data has been updated, so it
                    // sees the new member list. It runs even when the element is not a Drawing.
                    sheet.ApplyDrawingMembership(change.Id);
                    break;
                case ScratchpadDataKey.Parent:
                    var par = change;
                    sheet.ReceiveElement(change.Id, data =>
                    {
                        if (data.type == ScratchpadElementType.Stroke)
                            data.parentId = par.S ?? string.Empty;
                    }, false);
                    // ApplyStrokeParent also runs after the data update, whatever the element
                    // type.
                    sheet.ApplyStrokeParent(change.Id);
                    break;
                case ScratchpadDataKey.DraftMembers:
                    // Draft members depend only on S. Id and the element data are not used.
                    sheet.ReceiveDraftMembers(change.S);
                    break;
            }
        }

        /// <summary>
        /// Captures a change from the sheet's current state. Canvas keys and ActivePage read sheet
        /// properties and ignore id. Layer looks up the element's index. Every other key is
        /// captured from the element's data with the sheet's active page id. It returns false when
        /// the sheet is null, the element is missing, or the key has no capture.
        /// </summary>
        public static bool TryCapture(ScratchpadSheet sheet, string id,
            ScratchpadDataKey key, out ScratchpadChange change)
        {
            // change is assigned first so that every false return still hands back a default
            // value.
            change = default;
            if (sheet == null) return false;
            if (key == ScratchpadDataKey.CanvasWidth)
            {
                // Canvas values are tagged with the active page id, which Apply uses to choose the
                // live or stored-page path.
                change = new ScratchpadChange(key, string.Empty,
                    sheet.WidthUnits, 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            if (key == ScratchpadDataKey.CanvasHeight)
            {
                change = new ScratchpadChange(key, string.Empty,
                    sheet.HeightUnits, 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            if (key == ScratchpadDataKey.CanvasColor)
            {
                change = new ScratchpadChange(key, string.Empty,
                    ScratchpadGateway.PackColor(sheet.BackgroundColor), 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            if (key == ScratchpadDataKey.CanvasBorderColor)
            {
                change = new ScratchpadChange(key, string.Empty,
                    ScratchpadGateway.PackColor(sheet.BorderColor), 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            if (key == ScratchpadDataKey.CanvasAnchor)
            {
                change = new ScratchpadChange(key, string.Empty,
                    sheet.CanvasAnchor, 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            if (key == ScratchpadDataKey.CanvasLocked)
            {
                // The lock-all flag becomes 1 or 0 in I, which Apply reads back as I != 0.
                change = new ScratchpadChange(key, string.Empty,
                    sheet.LockAllActive ? 1 : 0, 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            if (key == ScratchpadDataKey.ActivePage)
            {
                // The active page index is sent with an empty page id. Apply handles ActivePage
                // before checking the page.
                change = new ScratchpadChange(key, string.Empty,
                    sheet.ActivePageIndex, 0f, 0f, "", "");
                return true;
            }
            if (key == ScratchpadDataKey.Layer)
            {
                // A negative index means the sheet does not hold this id, so nothing is captured.
                int index = sheet.IndexOf(id);
                if (index < 0) return false;
                change = new ScratchpadChange(key, id, index, 0f, 0f, "", sheet.ActivePageId);
                return true;
            }
            // Keys without a case in the element overload fall to its default and return false.
            // These include the page keys and DraftMembers, and the canvas keys when they reach
            // it.
            var data = sheet.Get(id);
            if (data == null) return false;
            return TryCapture(data, key, out change, sheet.ActivePageId);
        }

        /// <summary>
        /// Captures one element field under the given key. Each case puts the value in the slot
        /// that Apply reads for that key. pageId is copied into the change unchanged and defaults
        /// to empty. It returns false for null data, an empty id, or any key not listed.
        /// </summary>
        public static bool TryCapture(ScratchpadElementData data, ScratchpadDataKey key,
                                      out ScratchpadChange change,
                                      string pageId = "")
        {
            change = default;
            // An element without an id cannot be addressed by Apply, so it yields no change.
            if (data == null || string.IsNullOrEmpty(data.id)) return false;
            string id = data.id;
            switch (key)
            {
                case ScratchpadDataKey.Create:
                    // The element type is stored as an integer in I. Apply passes it to
                    // ReceiveCreate.
                    change = new ScratchpadChange(key, id, (int)data.type, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Locked:
                    change = new ScratchpadChange(key, id, data.locked ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Position:
                    // Vector fields use A for x and B for y. For example, position (12.5, -3)
                    // becomes A = 12.5 and B = -3, and Apply rebuilds it as new Vector2(A, B).
                    change = new ScratchpadChange(key, id, 0, data.position.x, data.position.y, "", pageId);
                    return true;
                case ScratchpadDataKey.Size:
                    change = new ScratchpadChange(key, id, 0, data.size.x, data.size.y, "", pageId);
                    return true;
                case ScratchpadDataKey.Rotation:
                    change = new ScratchpadChange(key, id, 0, data.rotation, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.AuthoredSize:
                    change = new ScratchpadChange(key, id, 0,
                        data.authoredSize.x, data.authoredSize.y, "", pageId);
                    return true;
                case ScratchpadDataKey.Text:
                    // A null text is sent as an empty string, so S is not null for this key.
                    change = new ScratchpadChange(key, id, 0, 0f, 0f, data.text ?? string.Empty, pageId);
                    return true;
                case ScratchpadDataKey.Color:
                    change = new ScratchpadChange(key, id, ScratchpadGateway.PackColor(data.color), 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.AlignH:
                    change = new ScratchpadChange(key, id, (int)data.hortizontalAlignment, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.AlignV:
                    change = new ScratchpadChange(key, id, (int)data.verticalAlignment, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Bold:
                    change = new ScratchpadChange(key, id, data.bold ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Italic:
                    change = new ScratchpadChange(key, id, data.italicize ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Underline:
                    change = new ScratchpadChange(key, id, data.underline ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Strikethrough:
                    change = new ScratchpadChange(key, id, data.strikethrough ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.FontSize:
                    // Font size goes in A, matching Apply's fs.A.
                    change = new ScratchpadChange(key, id, 0, data.fontSize, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.LineStart:
                    change = new ScratchpadChange(key, id, 0, data.lineStart.x, data.lineStart.y, "", pageId);
                    return true;
                case ScratchpadDataKey.LineEnd:
                    change = new ScratchpadChange(key, id, 0, data.lineEnd.x, data.lineEnd.y, "", pageId);
                    return true;
                case ScratchpadDataKey.Thickness:
                    change = new ScratchpadChange(key, id, 0, data.thickness, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.ShapeKind:
                    change = new ScratchpadChange(key, id, (int)data.shapeKind, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.FillColor:
                    change = new ScratchpadChange(key, id, ScratchpadGateway.PackColor(data.fillColor), 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.StrokeColor:
                    change = new ScratchpadChange(key, id, ScratchpadGateway.PackColor(data.strokeColor), 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.StrokeWidth:
                    change = new ScratchpadChange(key, id, 0, data.strokeWidth, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.ImageId:
                    change = new ScratchpadChange(key, id, 0, 0f, 0f, data.imageId ?? string.Empty, pageId);
                    return true;
                case ScratchpadDataKey.FlipHorizontal:
                    change = new ScratchpadChange(key, id, data.flipHorizontal ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.FlipVertical:
                    change = new ScratchpadChange(key, id, data.flipVertical ? 1 : 0, 0f, 0f, "", pageId);
                    return true;
                case ScratchpadDataKey.Members:
                    change = new ScratchpadChange(key, id, 0, 0f, 0f,
                        ScratchpadElementData.JoinMembers(data.memberStrokeIds), pageId);
                    return true;
                case ScratchpadDataKey.Parent:
                    change = new ScratchpadChange(key, id, 0, 0f, 0f, data.parentId ?? string.Empty, pageId);
                    return true;
                // Canvas keys, Layer, page keys and DraftMembers have no element value here.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Yields, in a fixed order, the changes that describe one element: Create, then Layer when
        /// layer is 0 or more, then Locked, then the fields for the element's type. For example, a
        /// Line element with layer 3 yields seven changes: Create, Layer with I = 3, Locked,
        /// LineStart, LineEnd, Thickness and Color. Because Create comes first, applying the
        /// sequence in order runs ReceiveCreate before any ReceiveElement for that id. The body is
        /// an iterator, so nothing runs, including the null check, until the result is enumerated.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ScratchpadChange>
            EnumerateElement(ScratchpadElementData data, int layer = -1,
                             string pageId = "")
        {
            // Null data or an empty id produces an empty sequence rather than an error.
            if (data == null || string.IsNullOrEmpty(data.id)) yield break;
            yield return new ScratchpadChange(ScratchpadDataKey.Create, data.id,
                (int)data.type, 0f, 0f, "", pageId);
            // The default layer of -1 leaves the Layer change out entirely.
            if (layer >= 0)
                yield return new ScratchpadChange(ScratchpadDataKey.Layer, data.id,
                    layer, 0f, 0f, "", pageId);
            yield return new ScratchpadChange(ScratchpadDataKey.Locked, data.id,
                data.locked ? 1 : 0, 0f, 0f, "", pageId);

            // A type with no case here yields only Create, the optional Layer and Locked.
            switch (data.type)
            {
                case ScratchpadElementType.Text:
                    yield return CaptureRequired(data, ScratchpadDataKey.Position, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Size, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Rotation, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Text, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Color, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.AlignH, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.AlignV, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Bold, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Italic, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Underline, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Strikethrough, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.FontSize, pageId);
                    break;
                case ScratchpadElementType.Line:
                    // Lines are described by their endpoints, so no Position, Size or Rotation is
                    // emitted.
                    yield return CaptureRequired(data, ScratchpadDataKey.LineStart, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.LineEnd, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Thickness, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Color, pageId);
                    break;
                case ScratchpadElementType.Shape:
                    yield return CaptureRequired(data, ScratchpadDataKey.Position, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Size, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Rotation, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.ShapeKind, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.FillColor, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.StrokeColor, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.StrokeWidth, pageId);
                    break;
                case ScratchpadElementType.Image:
                    yield return CaptureRequired(data, ScratchpadDataKey.Position, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Size, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Rotation, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Color, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.ImageId, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.FlipHorizontal, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.FlipVertical, pageId);
                    break;

                case ScratchpadElementType.Drawing:
                    // AuthoredSize is emitted before Members, and the flip flags come last.
                    yield return CaptureRequired(data, ScratchpadDataKey.Position, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Size, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Rotation, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.AuthoredSize, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Members, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.FlipHorizontal, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.FlipVertical, pageId);
                    break;
                case ScratchpadElementType.Stroke:
                    // Strokes carry position, color, thickness and their parent id, but no Size or
                    // Rotation.
                    yield return CaptureRequired(data, ScratchpadDataKey.Position, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Color, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Thickness, pageId);
                    yield return CaptureRequired(data, ScratchpadDataKey.Parent, pageId);
                    break;
            }
        }

        /// <summary>
        /// Wraps TryCapture for use inside EnumerateElement and discards its result. Every key
        /// EnumerateElement requests has a case in the element overload. EnumerateElement has
        /// already checked the data and id, so the returned change holds the captured value.
        /// </summary>
        private static ScratchpadChange CaptureRequired(ScratchpadElementData data,
                                                        ScratchpadDataKey key,
                                                        string pageId)
        {
            TryCapture(data, key, out var change, pageId);
            return change;
        }
    }
}
