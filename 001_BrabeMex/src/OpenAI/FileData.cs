/*
 * Raw file bytes paired with a file name.
 */
namespace OpenAI
{
    public struct FileData
    {
        public byte[] Data;
        public string Name;
    }
}
