/*
 * Gives this object a private, editable copy of its mask texture and tracks which texels still
 * need to be cut. On enable it copies the material's texture into a new point-filtered Texture2D
 * and assigns it to the material. It also records every texel whose red channel exceeds 0.9.
 * RemovePixels takes texel coordinates and fires RedChannelComplete when the last recorded red
 * texel is removed. On disable a fresh copy of the reference is assigned again, discarding edits.
 * SetEnabledChannels toggles one shader keyword per color channel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SliceOcculusion {
    [RequireComponent(typeof(MeshCollider))]
    public class SliceTarget : MonoBehaviour {
        public MeshRenderer meshRenderer;
        public Color TestColor;
        public Material material;
        /// <summary>
        /// The source texture. When it is unset, InitializeEditableTexture reads it from the
        /// renderer's material under TextureName.
        /// </summary>
        [SerializeField] UnityEngine.Texture refTexture;
        [SerializeField] Texture copyTexture;
        public Texture2D editableTexture;
        public string TextureName = "_TestMaskTex";

        public UnityEngine.Events.UnityEvent RedChannelComplete;
        /// <summary>
        /// Cleared and refilled by SetPixelLists on every enable, so each red texel appears once.
        /// </summary>
        [SerializeField] List<Vector2Int> RedChannelPixels;

        public void InitializeEditableTexture() {

            if (refTexture == null) {
                meshRenderer = GetComponent<MeshRenderer>();
                // Renderer.material returns this renderer's own material instance, so the texture
                // swap below affects only this object.
                material = meshRenderer.material;
                refTexture = material.GetTexture(TextureName);
            }
            // The copy is an sRGB RGBA32 texture with no mipmaps and the same size as the
            // reference, as Graphics.CopyTexture needs matching dimensions.
            copyTexture = new Texture2D(refTexture.width, refTexture.height, TextureFormat.RGBA32, false, false);
            Graphics.CopyTexture(refTexture, copyTexture);
            copyTexture.IncrementUpdateCount();
            // editableTexture is the same object as copyTexture, typed as Texture2D so its pixels
            // can be read.
            editableTexture = copyTexture as Texture2D;
            // Point filtering samples single texels without blending neighbours.
            editableTexture.filterMode = FilterMode.Point;
            editableTexture.Apply();


            material.SetTexture(TextureName, editableTexture);
            // Scans the copy just assigned, so the red texel list matches the texture now shown.
            SetPixelLists(editableTexture);
        }

        private void OnEnable() {
            InitializeEditableTexture();
        }

        /// <summary>
        /// Visits every texel, column by column. A 256x256 texture means 65,536 GetPixel calls on
        /// each enable.
        /// </summary>
        void SetPixelLists(Texture2D texture) {
            RedChannelPixels.Clear();
            Vector2Int Size = new Vector2Int(texture.width, texture.height);
            for (int i = 0; i < Size.x; i++)
            {
                for (int j = 0; j < Size.y; j++)
                {

                    // Only strongly red texels (red above 0.9) count as targets.
                    if (texture.GetPixel(i, j).r > .9f) {
                        RedChannelPixels.Add(new Vector2Int(i, j));
                    }
                }
            }
        }
        /// <summary>
        /// Coordinates not in the list, including ones already removed, are ignored. The event
        /// therefore fires once per enable, when the list becomes empty. Contains and Remove both
        /// scan the list linearly.
        /// </summary>
        public void RemovePixels(Vector2Int Coordinate, Utility.ToolType CurrentTool) {
            if (RedChannelPixels.Contains(Coordinate)) {
                RedChannelPixels.Remove(Coordinate);
                if (RedChannelPixels.Count <= 0) {
                    RedChannelComplete.Invoke();
                }
            }
        }

        private void OnDisable() {
            // Reassigns a fresh, unedited copy of the reference texture, so cuts made while
            // enabled do not persist.
            copyTexture = new Texture2D(refTexture.width, refTexture.height, TextureFormat.RGBA32, false, false);
            Graphics.CopyTexture(refTexture, copyTexture);
            copyTexture.IncrementUpdateCount();
            editableTexture = copyTexture as Texture2D;
            editableTexture.filterMode = FilterMode.Point;
            editableTexture.Apply();
            material.SetTexture(TextureName, editableTexture);

        }
        /// <summary>
        /// Each keyword changes only when its state differs from the requested flag, so repeated
        /// calls with the same flags change nothing.
        /// </summary>
        public void SetEnabledChannels(bool r, bool g, bool b) {
            if (r) {
                if (material.IsKeywordEnabled("R_ENABLED") == false) {
                    material.EnableKeyword("R_ENABLED");
                }
            }
            else {
                if (material.IsKeywordEnabled("R_ENABLED") == true) {
                    material.DisableKeyword("R_ENABLED");
                }
            }

            if (g) {
                if (material.IsKeywordEnabled("G_ENABLED") == false) {
                    material.EnableKeyword("G_ENABLED");
                }
            }
            else {
                if (material.IsKeywordEnabled("G_ENABLED") == true) {
                    material.DisableKeyword("G_ENABLED");
                }
            }

            if (b) {
                if (material.IsKeywordEnabled("B_ENABLED") == false) {
                    material.EnableKeyword("B_ENABLED");
                }
            }
            else {
                if (material.IsKeywordEnabled("B_ENABLED") == true) {
                    material.DisableKeyword("B_ENABLED");
                }
            }
        }
    }
}
