/*
 * Reveals parts of a material by painting white squares into a mask render texture wherever
 * particles hit this object. Start binds the mask to the material's _MaskTex slot and clears it to
 * black. Each particle collision then reads the colliding system's events for this object. For
 * each contact point, it may spawn a hit effect, converts the point to texture coordinates from
 * the renderer's local bounds, and draws a square there. Squares are never erased after Start, so
 * revealed areas build up with every hit.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DynamicMaskUpdater : MonoBehaviour
{
    public Material interferenceMaterial;   
    public RenderTexture maskTexture;       
    public GameObject hitEffectPrefab;       
    public float hitSize = 0.05f;           

    void Start()
    {
        interferenceMaterial.SetTexture("_MaskTex", maskTexture);

        ClearMaskTexture();
    }

    void ClearMaskTexture()
    {
        RenderTexture.active = maskTexture;
        // Clears color only and not depth, leaving the whole mask black, which means nothing is
        // revealed yet.
        GL.Clear(false, true, Color.black);
        RenderTexture.active = null;
    }

    void OnParticleCollision(GameObject other)
    {
        ParticleSystem ps = other.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
            // Fills the list with only the events that occurred on this object; the list is
            // allocated anew on every collision callback.
            int numCollisionEvents = ps.GetCollisionEvents(gameObject, collisionEvents);

            for (int i = 0; i < numCollisionEvents; i++)
            {
                Vector3 worldPos = collisionEvents[i].intersection;
                
                if (hitEffectPrefab != null)
                {
                    Instantiate(hitEffectPrefab, worldPos, Quaternion.identity);
                }

                Vector2 uv = WorldToUV(worldPos);
                RevealAtPosition(uv);
            }
        }
    }

    /// <summary>
    /// Maps a hit to texture coordinates from the bounds' x and y extents. The point and the
    /// renderer's local bounds are both in local space. Depth (z) is ignored.
    /// </summary>
    Vector2 WorldToUV(Vector3 worldPos)
    {
        Renderer renderer = GetComponent<Renderer>();
        
        // First, transform the collision point to the local space of the object
        Vector3 localPos = renderer.transform.InverseTransformPoint(worldPos);
    
        // Calculate UV from the renderer's bounds
        Bounds bounds = renderer.localBounds;
        
        // InverseLerp clamps to 0..1, so hits outside the bounds land on the edge; with x bounds
        // -0.5..0.5, a local x of 0.25 gives u = 0.75.
        float u = Mathf.InverseLerp(bounds.min.x, bounds.max.x, localPos.x);
        float v = Mathf.InverseLerp(bounds.min.y, bounds.max.y, localPos.y);

        // Apply the texture scaling and offset
        u = u * renderer.material.mainTextureScale.x + renderer.material.mainTextureOffset.x;
        v = v * renderer.material.mainTextureScale.y + renderer.material.mainTextureOffset.y;

        return new Vector2(u, v);
    }


    void RevealAtPosition(Vector2 uv)
    {
        RenderTexture.active = maskTexture;
        GL.PushMatrix();
        // Pixel coordinates with the origin at the bottom-left, which is why the UV is multiplied
        // by the texture size below.
        GL.LoadPixelMatrix(0, maskTexture.width, 0, maskTexture.height);
        GL.Color(Color.white);

        float centerX = uv.x * maskTexture.width;
        float centerY = uv.y * maskTexture.height;
        // A half-width taken from the texture width for both axes: hitSize 0.05 on a
        // 512-pixel-wide mask gives 25.6, a square about 51 pixels across.
        float size = hitSize * maskTexture.width;

        GL.Begin(GL.QUADS);
        GL.Vertex3(centerX - size, centerY - size, 0);
        GL.Vertex3(centerX + size, centerY - size, 0);
        GL.Vertex3(centerX + size, centerY + size, 0);
        GL.Vertex3(centerX - size, centerY + size, 0);
        GL.End();

        GL.PopMatrix();

        RenderTexture.active = null;
    }
}
