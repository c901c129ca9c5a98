// Stands in for Unity.XR.CoreUtils.MaterialUtils: AddMaterial puts one more material at the end of a renderer's shared materials.
using UnityEngine;

namespace Unity.XR.CoreUtils
{
    public static class MaterialUtils
    {
        public static void AddMaterial(Renderer renderer, Material material)
        {
            var old = renderer.sharedMaterials;
            var materials = new Material[old.Length + 1];
            old.CopyTo(materials, 0);
            materials[old.Length] = material;
            renderer.sharedMaterials = materials;
        }
    }
}
