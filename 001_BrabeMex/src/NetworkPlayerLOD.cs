/*
 * Shows or hides a remote player's avatar by its distance from the local head, and sets texture
 * mip requests, skin quality and VRIK LOD when that visibility changes. ConfigureReferences must
 * run first; until then Update does nothing. Later checks run at a throttled interval with a
 * random offset, and SetForceHidden can hide the avatar regardless of distance. Main textures of
 * the avatar's materials are cached per material and rebuilt after MarkAvatarMaterialsDirty.
 */
using System;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UMA.CharacterSystem;
using UnityEngine;

public class NetworkPlayerLOD : MonoBehaviour
{
    [Header("LOD Configuration")]
    [Tooltip("The distance to step to another LOD")]
    [Range(0.01f, 100.0f)]
    public float lodDistance = 5.0f;
    [Tooltip("The LOD distance multiplier for each level (5 distance and multiplier 2 would give 5/10/20/40/80)")]
    [Range(1.5f, 4.0f)]
    public float distanceMultiplier = 2.0f;
    [Tooltip("This value is subtracted from the slot LOD counter")]
    public int lodOffset;

    [Header("Update Timing")]
    [Tooltip("Minimum time between LOD checks (seconds). Re-enabled so LOD/cull checks do not run every frame.")]
    public float checkInterval = 0.5f;
    [Tooltip("Random variance added to check interval. This prevents every network avatar from doing its LOD check on the same frame.")]
    public float checkVariance = 0.25f;
    
    // Track the current LOD to avoid redundant updates
    private int currentLODLevel = -1;

    // Cached material textures (filled when the avatar is configured)
    private readonly Dictionary<Material, Texture2D> materialTextureCache = new Dictionary<Material, Texture2D>(32);
    private readonly List<Material> sharedMaterialsBuffer = new List<Material>(8);

    /// <summary>
    /// IK solver LOD used whenever the body is culled.
    /// </summary>
    private const int MAX_IK_LOD = 2;
    
    private int minIKLOD = 0;
    /// <summary>
    /// IK solver LOD applied while the body is visible.
    /// </summary>
    public int MinIKLOD {
        get
        {
            return minIKLOD;
        }
        set
        {
            minIKLOD = value;
        }
    }

    [Header("Culling Configuration")]
    [SerializeField] public CullObject bodyCull;
    [SerializeField] public CullObject leftHandCull;
    [SerializeField] public CullObject rightHandCull;

    [Header("Components")]
    public FrustumCullLOD frustumCullLOD;
    public SkinnedMeshRenderer umaSkinnedMeshRenderer;
    
    [Serializable]
    public struct CullObject
    {
        /// <summary>
        /// Point whose distance to the local head is measured; for the body it is set to the
        /// avatar's head.
        /// </summary>
        public Transform transform;
        /// <summary>
        /// Culls when within this distance; 0 or less turns the check off.
        /// </summary>
        public float closeCull;
        /// <summary>
        /// Culls when at or beyond this distance; 0 or less turns the check off.
        /// </summary>
        public float farCull;
        /// <summary>
        /// Last applied cull state, compared against the new state to detect changes.
        /// </summary>
        public bool culled;
        public Renderer[] renderers;
    }
    
    [SerializeField]
    private TMPro.TextMeshPro DebugDistanceText;
    
    private UMA.CharacterSystem.DynamicCharacterAvatar _avatar;
    private UMA.UMAData _umaData;
    private NetworkPlayer networkPlayer;
    private Transform localTransform;
    private VRIK vrik;

    private float nextCheckTime;
    private float nextDebugTextTime;
    private bool isInitialized;
    private bool forceHidden;
    private bool materialTexturesCached;

    private void Awake()
    {
        // Distances are measured from the local player's head.
        localTransform = LocalPlayerManager.GetInstance.GetLocalHead;
        networkPlayer = GetComponent<NetworkPlayer>();
    }

    public void ConfigureReferences(BaseAvatarController avatarController)
    {
        // Convenience overload that takes the avatar and its UMA data from a controller.
        ConfigureReferences(avatarController.umaAvatar, avatarController.umaAvatar.umaData);
    }
    
    public void ConfigureReferences(DynamicCharacterAvatar avatar, UMA.UMAData data)
    {
        _avatar = avatar;
        _umaData = data;

        bodyCull.transform = avatar.GetComponent<NetworkTrackedComponents>().head;
        // The renderers come from the UMA data, so they must be refreshed by calling this again if
        // the avatar is rebuilt.
        bodyCull.renderers = _umaData.GetRenderers();

        // Cache the VRIK component once
        vrik = networkPlayer.GetComponentInChildren<VRIK>();

        // Forces the cache to rebuild for the new renderers.
        materialTexturesCached = false;
        CacheMaterialTextures();

        isInitialized = true;
        // The forced pass applies visibility and quality at once instead of waiting for the first
        // interval.
        UpdateLODState(forceUpdate: true);
    }

    private void Update()
    {
        if (!isInitialized)
        {
            return;
        }

        float currentTime = Time.time;
        if (currentTime < nextCheckTime)
        {
            return;
        }

        UpdateLODState();

        // Set next check time with variance to prevent synchronized checks
        float interval = checkInterval > 0f ? checkInterval : 0.5f;
        float variance = checkVariance > 0f ? UnityEngine.Random.Range(0f, checkVariance) : 0f;
        nextCheckTime = currentTime + interval + variance;
    }

    private void UpdateLODState(bool forceUpdate = false)
    {
        // Nothing is evaluated without UMA data and a recipe, or with a negative lodDistance.
        if (_umaData == null || _umaData.umaRecipe == null || lodDistance < 0f)
        {
            return;
        }

        if (localTransform == null || bodyCull.transform == null)
        {
            return;
        }

        Vector3 bodyPos = bodyCull.transform.position;
        Vector3 localPos = localTransform.position;
        Vector3 delta = bodyPos - localPos;
        float sqrDist = delta.sqrMagnitude;

        // Update debug text (throttled to avoid performance impact)
        if (DebugDistanceText && Time.time >= nextDebugTextTime)
        {
            float distance = Mathf.Sqrt(sqrDist);
            DebugDistanceText.text = $"BODY: {bodyPos} RIG: {localPos} DISTANCE: {distance}";
            // The debug text refreshes at most every 0.5 s, independently of the check interval.
            nextDebugTextTime = Time.time + 0.5f;
        }

        // Calculate culling (do this first so we know if object should be culled)
        float closeCull = bodyCull.closeCull;
        float farCull = bodyCull.farCull;

        // Squared comparisons avoid a square root: with closeCull 1 and farCull 30, a head 2 m
        // away (sqrDist 4) is neither too close (4 > 1) nor too far (4 < 900).
        bool tooClose = closeCull > 0.0f && sqrDist <= closeCull * closeCull;
        bool tooFar = farCull > 0.0f && sqrDist >= farCull * farCull;
        bool shouldBeCulled = tooClose || tooFar || forceHidden;

        // Only process LOD changes if culling state is also changing or if forced
        bool cullStateChanged = forceUpdate || bodyCull.culled != shouldBeCulled;
        
        // Cache textures if needed
        if (!materialTexturesCached)
        {
            CacheMaterialTextures();
        }

        // Apply culling state
        UpdateCullingState(shouldBeCulled);

        // Only update LOD quality when the culling state changed or an update is forced
        if (cullStateChanged)
        {
            UpdateLODQuality();
        }
    }

    /// <summary>
    /// Applied to every cached texture, the skinned mesh renderer and VRIK; called only on a
    /// cull-state change or a forced update.
    /// </summary>
    private void UpdateLODQuality()
    {
        // Apply texture LOD to all unique cached materials
        foreach (var kvp in materialTextureCache)
        {
            var tex = kvp.Value;
            if (tex != null)
            {
                tex.requestedMipmapLevel = currentLODLevel;
            }
        }

        if (umaSkinnedMeshRenderer != null)
        {
            // Two bones per vertex only at level 0; any other level uses one.
            umaSkinnedMeshRenderer.quality = currentLODLevel == 0 ? SkinQuality.Bone2 : SkinQuality.Bone1;
        }

        if (vrik != null)
        {
            // Reads the cull state just written by UpdateCullingState, so a culled body gets the
            // coarsest IK.
            vrik.solver.LOD = bodyCull.culled ? MAX_IK_LOD : MinIKLOD;
        }
    }

    private void UpdateCullingState(bool shouldBeCulled)
    {
        // The flag is stored even when there are no renderers to toggle.
        bodyCull.culled = shouldBeCulled;

        Renderer[] renderers = bodyCull.renderers;
        if (renderers == null)
        {
            return;
        }

        bool shouldRender = !shouldBeCulled;
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            // Null entries are skipped and only renderers whose state differs are touched.
            if (renderer != null && renderer.enabled != shouldRender)
            {
                renderer.enabled = shouldRender;
            }
        }
    }

    private void CacheMaterialTextures()
    {
        materialTextureCache.Clear();

        Renderer[] renderers = bodyCull.renderers;
        if (renderers == null)
        {
            // Marked cached even without renderers so the cache is not retried every check.
            materialTexturesCached = true;
            return;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            if (renderer == null)
            {
                continue;
            }

            // The reusable list avoids allocating a new material array per renderer.
            sharedMaterialsBuffer.Clear();
            renderer.GetSharedMaterials(sharedMaterialsBuffer);

            for (int m = 0; m < sharedMaterialsBuffer.Count; m++)
            {
                Material mat = sharedMaterialsBuffer[m];
                if (mat == null)
                {
                    continue;
                }

                // Only main textures that are Texture2D can take a mipmap request; other textures
                // are ignored.
                Texture2D tex = mat.mainTexture as Texture2D;
                if (tex != null)
                {
                    // Dictionary naturally deduplicates - each material added only once
                    materialTextureCache[mat] = tex;
                }
            }
        }

        materialTexturesCached = true;
    }

    /// <summary>
    /// The cache is rebuilt lazily on the next LOD check, not here.
    /// </summary>
    public void MarkAvatarMaterialsDirty()
    {
        materialTexturesCached = false;
    }

    public void SetForceHidden(bool hidden)
    {
        // Repeating the current value does nothing.
        if (forceHidden == hidden)
        {
            return;
        }

        forceHidden = hidden;

        // Before initialization the flag is only stored; the first ConfigureReferences pass
        // applies it.
        if (!isInitialized)
        {
            return;
        }

        UpdateLODState(forceUpdate: true);
    }

    // Clean up resources
    public void Reset()
    {
        // Reset all state
        currentLODLevel = -1;
        nextCheckTime = 0f;
        nextDebugTextTime = 0f;
        forceHidden = false;
        
        // Clear caches
        materialTextureCache.Clear();
        sharedMaterialsBuffer.Clear();
        materialTexturesCached = false;
    }
}
