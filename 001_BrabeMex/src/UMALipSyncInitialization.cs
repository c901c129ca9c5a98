/*
 * Attaches uLipSync lip sync to a UMA avatar once the avatar has built its mesh. Start checks both
 * inspector references and subscribes to the avatar's CharacterCreated event. If the avatar
 * already has a root, Start also begins the setup coroutine at once. The coroutine polls for a
 * SkinnedMeshRenderer and gets or adds a uLipSyncBlendShape on it, then fills that component's
 * blend shape list from the two paired name arrays. It then gets or adds a uLipSync component on
 * the avatar, assigns the profile and routes the update event into the blend shape component. The
 * isInitialized flag is set only at the end of a successful run, and it keeps later
 * CharacterCreated events from starting setup again.
 */
using System.Collections;
using UnityEngine;
using UMA;
using UMA.CharacterSystem;
using uLipSync;

public class UMALipSyncInitialization : MonoBehaviour
{
    [Header("UMA Avatar Reference")]
    [SerializeField] private DynamicCharacterAvatar dynamicCharacterAvatar;

    [Header("uLipSync Profile")]
    [SerializeField] private uLipSync.Profile lipSyncProfile;

    [Header("Blend Shape Names")]
    [SerializeField] private string[] blendShapeNames = new string[]
    {
        "viseme_sil", "viseme_PP", "viseme_FF", "viseme_TH", "viseme_DD",
        "viseme_kk", "viseme_CH", "viseme_SS", "viseme_nn", "viseme_RR",
        "viseme_aa", "viseme_E", "viseme_I", "viseme_O", "viseme_U"
    };

    [Header("Phoneme Mapping")]
    [SerializeField] private string[] phonemeNames = new string[]
    {
        "sil", "pp", "ff", "th", "dd",
        "kk", "ch", "ss", "nn", "rr",
        "aa", "e", "ih", "oh", "ou"
    };

    private bool isInitialized = false;
    private uLipSyncBlendShape lipSyncBlendShape;

    private void Start()
    {
        if (dynamicCharacterAvatar == null)
        {
            Debug.LogError("DynamicCharacterAvatar reference is not set!");
            return;
        }

        if (lipSyncProfile == null)
        {
            Debug.LogError("uLipSync Profile reference is not set!");
            return;
        }

        dynamicCharacterAvatar.CharacterCreated.AddListener(OnCharacterCreated);
        
        // When the avatar already has a root at Start, setup begins now instead of waiting for
        // CharacterCreated. The get-or-add steps below reuse existing components rather than
        // adding duplicates.
        if (dynamicCharacterAvatar.umaData != null && dynamicCharacterAvatar.umaData.umaRoot != null)
        {
            StartCoroutine(InitializeLipSyncAfterDelay());
        }
    }

    private void OnCharacterCreated(UMAData umaData)
    {
        if (!isInitialized)
        {
            StartCoroutine(InitializeLipSyncAfterDelay());
        }
    }

    private IEnumerator InitializeLipSyncAfterDelay()
    {
        // Wait one frame to ensure UMA has finished setting up
        yield return null;

        SkinnedMeshRenderer skinnedMeshRenderer = null;
        // Polls up to 30 times with 0.1 s between tries, so setup gives up after roughly three
        // seconds without a renderer.
        int maxAttempts = 30;
        int attempt = 0;

        while (skinnedMeshRenderer == null && attempt < maxAttempts)
        {
            if (dynamicCharacterAvatar.umaData != null && dynamicCharacterAvatar.umaData.umaRoot != null)
            {
                // Takes the first SkinnedMeshRenderer found under the avatar, so lip sync drives
                // only that one mesh.
                skinnedMeshRenderer = dynamicCharacterAvatar.GetComponentInChildren<SkinnedMeshRenderer>();
            }

            if (skinnedMeshRenderer == null)
            {
                yield return new WaitForSeconds(0.1f);
                attempt++;
            }
        }

        if (skinnedMeshRenderer == null)
        {
            Debug.LogError("Failed to find SkinnedMeshRenderer on UMA avatar after multiple attempts!");
            yield break;
        }

        // Get or add uLipSyncBlendShape component
        lipSyncBlendShape = skinnedMeshRenderer.gameObject.GetComponent<uLipSyncBlendShape>();
        if (lipSyncBlendShape == null)
        {
            lipSyncBlendShape = skinnedMeshRenderer.gameObject.AddComponent<uLipSyncBlendShape>();
        }

        // Configure the blend shape component
        ConfigureLipSyncBlendShape(skinnedMeshRenderer);

        // Get or add uLipSync component
        uLipSync.uLipSync lipSyncComponent = dynamicCharacterAvatar.GetComponent<uLipSync.uLipSync>();
        if (lipSyncComponent == null)
        {
            lipSyncComponent = dynamicCharacterAvatar.gameObject.AddComponent<uLipSync.uLipSync>();
        }

        lipSyncComponent.profile = lipSyncProfile;
        // Forwards each uLipSync analysis result to the blend shape component configured above.
        lipSyncComponent.onLipSyncUpdate.AddListener(lipSyncBlendShape.OnLipSyncUpdate);

        isInitialized = true;
        Debug.Log("UMA LipSync initialization completed successfully!");
    }

    private void ConfigureLipSyncBlendShape(SkinnedMeshRenderer skinnedMeshRenderer)
    {
        if (lipSyncBlendShape == null)
            return;

        lipSyncBlendShape.skinnedMeshRenderer = skinnedMeshRenderer;
        // Cleared first so a repeated run replaces the mapping rather than appending a second
        // copy.
        lipSyncBlendShape.blendShapes.Clear();

        // Map blend shapes to phonemes
        for (int i = 0; i < blendShapeNames.Length && i < phonemeNames.Length; i++)
        {
            string blendShapeName = blendShapeNames[i];
            string phonemeName = phonemeNames[i];

            // Find blend shape index
            int blendShapeIndex = -1;
            // Searches by exact name and stops at the first match. An unmatched name keeps index
            // -1, but its entry is still added below, so list positions stay aligned with the
            // phoneme arrays.
            if (skinnedMeshRenderer.sharedMesh != null)
            {
                for (int j = 0; j < skinnedMeshRenderer.sharedMesh.blendShapeCount; j++)
                {
                    if (skinnedMeshRenderer.sharedMesh.GetBlendShapeName(j) == blendShapeName)
                    {
                        blendShapeIndex = j;
                        break;
                    }
                }
            }

            uLipSyncBlendShape.BlendShapeInfo blendShapeInfo = new uLipSyncBlendShape.BlendShapeInfo
            {
                phoneme = phonemeName,
                index = blendShapeIndex,
                maxWeight = 1.0f
            };

            lipSyncBlendShape.blendShapes.Add(blendShapeInfo);

            if (blendShapeIndex >= 0)
            {
                Debug.Log($"Added blend shape: {blendShapeName} (index: {blendShapeIndex}) for phoneme: {phonemeName}");
            }
            else
            {
                Debug.LogWarning($"Blend shape '{blendShapeName}' not found in mesh for phoneme: {phonemeName}");
            }
        }

        // Configure settings
        lipSyncBlendShape.maxBlendShapeValue = 100.0f;
        // These fixed tuning values overwrite whatever the component held before, on every run.
        lipSyncBlendShape.minVolume = -2.5f;
        lipSyncBlendShape.maxVolume = -1.5f;
        lipSyncBlendShape.smoothness = 0.05f;
        lipSyncBlendShape.usePhonemeBlend = false;
        // LateUpdate means the weights are written after the frame's regular Update calls.
        lipSyncBlendShape.updateMethod = uLipSync.UpdateMethod.LateUpdate;
    }

    private void OnDestroy()
    {
        if (dynamicCharacterAvatar != null)
        {
            // Removes the listener so the avatar does not keep calling into a destroyed component.
            dynamicCharacterAvatar.CharacterCreated.RemoveListener(OnCharacterCreated);
        }
    }
}
