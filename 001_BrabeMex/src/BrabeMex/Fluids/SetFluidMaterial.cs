/*
 * Sets this object's renderer to the material of the fluid named by fluidKey, found through the
 * FluidManager singleton, at Start and on each UpdateVisuals call.
 */
using UnityEngine;

namespace BrabeMex.Fluids
{
    [RequireComponent(typeof(Renderer))]
    public class SetFluidMaterial : MonoBehaviour
    {
        [SerializeField] private string fluidKey;
        private Renderer _renderer;

        private void Start()
        {
            UpdateVisuals();
        }

        public void UpdateVisuals()
        {
            if (!_renderer) _renderer = GetComponent<Renderer>();
            // An unknown key resolves to the generic fluid's material.
            _renderer.material = FluidManager.Instance.GetFluid(fluidKey).GetMaterial();
        }
    }
}
