/*
 * Text annotation with a type, start and end indices, and a file citation.
 */
namespace OpenAI
{
    public struct Annotation
    {
        public string Type;
        public string Text;
        public int StartIndex;
        public int EndIndex;
        public FileCitation FileCitation;
    }
}
