/*
 * Builds undo and redo steps from recorded changes. Each step holds one list of actions for undo
 * and another for redo. Records first land in an open step, which is committed at once for
 * ungrouped changes, at the outermost EndGroup for a group, or when a batch with a positive
 * generation is flushed or replaced by another generation. Draft strokes wait in a separate
 * session until the drawing's Members change or a commit seals them into one step whose undo
 * removes the whole drawing. Repeated edits of one scalar field or of the canvas size fold into
 * the previous step until text crosses a word break. Undo keeps at most 50 steps, and each new
 * step clears redo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    /// <summary>Per-user undo/redo stack over one scratchpad's elements.</summary>
    public sealed class ScratchpadHistory
    {
        /// <summary>
        /// When this is exceeded, the oldest steps are dropped from the bottom of the stack.
        /// </summary>
        public const int MaxSteps = 50;

        private readonly List<ScratchpadHistoryStep> _undo = new List<ScratchpadHistoryStep>();
        private readonly List<ScratchpadHistoryStep> _redo = new List<ScratchpadHistoryStep>();
        /// <summary>
        /// Holds draft strokes that are not in any step yet. Its Undo lists removals newest first,
        /// and its Redo lists strokes in drawing order.
        /// </summary>
        private readonly ScratchpadHistoryStep _drawSession = new ScratchpadHistoryStep();
        /// <summary>
        /// The step receiving records right now, or null when nothing is pending.
        /// </summary>
        private ScratchpadHistoryStep _open;
        /// <summary>
        /// The nesting count of BeginGroup calls. While it is above zero, nothing commits and undo
        /// and redo are refused.
        /// </summary>
        private int _groupDepth;
        /// <summary>
        /// The generation of the batch in _open, or 0 when the open step is not a generation batch.
        /// </summary>
        private int _openGeneration;
        private string _boundDrawingId;

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;
        public bool HasOpenGroup => _open != null;
        public bool HasDrawSession => _drawSession.Redo.Count > 0;

        /// <summary>Fires when Undo/Redo availability changes (toolbar refresh).</summary>
        public event Action Changed;

        /// <summary>
        /// Drops every step, the open step and group nesting. Listeners are notified even if
        /// history was already empty.
        /// </summary>
        public void Clear()
        {
            _undo.Clear();
            _redo.Clear();
            ClearDrawSession();
            _open = null;
            _groupDepth = 0;
            _openGeneration = 0;
            _boundDrawingId = null;
            Notify();
        }

        /// <summary>
        /// Open one transaction bracket. Nested calls join the outermost.
        /// Changes are held until the closing EndGroup.
        /// </summary>
        public void BeginGroup()
        {
            // An outer BeginGroup first commits whatever was pending, so earlier records do not
            // join the group.
            if (_groupDepth == 0)
            {
                if (_open != null) CommitOpen();
                EnsureOpen();
            }
            _groupDepth++;
        }

        public void EndGroup()
        {
            // Unmatched EndGroup calls are ignored instead of driving the depth negative.
            if (_groupDepth <= 0) return;
            _groupDepth--;
            if (_groupDepth == 0) CommitOpen();
        }

        /// <summary>
        /// Commit an open generation batch now, sealing a bound drawing first.
        /// </summary>
        public void Flush()
        {
            // Only a pending generation batch is flushed. Inside a group, or when no batch is
            // open, nothing happens.
            if (_groupDepth > 0) return;
            if (_open == null || _openGeneration <= 0) return;
            if (!string.IsNullOrEmpty(_boundDrawingId))
            {
                SealDrawSession(_boundDrawingId);
            }

            CommitOpen();
        }

        public void RecordField(in ScratchpadChange before, in ScratchpadChange after,
            int generation = 0)
        {
            RecordField(before, after, generation, false);
        }

        /// <summary>
        /// Field edit without folding into an adjacent step.
        /// </summary>
        public void RecordFieldSequential(in ScratchpadChange before,
            in ScratchpadChange after, int generation = 0)
        {
            RecordField(before, after, generation, true);
        }

        private void RecordField(in ScratchpadChange before, in ScratchpadChange after,
            int generation, bool sequential)
        {
            if (ChangesEqual(before, after))
            {
                return;
            }

            if (!sequential && TryAmendRepeatedField(after))
            {
                return;
            }

            // A resize right after an image was created amends that step so
            // undo restores the original size and redo replays the new one.
            // Sequential edits must stay separate.
            if (!sequential && after.Key == ScratchpadDataKey.Size
                && TryAmendImageSize(after.Id, before, after))
            {
                return;
            }

            Prepare(generation);
            // Sequential edits keep undo in forward order, while Append puts each undo at the
            // front. Example: recording u1/r1 and then u2/r2 gives Undo [u1, u2] sequentially and
            // [u2, u1] with Append; Redo is [r1, r2] either way.
            if (sequential)
            {
                _open.Undo.Add(ScratchpadHistoryAction.Field(before));
                _open.Redo.Add(ScratchpadHistoryAction.Field(after));
            }
            else
            {
                Append(ScratchpadHistoryAction.Field(before),
                    ScratchpadHistoryAction.Field(after));
            }

            // A new board drawing binds the session to it; its strokes seal
            // into a single step once Members confirm it.
            if (after.Key == ScratchpadDataKey.Create && after.I == 1)
            {
                _boundDrawingId = after.Id;
            }

            // Members is authoritative proof that the bound drawing completed.
            if (after.Key == ScratchpadDataKey.Members)
            {
                SealDrawSession(after.Id);
            }

            // Commits unless a group or a generation batch is open.
            AutoCommit(generation);
        }

        /// <summary>
        /// Restore actions are appended after the step's existing undo actions, in the order given.
        /// </summary>
        public void RecordRestore(List<ScratchpadHistoryAction> restore,
            in ScratchpadHistoryAction redo, int generation = 0)
        {
            Prepare(generation);
            if (restore != null && restore.Count > 0)
            {
                _open.Undo.AddRange(restore);
            }
            _open.Redo.Add(redo);
            AutoCommit(generation);
        }

        public void RecordRemove(string id, List<ScratchpadHistoryAction> restore,
            int generation = 0)
        {
            if (string.IsNullOrEmpty(id)) return;

            // Local sketch teardown: an erased in-session stroke never reached
            // the wire, so undo pops the session instead of an element.
            if (TryPopDraftStroke(id)) return;

            Prepare(generation);
            if (restore != null && restore.Count > 0)
            {
                // Restores go before the existing undo actions, so the element comes back before
                // earlier changes in the same step are undone. Without restores, undo re-creates
                // the element from a change built from only the Create key and the id.
                _open.Undo.InsertRange(0, restore);
            }
            else
            {
                _open.Undo.Insert(0, ScratchpadHistoryAction.Field(
                    new ScratchpadChange(ScratchpadDataKey.Create, id)));
            }
            _open.Redo.Add(ScratchpadHistoryAction.Remove(id));
            AutoCommit(generation);
        }

        /// <summary>
        /// beforePayload null: the element is being created. Within an open
        /// draft session its undo joins the session instead of recording.
        /// Committed (non-draft) strokes go on the general stack.
        /// </summary>
        public void RecordStroke(string id, byte[] beforePayload, byte[] afterPayload,
            bool draft, int generation = 0, string pageId = "")
        {
            if (string.IsNullOrEmpty(id) || afterPayload == null) return;

            // A new stroke in a draft session stays out of the open step and returns without
            // committing. Undoing the session removes its strokes newest first.
            if (draft && beforePayload == null)
            {
                _drawSession.Undo.Insert(0, ScratchpadHistoryAction.Remove(id));
                _drawSession.Redo.Add(ScratchpadHistoryAction.Stroke(id, afterPayload, pageId));
                return;
            }

            Prepare(generation);
            if (beforePayload == null)
            {
                Append(ScratchpadHistoryAction.Remove(id),
                    ScratchpadHistoryAction.Stroke(id, afterPayload, pageId));
            }
            else
            {
                // Undo of an edited stroke puts back the previous payload.
                Append(ScratchpadHistoryAction.Stroke(id, beforePayload, pageId),
                    ScratchpadHistoryAction.Stroke(id, afterPayload, pageId));
            }
            AutoCommit(generation);
        }

        /// <summary>
        /// Erase of a draft stroke that never reached the wire: the paired
        /// session entries are dropped instead of recorded.
        /// </summary>
        public bool TryPopDraftStroke(string id)
        {
            // Searches Redo from the end for the newest stroke with this id, then removes the
            // first Undo entry with it. Because undo removals are inserted at the front, that
            // entry is also the newest. Returns false if the id is not in the session.
            if (string.IsNullOrEmpty(id) || _drawSession.Redo.Count == 0) return false;

            int index = -1;
            for (int i = _drawSession.Redo.Count - 1; i >= 0; i--)
            {
                if (_drawSession.Redo[i].Id == id)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0) return false;

            _drawSession.Redo.RemoveAt(index);
            for (int i = 0; i < _drawSession.Undo.Count; i++)
            {
                if (_drawSession.Undo[i].Id == id)
                {
                    _drawSession.Undo.RemoveAt(i);
                    break;
                }
            }

            return true;
        }

        /// <summary>Board Clear: the session's drawings are gone.</summary>
        public void ClearDrawSession()
        {
            _drawSession.Undo.Clear();
            _drawSession.Redo.Clear();
            _boundDrawingId = null;
        }

        /// <summary>
        /// The drawing's Members list landed: whatever session strokes it
        /// collected are one drawing. Undo of the wrapped step removes the
        /// whole drawing; redo replays the strokes first.
        /// </summary>
        public void SealDrawSession(string drawingId)
        {
            // With no drawing id or no session strokes, the method only drops the binding.
            if (string.IsNullOrEmpty(drawingId) || _drawSession.Redo.Count == 0)
            {
                _boundDrawingId = null;
                return;
            }

            // This may open a new step outside any group when nothing was open.
            EnsureOpen();
            // Session strokes go before the existing redo actions. The step's undo is replaced by
            // one Remove of the drawing, dropping undo actions already gathered. Example: Redo
            // [Create, Members] with session [S1, S2] becomes [S1, S2, Create, Members] with Undo
            // [Remove(drawing)].
            _open.Redo.InsertRange(0, _drawSession.Redo);
            _open.Undo.Clear();
            _open.Undo.Add(ScratchpadHistoryAction.Remove(drawingId));
            ClearDrawSession();
        }

        public bool TryUndo(out ScratchpadHistoryStep step)
        {
            step = null;
            // Refused inside a group. Flush commits any pending generation batch first, so that
            // batch becomes the step undone.
            if (_groupDepth > 0) return false;
            Flush();
            if (_undo.Count == 0) return false;

            // The step is returned for the caller to apply. Moving it to redo here means a later
            // TryRedo returns the same object.
            step = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            _redo.Add(step);
            Notify();
            return true;
        }

        public bool TryRedo(out ScratchpadHistoryStep step)
        {
            step = null;
            if (_groupDepth > 0) return false;
            Flush();
            if (_redo.Count == 0) return false;

            step = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            _undo.Add(step);
            Notify();
            return true;
        }

        public static bool ChangesEqual(in ScratchpadChange a, in ScratchpadChange b)
        {
            return a.Key == b.Key
                   && a.Id == b.Id
                   && a.PageId == b.PageId
                   && a.I == b.I
                   && Mathf.Approximately(a.A, b.A)
                   && Mathf.Approximately(a.B, b.B)
                   && a.S == b.S;
        }

        /// <summary>
        /// Example: a record with generation 5 opens a batch, and a later record with generation 6
        /// outside a group commits the generation 5 batch first. A generation-0 record outside a
        /// group commits whatever was open, so it starts its own step.
        /// </summary>
        private void Prepare(int generation)
        {
            if (generation > 0)
            {
                // Inside a group, a new generation only relabels the open step.
                if (_groupDepth == 0 && _openGeneration != 0 && _openGeneration != generation)
                    CommitOpen();
                _openGeneration = generation;
            }
            else if (_groupDepth == 0)
            {
                if (_open != null) CommitOpen();
            }
            EnsureOpen();
        }

        private void AutoCommit(int generation)
        {
            if (_groupDepth > 0) return;
            // Batched generation applies commit at the explicit apply-end
            // marker so a snapshot epoch is one transaction.
            if (generation > 0) return;
            CommitOpen();
        }

        private void EnsureOpen()
        {
            if (_open == null) _open = new ScratchpadHistoryStep();
        }

        private void Append(in ScratchpadHistoryAction undo, in ScratchpadHistoryAction redo)
        {
            // Undo actions are inserted at the front, so undoing runs them in the reverse of
            // recording order.
            _open.Undo.Insert(0, undo);
            _open.Redo.Add(redo);
        }

        private void CommitOpen()
        {
            // A bound drawing with pending strokes is sealed into this step before the commit.
            if (_open != null && !string.IsNullOrEmpty(_boundDrawingId)
                              && _drawSession.Redo.Count > 0)
            {
                SealDrawSession(_boundDrawingId);
            }

            ScratchpadHistoryStep step = _open;
            _open = null;
            _openGeneration = 0;
            _boundDrawingId = null;
            // Empty steps are discarded, and redo is not cleared for them.
            if (step == null || (step.Undo.Count == 0 && step.Redo.Count == 0)) return;

            // Repeated nudges of the same target fold into the last step.
            if (TryAmendLastNudge(step))
            {
                return;
            }

            // A new step invalidates the redo stack.
            _undo.Add(step);
            _redo.Clear();
            while (_undo.Count > MaxSteps) _undo.RemoveAt(0);
            Notify();
        }

        /// <summary>
        /// Fold a repeated edit of the same field into the last committed
        /// single-field step instead of recording a new one.
        /// </summary>
        private bool TryAmendRepeatedField(in ScratchpadChange after)
        {
            // Folding applies only between committed steps: nothing open, no group and no redo
            // pending.
            if (_groupDepth > 0 || _open != null || _redo.Count > 0 || _undo.Count == 0)
            {
                return false;
            }

            if (!IsRepeatedNudgeKey(after.Key)) return false;

            ScratchpadHistoryStep last = _undo[_undo.Count - 1];
            // Only a last step made of exactly one field write can be amended.
            if (last.Redo.Count != 1 || last.Redo[0].IsStroke) return false;

            ScratchpadChange lastApply = last.Redo[0].Change;
            if (lastApply.Key != after.Key || lastApply.Id != after.Id
                || lastApply.PageId != after.PageId)
            {
                return false;
            }

            // Never merge typing past a word or line boundary -- each
            // completed word/line is its own undo step.
            if (after.Key == ScratchpadDataKey.Text
                && IsWordBreakEdit(lastApply.S, after.S))
            {
                return false;
            }

            // Only the redo is replaced, so the step's undo still holds the value from before the
            // first edit. Example: FontSize 12 to 13 and then 13 to 14 leaves one step with undo
            // 12 and redo 14.
            last.Redo[0] = ScratchpadHistoryAction.Field(after);
            return true;
        }

        /// <summary>
        /// Runs at commit for whole transactions. The last step's redo is replaced with the
        /// incoming one and the incoming undo is discarded, so undo still returns to the state
        /// before the first nudge.
        /// </summary>
        private bool TryAmendLastNudge(ScratchpadHistoryStep incoming)
        {
            if (_redo.Count > 0 || _undo.Count == 0 || incoming == null) return false;
            if (!IsFoldableNudge(incoming) ||
                !IsFoldableNudge(_undo[_undo.Count - 1])) return false;

            if (IsWordBreakBetween(_undo[_undo.Count - 1], incoming)) return false;
            if (!SameNudgeTarget(_undo[_undo.Count - 1], incoming)) return false;

            ScratchpadHistoryStep last = _undo[_undo.Count - 1];
            last.Redo.Clear();
            for (int i = 0; i < incoming.Redo.Count; i++)
            {
                last.Redo.Add(incoming.Redo[i]);
            }
            return true;
        }

        private static bool IsWordBreakBetween(ScratchpadHistoryStep previous,
            ScratchpadHistoryStep incoming)
        {
            return TryGetSingleText(previous, out string before)
                   && TryGetSingleText(incoming, out string after)
                   && IsWordBreakEdit(before, after);
        }

        private static bool TryGetSingleText(ScratchpadHistoryStep step, out string text)
        {
            text = string.Empty;
            if (step == null || step.Redo.Count != 1 || step.Redo[0].IsStroke) return false;

            ScratchpadChange change = step.Redo[0].Change;
            if (change.Key != ScratchpadDataKey.Text) return false;

            text = change.S ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Finds the changed span by trimming the common prefix and then the common suffix, and
        /// reports a break if either side's span contains a space, line feed or carriage return.
        /// Example: "hel" to "hell" changes only "l", so there is no break; "hello" to "hello "
        /// adds a space, so there is one. Deleting a space is a break too.
        /// </summary>
        private static bool IsWordBreakEdit(string before, string after)
        {
            before ??= string.Empty;
            after ??= string.Empty;

            int prefix = 0;
            int maxPrefix = Mathf.Min(before.Length, after.Length);
            while (prefix < maxPrefix && before[prefix] == after[prefix])
            {
                prefix++;
            }

            int beforeEnd = before.Length;
            int afterEnd = after.Length;
            // Suffix trimming stops at the prefix, so the two trims never overlap.
            while (beforeEnd > prefix && afterEnd > prefix
                   && before[beforeEnd - 1] == after[afterEnd - 1])
            {
                beforeEnd--;
                afterEnd--;
            }

            for (int i = prefix; i < beforeEnd; i++)
            {
                if (IsHistoryBreakChar(before[i])) return true;
            }

            for (int i = prefix; i < afterEnd; i++)
            {
                if (IsHistoryBreakChar(after[i])) return true;
            }

            return false;
        }

        private static bool IsHistoryBreakChar(char c)
        {
            return c == ' ' || c == '\n' || c == '\r';
        }

        /// <summary>
        /// Scalar fields whose back-to-back edits may fold into one step.
        /// </summary>
        private static bool IsRepeatedNudgeKey(ScratchpadDataKey key)
        {
            switch (key)
            {
                case ScratchpadDataKey.Text:
                case ScratchpadDataKey.FontSize:
                case ScratchpadDataKey.Thickness:
                case ScratchpadDataKey.StrokeWidth:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Transaction holds at least one primary nudge write and otherwise
        /// only companion writes.
        /// </summary>
        private static bool IsFoldableNudge(ScratchpadHistoryStep step)
        {
            // Any stroke action disqualifies the step. Position and Size are allowed only
            // alongside at least one primary key.
            if (step == null || step.Redo.Count == 0) return false;
            bool hasPrimary = false;
            for (int i = 0; i < step.Redo.Count; i++)
            {
                if (step.Redo[i].IsStroke) return false;
                ScratchpadDataKey key = step.Redo[i].Change.Key;
                if (IsPrimaryNudgeKey(key)) hasPrimary = true;
                else if (!IsCanvasCompanionKey(key)) return false;
            }

            return hasPrimary;
        }

        private static bool SameNudgeTarget(ScratchpadHistoryStep a,
            ScratchpadHistoryStep b)
        {
            return TryGetNudgeTarget(a, out ScratchpadDataKey aKey, out string aId,
                       out string aPage)
                   && TryGetNudgeTarget(b, out ScratchpadDataKey bKey, out string bId,
                       out string bPage)
                   && aKey == bKey && aId == bId && aPage == bPage;
        }

        private static bool TryGetNudgeTarget(ScratchpadHistoryStep step,
            out ScratchpadDataKey key, out string id, out string pageId)
        {
            // The first nudge-key write decides the target. Canvas width and height both map to
            // CanvasWidth with an empty id, using the page id of the last canvas write seen.
            // Example: CanvasHeight plus Position on page p yields (CanvasWidth, "", p).
            key = ScratchpadDataKey.CanvasWidth;
            id = string.Empty;
            pageId = string.Empty;
            bool sawCanvas = false;
            for (int i = 0; i < step.Redo.Count; i++)
            {
                if (step.Redo[i].IsStroke) continue;

                ScratchpadChange change = step.Redo[i].Change;

                // Canvas size writes group under one canvas target.
                if (change.Key == ScratchpadDataKey.CanvasWidth
                    || change.Key == ScratchpadDataKey.CanvasHeight)
                {
                    sawCanvas = true;
                    pageId = change.PageId;
                }
                else if (IsRepeatedNudgeKey(change.Key))
                {
                    key = change.Key;
                    id = change.Id;
                    pageId = change.PageId;
                    return true;
                }
            }

            if (!sawCanvas) return false;

            key = ScratchpadDataKey.CanvasWidth;
            id = string.Empty;
            return true;
        }

        private static bool IsPrimaryNudgeKey(ScratchpadDataKey key)
        {
            return IsRepeatedNudgeKey(key)
                   || key == ScratchpadDataKey.CanvasWidth
                   || key == ScratchpadDataKey.CanvasHeight;
        }

        private static bool IsCanvasCompanionKey(ScratchpadDataKey key)
        {
            return key == ScratchpadDataKey.Position
                   || key == ScratchpadDataKey.Size;
        }

        private bool TryAmendImageSize(string id, in ScratchpadChange before, in ScratchpadChange after)
        {
            // Applies only to the last committed step, with nothing open and no redo pending.
            if (_groupDepth > 0 || _open != null || _redo.Count > 0 || _undo.Count == 0
                || string.IsNullOrEmpty(id))
            {
                return false;
            }

            ScratchpadHistoryStep last = _undo[_undo.Count - 1];
            bool isImage = false;
            int sizeIndex = -1;
            for (int i = 0; i < last.Redo.Count; i++)
            {
                if (last.Redo[i].IsStroke) continue;
                ScratchpadChange redo = last.Redo[i].Change;
                if (redo.Id != id) continue;
                if (redo.Key == ScratchpadDataKey.Create && redo.I == 4)
                {
                    isImage = true;
                }

                if (redo.Key == ScratchpadDataKey.Size) sizeIndex = i;
            }

            if (!isImage) return false;

            var sizeAction = ScratchpadHistoryAction.Field(after);
            // The step's Size redo is replaced if present, and otherwise appended after its other
            // actions.
            if (sizeIndex >= 0)
            {
                last.Redo[sizeIndex] = sizeAction;
            }
            else
            {
                last.Redo.Add(sizeAction);
            }

            bool successorPresent = false;
            // The first Size undo for this id is overwritten with before. If there is none, before
            // goes at the front of undo so it runs first.
            for (int i = 0; i < last.Undo.Count; i++)
            {
                if (last.Undo[i].IsStroke) continue;
                ScratchpadChange undo = last.Undo[i].Change;
                if (undo.Key == ScratchpadDataKey.Size && undo.Id == id)
                {
                    last.Undo[i] = ScratchpadHistoryAction.Field(before);
                    successorPresent = true;
                    break;
                }
            }

            if (!successorPresent)
            {
                last.Undo.Insert(0, ScratchpadHistoryAction.Field(before));
            }
            return true;
        }

        private void Notify() => Changed?.Invoke();
    }
}
