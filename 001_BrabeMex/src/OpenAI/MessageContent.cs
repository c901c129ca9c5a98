/*
 * Message content: a type tag plus text whose value carries a list of annotations.
 */
using System.Collections.Generic;

namespace OpenAI
{
    public struct MessageContent
    {
        public string Type;
        public MessageText Text;
    }

    public struct MessageText
    {
        public string Value;
        public List<Annotation> Annotations;
    }
}
