/*
 * Swaps one material slot of the mesh between a transparent material and the material it had on
 * Awake.
 */
using UnityEngine;

namespace ElleNix.PelraTec
{
    [RequireComponent(typeof(Collider))]
    public class PtoTransparentIntersection : MonoBehaviour
    {
        [SerializeField] int _materialIndex = 1;
        [SerializeField] Material _transparentMaterial;

        MeshRenderer _mesh;
        Material _originalMaterial;


        void Awake()
        {
            _mesh = GetComponent<MeshRenderer>();
            _originalMaterial = _mesh.materials[_materialIndex];
        }

        public void UpdateMaterial(bool val)
        {
            // Renderer.materials returns a copy of the array, so the slot is changed on that copy
            // and the whole array is assigned back.
            var tmp = _mesh.materials;
            tmp[_materialIndex] = val ? _transparentMaterial : _originalMaterial;
            _mesh.materials = tmp;
        }
    }
}
