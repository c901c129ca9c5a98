/*
 * On Start, clears the renderer's per-instance property overrides, then assigns the shared
 * material that MaterialTable holds for this type and color key, or null if none is registered.
 */
using UnityEngine;

public class InstancingEnable : MonoBehaviour
{
    [SerializeField]
    private string type;
    [SerializeField]
    private string colorKey;
    [SerializeField]
    private MeshRenderer meshRenderer;

    public void Start()
    {
        meshRenderer.SetPropertyBlock(new MaterialPropertyBlock());
        meshRenderer.sharedMaterial = MaterialTable.GetMaterial(type, colorKey);
    }
}
