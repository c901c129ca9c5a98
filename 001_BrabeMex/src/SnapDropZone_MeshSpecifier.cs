using UnityEngine;

/// <summary>
/// Only holds the filter and renderer references; it has no behaviour of its own.
/// </summary>
public class SnapDropZone_MeshSpecifier : MonoBehaviour
{
    /// <summary>
    /// MeshFilter of new mesh
    /// </summary>
    public MeshFilter Filter;

    /// <summary>
    /// MeshRenderer of new mesh
    /// </summary>
    public MeshRenderer Renderer;
}
