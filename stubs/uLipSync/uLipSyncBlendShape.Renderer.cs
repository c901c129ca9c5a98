// Part of the stand-in for uLipSync.uLipSyncBlendShape: the face mesh it drives and the table entries looked up on it.
using UnityEngine;

namespace uLipSync
{
    public partial class uLipSyncBlendShape
    {
        public SkinnedMeshRenderer skinnedMeshRenderer;

        // Adds a phoneme's entry, its index found by blend shape name on the face mesh (-1 when the mesh has no such shape).
        public BlendShapeInfo AddBlendShape(string phoneme, string blendShape)
        {
            var mesh = skinnedMeshRenderer != null ? skinnedMeshRenderer.sharedMesh : null;
            var info = new BlendShapeInfo { phoneme = phoneme, index = mesh != null ? mesh.GetBlendShapeIndex(blendShape) : -1 };
            blendShapes.Add(info);
            return info;
        }
    }
}
