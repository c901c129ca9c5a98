// Stands in for UMA's UMAMaterial asset: only its name is used here (a caller imports its members statically).
using UnityEngine;

namespace UMA
{
    public class UMAMaterial : ScriptableObject
    {
    }
}
