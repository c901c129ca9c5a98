/*
 * Scrolls this object's main texture by elapsed time times each axis speed.
 */
using UnityEngine;

public class TileTexture : MonoBehaviour
{
    [SerializeField]
    float scrollSpeedx = 0.9f;
    [SerializeField]
    float scrollSpeedy = 0.9f;

    MeshRenderer Renderer;
    void Start()
    {
        Renderer = GetComponent<MeshRenderer>();
    }
    void FixedUpdate()
    {
        // At 2 seconds with speed 0.9, the offset is 1.8.
        float offsetX = Time.time * scrollSpeedx;
        float offsetY = Time.time * scrollSpeedy;
        Renderer.material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
    }
}
