/*
 * Immutable record of one scratchpad edit, with a data key, an element id, generic int, float,
 * float and string payload slots, and a page id. Null strings are stored as empty strings.
 */
namespace BrabeMex.Scratchpad
{
    public readonly struct ScratchpadChange
    {
        public readonly ScratchpadDataKey Key;
        public readonly string Id;
        public readonly int I;
        public readonly float A;
        public readonly float B;
        public readonly string S;
        public readonly string PageId;

        public ScratchpadChange(ScratchpadDataKey key, string id, int i = 0, float a = 0f, float b = 0f,
            string s = "", string pageId = "")
        {
            Key = key;
            Id = id ?? string.Empty;
            I = i;
            A = a;
            B = b;
            S = s ?? string.Empty;
            PageId = pageId ?? string.Empty;
        }

        /// <summary>
        /// The fields are readonly, so this builds a full copy in which only the page id differs.
        /// </summary>
        public ScratchpadChange WithPage(string pageId)
        {
            return new ScratchpadChange(Key, Id, I, A, B, S, pageId);
        }
    }
}
