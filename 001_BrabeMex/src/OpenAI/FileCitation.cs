/*
 * A cited file's ID with the quoted text from it.
 */
namespace OpenAI
{
    public struct FileCitation
    {
        public string FileId;
        public string Quote;
    }
}
