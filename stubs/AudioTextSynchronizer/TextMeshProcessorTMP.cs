// Stands in for Audio Text Synchronizer's TextMesh Pro effects processor: a component switched on and off; it draws no effect here.
using UnityEngine;

namespace AudioTextSynchronizer.TextEffects.Components
{
    public class TextMeshProcessorTMP : MonoBehaviour
    {
    }
}
