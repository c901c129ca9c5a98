/*
 * Hides the local avatar by replacing every material slot on its skinned mesh renderers with one
 * transparent material, and shows it again by restoring materials captured earlier. At start a
 * coroutine waits for a Photon connection and a master client. It then polls the avatar until
 * renderers exist and stores them, with their materials, in two parallel lists; startHidden is
 * applied only after that. HidePlayer and ShowPlayer act on whatever those lists hold, so
 * renderers the avatar gains later are covered only after RefreshMaterialCache.
 */
using UnityEngine;
using UMA;
using UMA.CharacterSystem;
using NaughtyAttributes;

public class PlayerVisibilityController : MonoBehaviour
{
    [Header("Visibility Settings")]
    [SerializeField] private Material transparentMaterial;
    [SerializeField] private bool startHidden = false;

    /// <summary>
    /// Set by HidePlayer and ShowPlayer; ShowPlayer does nothing while this is false.
    /// </summary>
    private bool isHidden = false;
    public bool IsHidden { get { return isHidden; } }

    /// <summary>
    /// Entry i here pairs with entry i in originalMaterials; both lists are cleared and filled
    /// together.
    /// </summary>
    private System.Collections.Generic.List<SkinnedMeshRenderer> avatarRenderers = new System.Collections.Generic.List<SkinnedMeshRenderer>();
    private System.Collections.Generic.List<Material[]> originalMaterials = new System.Collections.Generic.List<Material[]>();

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        StartCoroutine(WaitForUMAReady());
    }

    private System.Collections.IEnumerator WaitForUMAReady()
    {
        // Both waits must pass before any caching; the avatar's renderers are looked up only after
        // the network is ready.
        yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.IsConnectedAndReady);
        yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.MasterClient != null);

        yield return StartCoroutine(CacheOriginalMaterials());

        if (startHidden)
        {
            HidePlayer();
        }
    }

    private System.Collections.IEnumerator CacheOriginalMaterials()
    {
        Debug.Log("0");
        avatarRenderers.Clear();
        originalMaterials.Clear();

        // wait until we find renderers
        SkinnedMeshRenderer[] renderers = new SkinnedMeshRenderer[0];
        // Polls every 0.1 s and includes inactive children, so an avatar still being built is
        // retried instead of being cached as empty.
        while (renderers.Length == 0)
        {
            renderers = LocalPlayerManager.GetInstance.avatarController.umaAvatar.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log("renderers: " + renderers.Length);
        foreach (var renderer in renderers)
        {
            avatarRenderers.Add(renderer);

            // The stored array is separate from the one HidePlayer later assigns, so hiding leaves
            // the cached originals as they were.
            Material[] materials = new Material[renderer.materials.Length];
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                materials[i] = renderer.materials[i];
            }
            originalMaterials.Add(materials);
        }

        Debug.Log($"Cached {avatarRenderers.Count} renderers with original materials");
    }

    /// <summary>
    /// Method for hiding player with transparent material
    /// </summary>
    [Button()]
    public void HidePlayer()
    {
        // Needs both the avatar and the transparent material; otherwise it only warns and isHidden
        // is unchanged.
        if (LocalPlayerManager.GetInstance.avatarController.umaAvatar == null || transparentMaterial == null)
        {
            Debug.LogWarning("Cannot hide player: UMA avatar or transparent material not found");
            return;
        }

        foreach (var renderer in avatarRenderers)
        {
            if (renderer != null)
            {
                // One transparent entry per existing slot keeps the slot count, so every submesh
                // still gets a material. Hiding twice is harmless because the cache isn't touched.
                Material[] materials = new Material[renderer.materials.Length];
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = transparentMaterial;
                }
                renderer.materials = materials;
            }
        }

        isHidden = true;
        Debug.Log("Player hidden");
    }

    public void ShowPlayer()
    {
        if (LocalPlayerManager.GetInstance.avatarController.umaAvatar == null)
            return;

        if (!isHidden)
            return;

        for (int i = 0; i < avatarRenderers.Count; i++)
        {
            // Skips renderers destroyed since caching and any index without a stored material set.
            if (avatarRenderers[i] != null && i < originalMaterials.Count)
            {
                avatarRenderers[i].materials = originalMaterials[i];
            }
        }

        isHidden = false;
        Debug.Log("Player shown");
    }

    public void ToggleVisibility()
    {
        if (isHidden)
        {
            ShowPlayer();
        }
        else
        {
            HidePlayer();
        }
    }

    /// <summary>
    /// SetVisibility(true) applies the transparent material again even if already hidden, while
    /// false restores only when hidden.
    /// </summary>
    public void SetVisibility(bool hidden)
    {
        if (hidden)
        {
            HidePlayer();
        }
        else
        {
            ShowPlayer();
        }
    }

    /// <summary>
    /// Clears and re-reads the lists. Called while hidden, it stores the transparent materials as
    /// the originals, and until the coroutine finishes the lists are empty, so ShowPlayer restores
    /// nothing.
    /// </summary>
    public void RefreshMaterialCache()
    {
        StartCoroutine(CacheOriginalMaterials());
    }

    private void OnDestroy()
    {
        avatarRenderers.Clear();
        originalMaterials.Clear();
    }
}
