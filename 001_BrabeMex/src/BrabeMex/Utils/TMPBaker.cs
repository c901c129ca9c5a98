using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace BrabeMex.Utils
{
    [RequireComponent(typeof(TMP_Text))]
    public class TMPBaker : MonoBehaviour
    {
        // Cache built from TMP's already-generated meshes. The material is shared
        // per atlas (plus per color tag when one is in use). Deliberately NOT unique
        // per text instance: that is the whole point of the optimization.
        // The cache grows as unique text appears and never shrinks. For a fixed
        // label set (menus, name tags) it is bounded by the label count.
        static readonly Dictionary<string, BakedText> MeshCache =
            new Dictionary<string, BakedText>();
        static readonly Dictionary<(string, int), Material> MaterialCache =
            new Dictionary<(string, int), Material>();
        // Meshes are kept per atlas page so multi-page fonts remain correct.
        sealed class BakedText
        {
            public Mesh[] Meshes;
            public Texture[] Atlases;
            public int RefCount;
        }
        // Ability to set color tagging so TMPBakers can use different colors with the same text value.
        [SerializeField] string colorKey;
        static MaterialPropertyBlock _sharedPropertyBlock;
        static MaterialPropertyBlock SharedPropertyBlock =>
            _sharedPropertyBlock ??= new MaterialPropertyBlock();
        static readonly int BaseMapId = Shader.PropertyToID("_BaseMap");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        TMP_Text _text;
        MeshFilter _filter;
        MeshRenderer _renderer;
        // Additional layers for fonts that spread glyphs across multiple atlas pages.
        readonly List<MeshFilter> _extraFilters = new List<MeshFilter>();
        readonly List<MeshRenderer> _extraRenderers = new List<MeshRenderer>();
        string _heldCacheKey;
        int _lastEnabled;
        void Start()
        {
            _text = _text != null ? _text : GetComponent<TMP_Text>();
            _filter = _filter != null ? _filter : GetComponent<MeshFilter>();
            _renderer = _renderer != null ? _renderer : GetComponent<MeshRenderer>();
            _text.ForceMeshUpdate(ignoreActiveState: true, forceTextReparsing: true);
        }

        void OnDestroy()
        {
            DetachSharedMeshes();
            ReleaseHeldCache();
        }

        void LateUpdate()
        {
            if (!_text || !_text.enabled || !HasRenderableTmpGeometry())
            {
                // Any frame without renderable geometry restarts the bake delay.
                _lastEnabled = Time.frameCount;
                return;
            }
            // Bake only after the text has been renderable for 10 frames.
            if (Time.frameCount - _lastEnabled >= 10)
            {
                BakeTextMesh();
            }
        }

        // Returns false if the TMP_Text has no geometry ready to be baked
        bool HasRenderableTmpGeometry()
        {
            var pages = _text.textInfo?.meshInfo;
            if (pages == null) { return false; }

            for (int i = 0; i < pages.Length; i++)
            {
                if (pages[i].mesh != null && pages[i].vertexCount > 0)
                {
                    return true;
                }
            }
            return false;
        }
        void BakeTextMesh()
        {
            _filter = _filter != null ? _filter : GetComponent<MeshFilter>();
            _renderer = _renderer != null ? _renderer : GetComponent<MeshRenderer>();
            // The cache key combines the text string with font, size, alignment and color, so
            // labels differing in those settings get their own mesh.
            if (_text.text == null) { return; }
            string meshKey = $"{_text.text}|{(_text.font ? _text.font.GetInstanceID() : 0)}|{_text.fontSize}|{_text.alignment}|{(Color32)_text.color}";
            // Return baked mesh from cache therefore
            if (!TryGetValidCache(meshKey, out var baked))
            {
                // Capture the layout TMP has already computed instead of requesting
                // a second full layout from the same TMP_Text instance.
                baked = CaptureFromTmp();
                if (baked == null)
                {
                    return;
                }
                // A new entry starts at RefCount 0. RetainCache below takes this instance's
                // reference.
                MeshCache[meshKey] = baked;
            }
            // This must come before the text is hidden. If the text is already held, this does
            // nothing, so calling it again on later frames does not inflate RefCount.
            RetainCache(meshKey, baked);
            // Once TMP is disabled, HasRenderableTmpGeometry may still be true, so LateUpdate
            // keeps re-entering here. The cache lookup keeps that cheap.
            _text.enabled = false; // Hide text so that only the baked mesh renders
            ApplyBakedText(baked);
            HideTmpSubMeshes();
        }


        /// <summary>
        /// Attempt to get the baked mesh from cache - if it doesnt
        /// exists or is not valid, remove it from cache and return false
        /// </summary>
        static bool TryGetValidCache(string meshKey, out BakedText baked)
        {
            if (!MeshCache.TryGetValue(meshKey, out baked))
            {
                return false;
            }
            if (IsCacheValid(baked))
            {
                return true;
            }
            // Invalid entries are destroyed even if other bakers still reference them. Those
            // renderers then hold destroyed meshes until their own next bake.
            DestroyBakedAssets(baked);
            MeshCache.Remove(meshKey);
            baked = null;
            return false;
        }

       
        // Copies TMP's generated geometry into immortal meshes, one copy per atlas
        // page. CPU-side data is copied so the renderers no longer depend on TMP's
        // internal objects, and the final UploadMeshData(false) makes the copies
        // CPU-readable too. Atlas textures are persistent so each material's
        // _BaseMap reference stays valid for the lifetime of the cache entry.
        BakedText CaptureFromTmp()
        {
            var textInfo = _text.textInfo;
            if (textInfo?.meshInfo == null) { return null; }

            var meshes = new List<Mesh>();
            var atlases = new List<Texture>();
            for (int i = 0; i < textInfo.meshInfo.Length; i++)
            {
                var info = textInfo.meshInfo[i];
                if (info.mesh == null || info.vertexCount == 0) { continue; }

                var atlas = GetAtlas(info.material);
                if (!atlas) { continue; }

                // The page index i is kept in the mesh name. It can differ from the layer index
                // when empty pages are skipped.
                var copy = CreatePersistentMeshCopy(info.mesh, _text.text, i);
                meshes.Add(copy);
                atlases.Add(atlas);
            }
            // Returning null leaves TMP visible, and the bake is tried again next frame.
            if (meshes.Count == 0) { return null; }
            return new BakedText { Meshes = meshes.ToArray(), Atlases = atlases.ToArray(), RefCount = 0 };
        }

        static Mesh CreatePersistentMeshCopy(Mesh source, string text, int layer)
        {
            var copy = new Mesh
            {
                name = $"TMPBaker_{text}_{layer}",
                hideFlags = HideFlags.HideAndDontSave
            };
            copy.vertices = source.vertices;
            copy.normals = source.normals;
            copy.tangents = source.tangents;
            copy.colors32 = source.colors32;
            copy.triangles = source.triangles;

            // UV channel 0 is read as Vector4 so TMP's packed extra components are kept, not
            // truncated to two.
            var uvs0 = new List<Vector4>();
            var uvs1 = new List<Vector2>();
            source.GetUVs(0, uvs0);
            source.GetUVs(1, uvs1);
            // Empty channels are skipped so the copy does not get zero-length UV arrays.
            if (uvs0.Count > 0) { copy.SetUVs(0, uvs0); }
            if (uvs1.Count > 0) { copy.SetUVs(1, uvs1); }

            // Keep the copy readable on the CPU so later steps work
            copy.UploadMeshData(markNoLongerReadable: false);
            return copy;
        }
        // Assignes the renderer(s) (i.e. layers) the series of baked texts.
        // Creates additional layers if needed (if there is multiple atlases),
        // and turns off one that might have been left over in case they are no
        // longer needed.
        // This also triggers the color in the color tag to take effect.
        void ApplyBakedText(BakedText baked)
        {
            // Layer 0 is the baker's own renderer, so only Length - 1 child layers are needed. For
            // example, 3 atlas pages need 2 children.
            EnsureExtraLayerCount(baked.Meshes.Length - 1);

            AssignLayer(_filter, _renderer, baked, 0);
            for (int i = 0; i < _extraRenderers.Count; i++)
            {
                int atlasIndex = i + 1;
                // Children from an earlier bake with more pages stay alive but are disabled. They
                // are never destroyed.
                bool enabled = atlasIndex < baked.Meshes.Length;
                _extraRenderers[i].enabled = enabled;
                if (enabled)
                {
                    AssignLayer(_extraFilters[i], _extraRenderers[i], baked, atlasIndex);
                }
            }
        }

        void AssignLayer(MeshFilter filter,
                                  MeshRenderer renderer,
                                  BakedText baked,
                                  int layer)
        {
            // With no MeshFilter or MeshRenderer on this object, layer 0 is silently skipped.
            if (!filter || !renderer) { return; }

            filter.sharedMesh = baked.Meshes[layer];
            renderer.sharedMaterial = GetBakedMaterial(colorKey, baked.Atlases[layer]);
            // Per-instance tint stays outside the shared mesh and material.
            renderer.SetPropertyBlock(SharedPropertyBlock);
        }

        void EnsureExtraLayerCount(int count)
        {
            while (_extraFilters.Count < count)
            {
                // Children are hidden and not saved, and they are destroyed along with this
                // parent.
                var child = new GameObject("TMPBakerLayer")
                {
                    hideFlags = HideFlags.HideAndDontSave,
                    layer = gameObject.layer
                };
                child.transform.SetParent(transform, false);
                var filter = child.AddComponent<MeshFilter>();
                var renderer = child.AddComponent<MeshRenderer>();
                // Settings are copied once, when the child is created. Later changes to the parent
                // renderer are not propagated.
                CopyRendererSettings(_renderer, renderer);
                renderer.SetPropertyBlock(SharedPropertyBlock);

                _extraFilters.Add(filter);
                _extraRenderers.Add(renderer);
            }
        }

        // Keep TMP geometry authoritative but invisible. Its submesh data remains
        // available without paying for TMP's own draw calls every frame.
        void HideTmpSubMeshes()
        {
            var subMeshes = GetComponentsInChildren<TMP_SubMesh>(true);
            for (int i = 0; i < subMeshes.Length; i++)
            {
                if (subMeshes[i].renderer)
                {
                    subMeshes[i].renderer.enabled = false;
                }
            }
        }

        void SetExtraLayersEnabled(bool enabled)
        {
            for (int i = 0; i < _extraRenderers.Count; i++)
            {
                if (_extraRenderers[i])
                {
                    _extraRenderers[i].enabled = enabled;
                }
            }
        }

        // Detach before disabling text; the baked mesh must never be cleared.
        void DetachSharedMeshes()
        {
            if (_filter) { _filter.sharedMesh = null; }
            for (int i = 0; i < _extraFilters.Count; i++)
            {
                if (_extraFilters[i]) { _extraFilters[i].sharedMesh = null; }
            }
        }

        void RetainCache(string meshKey, BakedText baked)
        {
            // Re-baking the same text keeps the single reference already held.
            if (_heldCacheKey == meshKey) { return; }
            // The previous entry is released first so a baker never holds two entries.
            ReleaseHeldCache();
            _heldCacheKey = meshKey;
            baked.RefCount++;
        }

        void ReleaseHeldCache()
        {
            if (_heldCacheKey == null) { return; }

            if (MeshCache.TryGetValue(_heldCacheKey, out var baked) && baked != null)
            {
                // The count is clamped at zero so an extra release cannot make it negative.
                baked.RefCount = Mathf.Max(0, baked.RefCount - 1);
                // Unlocked invalid entries are not trusted or reusable.
                if (!IsCacheValid(baked) && baked.RefCount == 0)
                {
                    DestroyBakedAssets(baked);
                    MeshCache.Remove(_heldCacheKey);
                }
            }
            _heldCacheKey = null;
        }

        static bool IsCacheValid(BakedText baked)
        {
            // Null arrays, empty arrays or mismatched arrays count as invalid, so the entry is
            // rebuilt.
            if (baked?.Meshes == null || baked.Atlases == null || baked.Meshes.Length == 0)
            {
                return false;
            }
            // The two arrays have no reason to be unequal
            if (baked.Meshes.Length != baked.Atlases.Length)
            {
                return false;
            }

            for (int i = 0; i < baked.Meshes.Length; i++)
            {
                // This catches meshes destroyed by Unity, because the Object bool check fails on
                // them.
                if (!baked.Meshes[i] || baked.Meshes[i].vertexCount == 0) { return false; }
                if (!baked.Atlases[i]) { return false; }
            }
            return true;
        }

        // Meshes created with HideFlags.HideAndDontSave are not unloaded automatically,
        // so they are destroyed explicitly.
        static void DestroyBakedAssets(BakedText baked)
        {
            if (baked?.Meshes == null) { return; }
            for (int i = 0; i < baked.Meshes.Length; i++)
            {
                // Only the meshes are destroyed. Atlases belong to TMP, and materials stay in
                // MaterialCache.
                if (baked.Meshes[i]) { Destroy(baked.Meshes[i]); }
            }
        }

        static void CopyRendererSettings(MeshRenderer source, MeshRenderer dest)
        {
            if (!source || !dest) { return; }

            dest.shadowCastingMode = source.shadowCastingMode;
            dest.receiveShadows = source.receiveShadows;
            dest.lightProbeUsage = source.lightProbeUsage;
            dest.reflectionProbeUsage = source.reflectionProbeUsage;
            dest.allowOcclusionWhenDynamic = source.allowOcclusionWhenDynamic;
            dest.renderingLayerMask = source.renderingLayerMask;
        }

        // TMP keeps one generated material per page; _MainTex names its atlas.
        // The mainTexture fallback covers materials which do not provide _MainTex.
        static Texture GetAtlas(Material tmpMaterial)
        {
            if (tmpMaterial == null) { return null; }
            return tmpMaterial.HasProperty(MainTexId)
                ? tmpMaterial.GetTexture(MainTexId)
                : tmpMaterial.mainTexture;
        }

        static Material GetBakedMaterial(string key, Texture atlas)
        {
            if (!atlas) { return null; }

            // Materials are keyed by color tag and atlas instance. A null tag shares the slot of
            // the empty tag.
            var tableKey = (key ?? string.Empty, atlas.GetInstanceID());
            // The existing check skips entries whose material has been destroyed, and a new one
            // replaces them.
            if (MaterialCache.TryGetValue(tableKey, out var existing) && existing)
            {
                // TMP can replace atlas textures, as with non-readable atlases.
                if (existing.HasProperty(BaseMapId) &&
                    existing.GetTexture(BaseMapId) != atlas)
                {
                    existing.SetTexture(BaseMapId, atlas);
                }
                // Keep the compatibility property synchronized as well.
                if (existing.HasProperty(MainTexId) &&
                    existing.GetTexture(MainTexId) != atlas)
                {
                    existing.SetTexture(MainTexId, atlas);
                }
                return existing;
            }

            // Reuse the text material from the material table.
            var source = MaterialTable.GetMaterial("text", key);
            if (source == null) { return null; }
            var material = new Material(source)
            {
                name = source.name + "_" + atlas.name,
                hideFlags = HideFlags.HideAndDontSave
            };
            // Instancing lets labels that share this material batch together.
            material.enableInstancing = true;
            if (material.HasProperty(BaseMapId))
            {
                material.SetTexture(BaseMapId, atlas);
            }
            if (material.HasProperty(MainTexId))
            {
                material.SetTexture(MainTexId, atlas);
            }
            MaterialCache[tableKey] = material;
            return material;
        }

        public void SetText(string newText = null)
        {
            if (!_text) { return; }

            // Meshes are detached before release so that destroying a cache entry never leaves a
            // renderer pointing at it.
            DetachSharedMeshes();
            ReleaseHeldCache();

            // A null or empty argument keeps the current text and only forces a rebake.
            if (!string.IsNullOrEmpty(newText))
            {
                _text.text = newText;
            }

            // Child layers are hidden while TMP shows live text again. The main renderer's mesh
            // was already cleared above.
            SetExtraLayersEnabled(false);
            _text.enabled = true;
            _text.ForceMeshUpdate(ignoreActiveState: true, forceTextReparsing: true);
            // This restarts the 10-frame bake delay.
            _lastEnabled = Time.frameCount;
        }
    }
}
