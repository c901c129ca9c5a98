/*
 * Defines one history action, either a field change or a whole stroke payload, and the step that
 * groups such actions into undo and redo lists.
 */
using System.Collections.Generic;

namespace BrabeMex.Scratchpad
{
    /// <summary>Document mutation applied by history undo/redo.</summary>
    public struct ScratchpadHistoryAction
    {
        /// <summary>
        /// When true, the action carries StrokePayload; otherwise Change holds the field write.
        /// </summary>
        public bool IsStroke;
        public string Id;
        public byte[] StrokePayload;
        public ScratchpadChange Change;
        public string PageId;

        /// <summary>
        /// Id and PageId are copied from the change so history lookups can compare Id on both kinds
        /// of action.
        /// </summary>
        public static ScratchpadHistoryAction Field(in ScratchpadChange change) =>
            new ScratchpadHistoryAction { IsStroke = false, Id = change.Id, PageId = change.PageId, Change = change };

        public static ScratchpadHistoryAction Stroke(string id, byte[] payload, string pageId = "") =>
            new ScratchpadHistoryAction { IsStroke = true, Id = id ?? string.Empty, PageId = pageId ?? string.Empty, StrokePayload = payload };

        /// <summary>
        /// A removal is a field action with key Remove, zero numbers and empty strings.
        /// </summary>
        public static ScratchpadHistoryAction Remove(string id) =>
            Field(new ScratchpadChange(ScratchpadDataKey.Remove, id, 0, 0, 0, "", ""));
    }

    /// <summary>Actions undone/redone together as one step.</summary>
    public sealed class ScratchpadHistoryStep
    {
        /// <summary>
        /// The list references are readonly, but ScratchpadHistory amends their contents in place.
        /// </summary>
        public readonly List<ScratchpadHistoryAction> Undo = new();
        public readonly List<ScratchpadHistoryAction> Redo = new();
    }
}
