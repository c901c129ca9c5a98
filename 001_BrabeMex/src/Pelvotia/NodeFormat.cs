/*
 * Serializable keys that choose an operation node's icon material and color.
 */
using System;

namespace Pelvotia
{
    [Serializable]
    public class NodeFormat
    {
        public string materialKey;
        public string colorKey;
    }
}
