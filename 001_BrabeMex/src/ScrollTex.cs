/*
 * Scrolls the renderer's main texture offset by scrollX and scrollY units per second of game time.
 */
using UnityEngine;

public class ScrollTex:MonoBehaviour
{
    public float scrollX = 0.5f;
    public float scrollY = 0.5f;
    
    void Update()
    {
        float OffsetX = Time.time * scrollX;
        float OffsetY = Time.time * scrollY;
        GetComponent<Renderer>().material.mainTextureOffset = new Vector2(OffsetX, OffsetY);
    }
}
