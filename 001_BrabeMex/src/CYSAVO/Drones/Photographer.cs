/*
 * Takes snapshots of the render texture shown on its child MeshRenderer. OnSnapshot spawns a
 * photoPrefab near spawnTransform and passes it with that texture to
 * Photobook.AddObjectToPhotobook. Setting debugSnapshot triggers a single snapshot on the next
 * Update.
 */
using UnityEngine;

namespace CYSAVO.Drones
{
    public class Photographer : MonoBehaviour
    {
        private RenderTexture renderTexture;
        private Material blitMaterial;

        [SerializeField]
        private GameObject photoPrefab;

        [SerializeField]
        private Transform spawnTransform;

        private void Awake()
        {
            var renderer = GetComponentInChildren<MeshRenderer>();

            blitMaterial = renderer.sharedMaterial;
            // Null if the material's main texture is not a RenderTexture.
            renderTexture = blitMaterial.mainTexture as RenderTexture;
        }

        public bool debugSnapshot = false;

        private void Update()
        {
            if (debugSnapshot)
            {
                debugSnapshot = false;
                OnSnapshot();
            }
        }

        public void OnSnapshot(Vector2? circleposition = null)
        {
            // Offset of 0 to 1 on x, 1 to 2 on z and 0.1 up.
            var randVec = new Vector3(Random.value, 0.1f, Random.value + 1);
            Photobook.AddObjectToPhotobook(Instantiate(photoPrefab, spawnTransform.position + randVec, transform.rotation), renderTexture);
        }
        
    }
}
