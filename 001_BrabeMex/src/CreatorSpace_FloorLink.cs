/*
 * Registers the scene's floor renderer as a static instance and caches the material at
 * FloorMatIndex in Awake, so that swappers can restore it later; the last Awake to run sets
 * Instance.
 */
using UnityEngine;

public class CreatorSpace_FloorLink : MonoBehaviour
{
    public static CreatorSpace_FloorLink Instance;

    public MeshRenderer FloorRenderer;

    [Header("This is the index of the material of the renderer to swap.")]
    public int FloorMatIndex;

    [HideInInspector]
    public Material originalFloorMaterial;

    private void Awake()
    {
        Instance = this;
        originalFloorMaterial = FloorRenderer.materials[FloorMatIndex];
    }
}
