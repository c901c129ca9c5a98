/*
 * Scrolls the main and emission textures of the renderer's second material sideways at speed units
 * per second.
 */
using UnityEngine;

public class Pan : MonoBehaviour
{
    private Material mat;
    public float speed = 0.5f; 

    void Start()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        mat = meshRenderer.materials[1];
    }

    void Update()
    {
        // The offset is absolute, not added each frame: after 4 seconds at 0.5 it is 2.
        mat.SetTextureOffset("_MainTex", new Vector2(Time.time * speed, 0));
        mat.SetTextureOffset("_EmissionMap", new Vector2(Time.time * speed, 0));
    }
}
