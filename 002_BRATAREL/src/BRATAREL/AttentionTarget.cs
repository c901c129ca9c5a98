/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace BRATAREL {
    public class AttentionTarget : MonoBehaviour
    {
    }

} 
