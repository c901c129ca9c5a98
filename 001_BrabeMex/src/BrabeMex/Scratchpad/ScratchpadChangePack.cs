/*
 * Converts scratchpad state into flat object arrays and back, in three shapes: a change stream
 * tagged kind 0, a draw stream tagged kind 1 that carries one stroke's points, and a full layout
 * made of parallel per-field column arrays. Each pack method and its unpack method use the same
 * positions, so a field added on one side must go at the same index on the other. Unpack methods
 * clear their output lists first and read each slot through TryReadInt or TryReadFloat. They
 * return false at the first numeric slot of the wrong type, or when the array is shorter than its
 * header's count requires. In a layout, stroke payloads travel as one length-prefixed byte blob
 * and are split again on arrival.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.Scratchpad
{
    public static class ScratchpadChangePack
    {
        /// <summary>
        /// Slot 0 of every stream array holds one of these kinds. TryGetStreamKind reads it so a
        /// receiver can choose between TryUnpackStream and TryUnpackDrawStream.
        /// </summary>
        public const int StreamKindChanges = 0;
        public const int StreamKindDraw = 1;
        /// <summary>
        /// The change stream header is kind, generation and change count. Each change then takes
        /// seven slots in the order key, id, I, A, B, S, page id.
        /// </summary>
        public const int StreamChangeHeaderLength = 3;
        public const int StreamFieldsPerChange = 7;
        /// <summary>
        /// The draw header is kind, generation, stroke id, packed color, width, origin x, origin y,
        /// page id and point count. Two float slots per point follow it.
        /// </summary>
        public const int StreamDrawHeaderLength = 9;
        /// <summary>
        /// This is the minimum element count TryUnpackLayout accepts: fourteen page and change
        /// columns plus three stroke columns. PackLayout appends the active page index as an
        /// eighteenth element, and the reader takes it only when it is present.
        /// </summary>
        public const int LayoutLength = 17;

        /// <summary>
        /// A null or empty change list yields an empty array rather than a header with count zero,
        /// and TryUnpackStream rejects that array as shorter than the header. Example: two changes
        /// give 3 + 2 * 7 = 17 slots.
        /// </summary>
        public static object[] PackStream(int generation, IReadOnlyList<ScratchpadChange> changes)
        {
            if (changes == null || changes.Count == 0)
                return Array.Empty<object>();

            var data = new object[StreamChangeHeaderLength + changes.Count * StreamFieldsPerChange];
            data[0] = StreamKindChanges;
            data[1] = generation;
            data[2] = changes.Count;
            var index = StreamChangeHeaderLength;
            for (var i = 0; i < changes.Count; i++)
            {
                var change = changes[i];
                data[index++] = (int)change.Key;
                // Null strings are written as empty, so the reader's `as string` casts find a
                // string in these slots.
                data[index++] = change.Id ?? string.Empty;
                data[index++] = change.I;
                data[index++] = change.A;
                data[index++] = change.B;
                data[index++] = change.S ?? string.Empty;
                data[index++] = change.PageId ?? string.Empty;
            }
            return data;
        }

        public static object[] PackDrawStream(int generation, string strokeId, int packedColor,
            float width, Vector2 origin, string pageId, IReadOnlyList<Vector2> relativePoints)
        {
            // A null point list packs as count zero. Five points give 9 + 5 * 2 = 19 slots.
            var count = relativePoints?.Count ?? 0;
            var data = new object[StreamDrawHeaderLength + count * 2];
            data[0] = StreamKindDraw;
            data[1] = generation;
            data[2] = strokeId ?? string.Empty;
            data[3] = packedColor;
            data[4] = width;
            data[5] = origin.x;
            data[6] = origin.y;
            data[7] = pageId ?? string.Empty;
            data[8] = count;
            var index = StreamDrawHeaderLength;
            for (var i = 0; i < count; i++)
            {
                data[index++] = relativePoints[i].x;
                data[index++] = relativePoints[i].y;
            }
            return data;
        }

        /// <summary>
        /// kind stays -1 when the array is null or empty, and becomes 0 when slot 0 is not an int,
        /// byte or short.
        /// </summary>
        public static bool TryGetStreamKind(object[] data, out int kind)
        {
            kind = -1;
            if (data == null || data.Length == 0) return false;
            return TryReadInt(data[0], out kind);
        }

        public static bool TryUnpackStream(object[] data, out int generation, List<ScratchpadChange> into)
        {
            generation = 0;
            // The list is cleared before validation, so a false return never leaves results from
            // an earlier call in it.
            into?.Clear();
            if (data == null || into == null || data.Length < StreamChangeHeaderLength)
                return false;
            if (!TryReadInt(data[0], out var kind) || kind != StreamKindChanges)
                return false;
            if (!TryReadInt(data[1], out generation))
                return false;
            // A negative count is rejected before it can make the required length smaller than the
            // header.
            if (!TryReadInt(data[2], out var count) || count < 0)
                return false;
            // The length is checked once here, so the loop below indexes without bounds tests.
            // Slots beyond the required length are ignored.
            var required = StreamChangeHeaderLength + count * StreamFieldsPerChange;
            if (data.Length < required)
                return false;
            var index = StreamChangeHeaderLength;
            for (var i = 0; i < count; i++)
            {
                if (!TryReadInt(data[index++], out var key))
                    return false;
                // A string slot of the wrong type is read as empty, whereas a numeric slot of the
                // wrong type aborts the whole unpack.
                var id = data[index++] as string ?? string.Empty;
                if (!TryReadInt(data[index++], out var iValue))
                    return false;
                if (!TryReadFloat(data[index++], out var a))
                    return false;
                if (!TryReadFloat(data[index++], out var b))
                    return false;
                var s = data[index++] as string ?? string.Empty;
                var pageId = data[index++] as string ?? string.Empty;
                // The key is cast without checking that it names a defined ScratchpadDataKey
                // value.
                into.Add(new ScratchpadChange((ScratchpadDataKey)key, id, iValue, a, b, s, pageId));
            }
            return true;
        }

        public static bool TryUnpackDrawStream(object[] data, out int generation, out string strokeId, out int packedColor, out float width, out Vector2 origin, out string pageId, List<Vector2> relativePoints)
        {
            generation = 0;
            strokeId = string.Empty;
            packedColor = 0;
            width = 0f;
            origin = default;
            pageId = string.Empty;
            relativePoints?.Clear();
            if (data == null || relativePoints == null || data.Length < StreamDrawHeaderLength)
                return false;
            if (!TryReadInt(data[0], out var kind) || kind != StreamKindDraw) return false;
            if (!TryReadInt(data[1], out generation)) return false;
            strokeId = data[2] as string ?? string.Empty;
            if (!TryReadInt(data[3], out packedColor)) return false;
            if (!TryReadFloat(data[4], out width)) return false;
            if (!TryReadFloat(data[5], out var x)) return false;
            if (!TryReadFloat(data[6], out var y)) return false;
            pageId = data[7] as string ?? string.Empty;
            // The count is validated before origin is assigned. On failure here, origin keeps its
            // default, while generation, stroke id, color, width and page id keep the values
            // already read.
            if (!TryReadInt(data[8], out var count) || count < 0) return false;
            origin = new Vector2(x, y);
            var required = StreamDrawHeaderLength + count * 2;
            if (data.Length < required) return false;
            var index = StreamDrawHeaderLength;
            for (var i = 0; i < count; i++)
            {
                // Points are read in pairs. If either coordinate has the wrong type, the method
                // returns false and the points read so far stay in the list.
                if (!TryReadFloat(data[index++], out var px) || !TryReadFloat(data[index++], out var py))
                    return false;
                relativePoints.Add(new Vector2(px, py));
            }
            return true;
        }

        /// <summary>
        /// Splits pages and changes into one typed array per field, so the result has 18 elements
        /// whatever the counts. Stroke ids, stroke page ids and payloads are expected to line up by
        /// index.
        /// </summary>
        public static object[] PackLayout(
            IReadOnlyList<ScratchpadPageData> pages,
            IReadOnlyList<ScratchpadChange> changes,
            string[] strokeIds = null, string[] strokePageIds = null, byte[][] strokePayloads = null,
            int activePageIndex = 0)
        {
            // Null stroke arrays become empty arrays so their slots still hold a string[].
            strokeIds ??= Array.Empty<string>();
            strokePageIds ??= Array.Empty<string>();
            var payloadBlob = PackStrokeBlob(strokePayloads);
            var pageCount = pages?.Count ?? 0;
            var ids = new string[pageCount];
            var widths = new int[pageCount];
            var heights = new int[pageCount];
            var anchors = new int[pageCount];
            var backgrounds = new int[pageCount];
            var borders = new int[pageCount];
            var locked = new int[pageCount];
            for (var i = 0; i < pageCount; i++)
            {
                var page = pages[i];
                ids[i] = page?.id ?? string.Empty;
                // A null page entry packs with the same defaults the reader uses for missing
                // values: 10 by 10 units, anchor 4, white background, black border and unlocked.
                widths[i] = page?.widthUnits ?? 10;
                heights[i] = page?.heightUnits ?? 10;
                anchors[i] = page?.anchorIndex ?? 4;
                // Colors go through ScratchpadGateway.PackColor, which puts red in the top byte of
                // one int.
                backgrounds[i] = ScratchpadGateway.PackColor(page?.backgroundColor ?? Color.white);
                borders[i] = ScratchpadGateway.PackColor(page?.borderColor ?? Color.black);
                locked[i] = page != null && page.locked ? 1 : 0;
            }
            var changeCount = changes?.Count ?? 0;
            var keys = new int[changeCount];
            var changeIds = new string[changeCount];
            var ints = new int[changeCount];
            var a = new float[changeCount];
            var b = new float[changeCount];
            var s = new string[changeCount];
            var changePageIds = new string[changeCount];
            for (var i = 0; i < changeCount; i++)
            {
                var c = changes[i];
                keys[i] = (int)c.Key;
                changeIds[i] = c.Id ?? string.Empty;
                ints[i] = c.I;
                a[i] = c.A;
                b[i] = c.B;
                s[i] = c.S ?? string.Empty;
                changePageIds[i] = c.PageId ?? string.Empty;
            }
            // This index order is the contract with TryUnpackLayout: 0–6 are page columns, 7–13
            // change columns, 14–16 stroke ids, stroke page ids and the payload blob, and 17 the
            // active page.
            return new object[]
            {
                ids, widths, heights, anchors, backgrounds, borders, locked,
                keys, changeIds, ints, a, b, s, changePageIds,
                strokeIds, strokePageIds, payloadBlob, activePageIndex
            };
        }

        /// <summary>
        /// The page count comes from the id column alone. The other page columns may be shorter or
        /// missing, and then fall back per element. A layout with no page ids, or without a key
        /// column, returns false, although in the second case pages have already been filled.
        /// </summary>
        public static bool TryUnpackLayout(object[] data, List<ScratchpadPageData> pages, List<ScratchpadChange> into,
            out string[] strokeIds, out string[] strokePageIds, out byte[][] strokePayloads, out int activePageIndex)
        {
            pages?.Clear();
            into?.Clear();
            strokeIds = Array.Empty<string>();
            strokePageIds = Array.Empty<string>();
            strokePayloads = Array.Empty<byte[]>();
            activePageIndex = 0;
            if (data == null || data.Length < LayoutLength || pages == null || into == null)
                return false;
            var ids = data[0] as string[];
            var widths = data[1] as int[];
            var heights = data[2] as int[];
            var anchors = data[3] as int[];
            var backgrounds = data[4] as int[];
            var borders = data[5] as int[];
            var locked = data[6] as int[];
            if (ids == null || ids.Length == 0)
                return false;
            var defaultBackground = ScratchpadGateway.PackColor(Color.white);
            var defaultBorder = ScratchpadGateway.PackColor(Color.black);
            for (var i = 0; i < ids.Length; i++)
            {
                // Missing width, height, anchor or color entries take the packing defaults. The
                // anchor is clamped to 0..8, so an out-of-range 12 becomes 8.
                pages.Add(new ScratchpadPageData
                {
                    id = ids[i] ?? string.Empty,
                    widthUnits = At(widths, i, 10),
                    heightUnits = At(heights, i, 10),
                    anchorIndex = Mathf.Clamp(At(anchors, i, 4), 0, 8),
                    backgroundColor = ScratchpadGateway.UnpackColor(At(backgrounds, i, defaultBackground)),
                    borderColor = ScratchpadGateway.UnpackColor(At(borders, i, defaultBorder)),
                    locked = At(locked, i, 0) != 0
                });
            }

            var keys = data[7] as int[];
            var changeIds = data[8] as string[];
            var ints = data[9] as int[];
            var a = data[10] as float[];
            var b = data[11] as float[];
            var s = data[12] as string[];
            var changePageIds = data[13] as string[];
            // The change count comes from the key column. The other change columns default to
            // empty strings or zero when they are short or missing.
            if (keys == null)
                return false;
            for (var i = 0; i < keys.Length; i++)
            {
                into.Add(new ScratchpadChange((ScratchpadDataKey)keys[i], At(changeIds, i),
                    ints != null && i < ints.Length ? ints[i] : 0,
                    a != null && i < a.Length ? a[i] : 0f,
                    b != null && i < b.Length ? b[i] : 0f,
                    At(s, i), At(changePageIds, i)));
            }

            strokeIds = data[14] as string[] ?? Array.Empty<string>();
            strokePageIds = data[15] as string[] ?? Array.Empty<string>();
            // Payloads are split into exactly as many entries as there are stroke ids. If the blob
            // holds fewer records, the remaining entries are empty arrays.
            strokePayloads = UnpackStrokePayloads(data[16], strokeIds.Length);
            // The active page is optional. An array of exactly LayoutLength elements, or a
            // non-integer slot 17, leaves it at 0.
            if (data.Length >= LayoutLength + 1 && TryReadInt(data[LayoutLength], out var packedActivePage))
                activePageIndex = packedActivePage;
            return true;
        }

        /// <summary>
        /// Returns the fallback for a null array or an index outside it.
        /// </summary>
        private static int At(int[] values, int index, int fallback)
        {
            return values != null && index >= 0 && index < values.Length ? values[index] : fallback;
        }

        /// <summary>Packs polyline-stroke payloads into one byte[] (int32 length + raw bytes each).</summary>
        public static byte[] PackStrokeBlob(IReadOnlyList<byte[]> payloads)
        {
            if (payloads == null || payloads.Count == 0)
                return Array.Empty<byte>();
            // Each record is a 4-byte length followed by the bytes, and a null payload counts as
            // length zero. Example: payloads of 3 bytes and null give 4 + 3 + 4 = 11 bytes.
            var total = 0;
            for (var i = 0; i < payloads.Count; i++)
                total += 4 + (payloads[i]?.Length ?? 0);
            var blob = new byte[total];
            var offset = 0;
            for (var i = 0; i < payloads.Count; i++)
            {
                var data = payloads[i] ?? Array.Empty<byte>();
                WriteInt32(blob, ref offset, data.Length);
                if (data.Length == 0)
                    continue;
                Buffer.BlockCopy(data, 0, blob, offset, data.Length);
                offset += data.Length;
            }
            return blob;
        }

        /// <summary>Unpacks a stroke blob (or an already-split payload array) into payloads.</summary>
        public static byte[][] UnpackStrokePayloads(object packed, int expectedCount)
        {
            // A layout that already carries split payloads is returned as it is. Anything other
            // than byte[][] or byte[] yields an empty array.
            if (packed is byte[][] split)
                return split ?? Array.Empty<byte[]>();
            if (packed is byte[] blob)
                return SplitStrokeBlob(blob, expectedCount);
            return Array.Empty<byte[]>();
        }

        private static byte[][] SplitStrokeBlob(byte[] blob, int expectedCount)
        {
            if (blob == null || blob.Length == 0 || expectedCount <= 0)
                return Array.Empty<byte[]>();
            // When the blob is non-empty, expectedCount entries are returned. A record that is
            // missing, has a length of zero or less, or runs past the end becomes an empty array.
            var payloads = new byte[expectedCount][];
            var offset = 0;
            for (var i = 0; i < expectedCount; i++)
            {
                if (offset + 4 > blob.Length)
                {
                    payloads[i] = Array.Empty<byte>();
                    continue;
                }
                var length = ReadInt32(blob, ref offset);
                if (length <= 0 || offset + length > blob.Length)
                {
                    payloads[i] = Array.Empty<byte>();
                    continue;
                }
                var data = new byte[length];
                Buffer.BlockCopy(blob, offset, data, 0, length);
                offset += length;
                payloads[i] = data;
            }
            return payloads;
        }

        /// <summary>
        /// Writes little-endian, lowest byte first. Example: 300 is written as 44, 1, 0, 0.
        /// </summary>
        private static void WriteInt32(byte[] dest, ref int offset, int value)
        {
            dest[offset++] = (byte)(value);
            dest[offset++] = (byte)(value >> 8);
            dest[offset++] = (byte)(value >> 16);
            dest[offset++] = (byte)(value >> 24);
        }

        /// <summary>
        /// Reverses WriteInt32. The caller must make sure four bytes remain, which SplitStrokeBlob
        /// checks before calling.
        /// </summary>
        private static int ReadInt32(byte[] src, ref int offset)
        {
            var value = src[offset] | (src[offset + 1] << 8) | (src[offset + 2] << 16) | (src[offset + 3] << 24);
            offset += 4;
            return value;
        }

        /// <summary>
        /// Accepts a boxed int, byte or short. Any other type, including long or null, gives 0 and
        /// false.
        /// </summary>
        public static bool TryReadInt(object value, out int result)
        {
            switch (value)
            {
                case int i: result = i; return true;
                case byte b: result = b; return true;
                case short s: result = s; return true;
                default: result = 0; return false;
            }
        }

        /// <summary>
        /// Accepts float, int or double, narrowing double to float. Other types give 0 and false.
        /// </summary>
        public static bool TryReadFloat(object value, out float result)
        {
            switch (value)
            {
                case float f: result = f; return true;
                case int i: result = i; return true;
                case double d: result = (float)d; return true;
                default: result = 0f; return false;
            }
        }

        /// <summary>
        /// A null array, an out-of-range index and a null element all read as empty.
        /// </summary>
        private static string At(string[] values, int index)
        {
            return values != null && index >= 0 && index < values.Length ? values[index] ?? string.Empty : string.Empty;
        }
    }
}
