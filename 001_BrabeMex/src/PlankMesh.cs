/*
 * On enable, gives this object's MeshCollider the mesh from its MeshFilter.
 */
using UnityEngine;

public class PlankMesh : MonoBehaviour
{
    void OnEnable()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        GetComponent<MeshCollider>().sharedMesh = meshFilter.mesh;
    }
}
