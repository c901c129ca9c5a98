/*
 * Caches this object's MeshFilter and its shared mesh at start, also in edit mode, with a quality
 * setting clamped to 0–1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OptimizeMesh : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField]
    private float _quality = .5f;

    private MeshFilter _renderer;
    private Mesh _mesh;

    void Start()
    {
        _renderer = GetComponent<MeshFilter>();  
        _mesh = _renderer.sharedMesh;
    }
}
