/*
 * Four reply styles, ranging from conversational to silent or empty.
 */
using UnityEngine;

namespace BRATAREL
{
    public enum ResponseMode
    {
        Conversational,
        DirectToolResponse,
        Silent,
        Empty
    }
} 
