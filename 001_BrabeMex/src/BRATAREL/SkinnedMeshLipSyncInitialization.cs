using UnityEngine;
using System.Collections;
using uLipSync;

namespace BRATAREL
{
    /// <summary>
    /// Handles lip sync initialization for SkinnedMeshRenderer characters using uLipSync plugin
    /// </summary>
    public class SkinnedMeshLipSyncInitialization : AgentBehavior
    {
        [Header("Target Renderer")]
        [SerializeField]
        private SkinnedMeshRenderer targetRenderer;
        
        [SerializeField]
        private bool findInChildrenIfNull = true;
        
        [Header("uLipSync Profile")]
        [SerializeField]
        private uLipSync.Profile lipSyncProfile;
        
        [Header("Blend Shape Names")]
        [SerializeField]
        private string[] blendShapeNames = new string[]
        {
            "viseme_sil",  // 0
            "viseme_PP",   // 1
            "viseme_FF",   // 2
            "viseme_TH",   // 3
            "viseme_DD",   // 4
            "viseme_kk",   // 5
            "viseme_CH",   // 6
            "viseme_SS",   // 7
            "viseme_nn",   // 8
            "viseme_RR",   // 9
            "viseme_aa",   // 10
            "viseme_E",    // 11
            "viseme_I",    // 12
            "viseme_O",    // 13
            "viseme_U"     // 14
        };
        
        [Header("Phoneme Mapping")]
        [SerializeField]
        private string[] phonemeNames = new string[]
        {
            "sil",  // 0
            "pp",   // 1
            "ff",   // 2
            "th",   // 3
            "dd",   // 4
            "kk",   // 5
            "ch",   // 6
            "ss",   // 7
            "nn",   // 8
            "rr",   // 9
            "aa",   // 10
            "e",    // 11
            "ih",   // 12
            "oh",   // 13
            "ou"    // 14
        };
        
        private uLipSyncBlendShape lipSyncBlendShape;
        
        public override void Initialize(Agent agent)
        {
            base.Initialize(agent);
            
            // Validate required components
            if (lipSyncProfile == null)
            {
                // Without a profile nothing is set up, including the audio source component.
                Debug.LogError("uLipSync Profile reference is not set!");
                return;
            }
            
            StartCoroutine(InitializeLipSyncAfterDelay());
        }
        
        private IEnumerator InitializeLipSyncAfterDelay()
        {
            // After component initialization, find the SkinnedMeshRenderer
            // This delay ensures all prefab components are properly loaded
            yield return null;
            
            // Add uLipSyncAudioSource for Unity's AudioSource compatibility
            var audioSource = target.audio_source.GetComponent<uLipSync.uLipSyncAudioSource>();
            // The component is reused if it already exists so repeated initialisation does not
            // stack duplicates.
            if (audioSource == null)
            {
                audioSource = target.audio_source.gameObject.AddComponent<uLipSync.uLipSyncAudioSource>();
            }

            // Try to find SkinnedMeshRenderer after the component is initialized
            int maxAttempts = 30; // Maximum number of attempts (3 seconds total with 0.1s spacing)
            int attempts = 0;
            
            // Both searches run only when findInChildrenIfNull is set. Otherwise an unset renderer
            // means 30 empty waits followed by the error below.
            while (targetRenderer == null && attempts < maxAttempts)
            {
                if (findInChildrenIfNull)
                {
                    // First try to find in the target's avatarRoot
                    if (target != null && target.avatarRoot != null)
                    {
                        // The true argument includes inactive children, because the avatar may
                        // still be disabled while it loads.
                        targetRenderer = target.avatarRoot.GetComponentInChildren<SkinnedMeshRenderer>(true);
                    }
                    
                    // If still not found, try to find recursively from the lip sync object
                    if (targetRenderer == null)
                    {
                        targetRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
                    }
                }
                
                // If we still haven't found it, wait before trying again
                if (targetRenderer == null)
                {
                    yield return new WaitForSeconds(0.1f);
                    attempts++;
                }
            }
            
            if (targetRenderer == null)
            {
                Debug.LogError("Failed to find SkinnedMeshRenderer for lip sync after multiple attempts!");
                yield break;
            }
            
            // Now that we have the renderer, create and configure the lip sync blend shape
            lipSyncBlendShape = targetRenderer.gameObject.GetComponent<uLipSyncBlendShape>();
            if (lipSyncBlendShape == null)
            {
                lipSyncBlendShape = targetRenderer.gameObject.AddComponent<uLipSyncBlendShape>();
            }

            // Ensure the uLipSyncBlendShape component is enabled
            lipSyncBlendShape.enabled = true;

            // This runs only after the renderer is assigned, so the component has a valid mesh in
            // which to resolve the blend shape indices.
            ConfigureLipSyncBlendShape(targetRenderer);

            // Set up the uLipSync configuration
            uLipSync.uLipSync ulipsync = target.GetComponent<uLipSync.uLipSync>();
            if (ulipsync == null)
            {
                ulipsync = target.gameObject.AddComponent<uLipSync.uLipSync>();
            }
            ulipsync.profile = lipSyncProfile;
            ulipsync.audioSourceProxy = audioSource;
            // A listener is added each time this coroutine runs on a reused uLipSync component, so
            // repeated initialisation drives the blend shapes more than once per update.
            ulipsync.onLipSyncUpdate.AddListener(lipSyncBlendShape.OnLipSyncUpdate);
            Debug.Log("SkinnedMesh LipSync initialization completed successfully!");
        }
        
        private void ConfigureLipSyncBlendShape(SkinnedMeshRenderer skinnedMeshRenderer)
        {            
            if (lipSyncBlendShape == null)
            {
                return;
            }

            // Set the target renderer
            lipSyncBlendShape.skinnedMeshRenderer = skinnedMeshRenderer;
            
            // Clear existing blend shapes
            if (lipSyncBlendShape.blendShapes == null)
            {
                lipSyncBlendShape.blendShapes = new System.Collections.Generic.List<uLipSyncBlendShape.BlendShapeInfo>();
            }
            else
            {
                lipSyncBlendShape.blendShapes.Clear();
            }
            
            // Add blend shapes for each phoneme
            for (int i = 0; i < blendShapeNames.Length && i < phonemeNames.Length; i++)
            {
                var blendShapeName = blendShapeNames[i];
                var phonemeName = phonemeNames[i];
                
                // Add blend shape mapping
                var blendShapeInfo = lipSyncBlendShape.AddBlendShape(phonemeName, blendShapeName);
                blendShapeInfo.maxWeight = 1.0f;
                
                // Try to find the blend shape index in the mesh using flexible matching
                if (blendShapeInfo.index < 0 && skinnedMeshRenderer != null && skinnedMeshRenderer.sharedMesh != null)
                {
                    int flexibleIndex = FindBlendShapeIndexFlexible(skinnedMeshRenderer, blendShapeName, phonemeName);
                    if (flexibleIndex >= 0)
                    {
                        blendShapeInfo.index = flexibleIndex;
                    }
                }
                
                if (blendShapeInfo.index >= 0)
                {
                    Debug.Log($"Added blend shape: {blendShapeName} (index: {blendShapeInfo.index}) for phoneme: {phonemeName}");
                }
                else
                {
                    Debug.LogWarning($"Blend shape '{blendShapeName}' not found in mesh for phoneme: {phonemeName}");
                }
            }
            
            // Configure volume-based envelope control with nearly instant response
            lipSyncBlendShape.maxBlendShapeValue = 100; // 0-100 (max blend shape value)
            // Both volume bounds are negative values. The mouth reaches full opening across a
            // one-unit band between -2.5 and -1.5.
            lipSyncBlendShape.minVolume = -2.5f; // 0% envelope strength below this volume
            lipSyncBlendShape.maxVolume = -1.5f; // 100% envelope strength above this volume
            lipSyncBlendShape.smoothness = 0.05f; // Nearly instant response (0.0001 to 0.2)
            
            // Disable phoneme blending for more dramatic, distinct mouth shapes
            lipSyncBlendShape.usePhonemeBlend = false;
            // LateUpdate applies the weights after the Animator has written the pose, so the
            // animation does not overwrite them.
            lipSyncBlendShape.updateMethod = uLipSync.UpdateMethod.LateUpdate;
            
        }
        
        /// <summary>
        /// Flexible blend shape finder that tries multiple name variations including case-insensitive matching
        /// </summary>
        private int FindBlendShapeIndexFlexible(SkinnedMeshRenderer renderer, string primaryName, string phoneme)
        {
            Mesh mesh = renderer.sharedMesh;
            if (mesh == null) return -1;
            
            // Build list of possible names to try
            System.Collections.Generic.List<string> namesToTry = new System.Collections.Generic.List<string>();
            
            // Add name variations
            namesToTry.Add(primaryName);                           // viseme_PP
            namesToTry.Add(primaryName.ToLowerInvariant());        // viseme_pp
            namesToTry.Add(primaryName.ToUpperInvariant());        // VISEME_PP
            
            // Try without prefix
            if (primaryName.StartsWith("viseme_"))
            {
                // The literal 7 is the length of "viseme_".
                string withoutPrefix = primaryName.Substring(7); // Remove "viseme_"
                namesToTry.Add(withoutPrefix);                     // PP
                namesToTry.Add(withoutPrefix.ToLowerInvariant());  // pp
                namesToTry.Add(withoutPrefix.ToUpperInvariant());  // PP
            }
            
            // Add phoneme-based name if provided
            if (!string.IsNullOrEmpty(phoneme))
            {
                namesToTry.Add(phoneme);                           // pp
                namesToTry.Add(phoneme.ToLowerInvariant());        // pp
                namesToTry.Add(phoneme.ToUpperInvariant());        // PP
            }
            
            // First try exact matches (case-insensitive)
            for (int i = 0; i < mesh.blendShapeCount; i++)
            {
                string meshBlendShapeName = mesh.GetBlendShapeName(i);
                foreach (string tryName in namesToTry)
                {
                    if (string.Equals(meshBlendShapeName, tryName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            
            // If no exact match, try case-insensitive partial matches
            for (int i = 0; i < mesh.blendShapeCount; i++)
            {
                string meshBlendShapeName = mesh.GetBlendShapeName(i);
                foreach (string tryName in namesToTry)
                {
                    if (!string.IsNullOrEmpty(tryName) && meshBlendShapeName.ToLowerInvariant().Contains(tryName.ToLowerInvariant()))
                    {
                        return i;
                    }
                }
            }
            
            return -1;
        }
    }
}
