/*
 * Pulses emission on this object's own mesh: before each base pulse it finds the renderer if none
 * is assigned, makes its material the target and enables its emission keyword.
 */
using System.Collections;
using UnityEngine;

public class EmissionPulsesSelf : EmissionPulse
{
    [SerializeField] private MeshRenderer meshRenderer;

    protected override void Start() {
        if (meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();
        }
    }

    protected override IEnumerator DoPulse() {
        CacheSelfMaterialForPulse();
        yield return base.DoPulse();
    }

    private void CacheSelfMaterialForPulse() {
        if (meshRenderer == null) {
            meshRenderer = GetComponent<MeshRenderer>();
        }

        if (meshRenderer == null) {
            return;
        }

        // Reading material rather than sharedMaterial gives this renderer its own material
        // instance, so other objects sharing the asset do not pulse.
        targetMaterial = meshRenderer.material;

        if (targetMaterial != null) {
            targetMaterial.EnableKeyword("_EMISSION");
        }
    }
}
