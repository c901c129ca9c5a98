/*
 * Adjusts every LODGroup under the agent's avatar once the avatar has been instantiated. One
 * option keeps only LOD0 and destroys the objects of renderers that appear only in lower levels;
 * another rewrites each level's screen-relative transition height from a per-index list.
 * Initialize starts a coroutine that polls each frame until avatarRoot exists and has children,
 * then applies the enabled options group by group. A group that throws is logged and skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace BRATAREL
{
    public class AvatarLODBehavior : AgentBehavior
    {
        [Header("LOD Control")]
        [Tooltip("If true, removes all LOD levels except LOD 0 at start and destroys those renderers.")]
        [SerializeField] private bool removeLODAtStart = false;

        [Tooltip("If true, overrides the screen-relative transition heights for all LODGroups on the avatar.")]
        [SerializeField] private bool overrideScreenPercentages = false;

        [Tooltip("Screen-relative transition heights to apply per LOD level (index 0 affects LOD0, etc.). Values are clamped to [0,1].")]
        [SerializeField, ShowIf(nameof(overrideScreenPercentages))]
        private List<float> lodScreenPercentages = new List<float> { 0.5f, 0.3f, 0.15f, 0.05f };

        public override void Initialize(Agent target)
        {
            base.Initialize(target);

            // Wait for avatar to be instantiated and have hierarchy built
            StartCoroutine(ApplyLodSettingsWhenReady());
        }

        private IEnumerator ApplyLodSettingsWhenReady()
        {
            // Wait until target and avatar root are available and contain children
            while (target == null || target.avatarRoot == null)
            {
                yield return null;
            }

            while (target.avatarRoot.childCount == 0)
            {
                yield return null;
            }

            ApplyToAllLodGroupsUnder(target.avatarRoot);
        }

        private void ApplyToAllLodGroupsUnder(Transform root)
        {
            // Passing true includes inactive children, so groups on disabled objects are changed
            // too.
            var lodGroups = root.GetComponentsInChildren<LODGroup>(true);
            if (lodGroups == null || lodGroups.Length == 0)
            {
                return;
            }

            foreach (var lodGroup in lodGroups)
            {
                if (lodGroup == null) continue;

                try
                {
                    // Stripping runs first, so when both options are on, the single remaining
                    // level receives entry 0 of the list, 0.5 by default.
                    if (removeLODAtStart)
                    {
                        RemoveAllButLod0(lodGroup);
                    }

                    if (overrideScreenPercentages)
                    {
                        OverrideScreenPercents(lodGroup);
                    }

                    // Levels or renderers have changed, so the bounds are recomputed from what
                    // remains.
                    lodGroup.RecalculateBounds();
                }
                catch (System.SystemException e)
                {
                    Debug.LogWarning($"AvatarLODBehavior: Failed to configure LODGroup on '{lodGroup.gameObject.name}': {e.Message}");
                }
            }
        }

        private void RemoveAllButLod0(LODGroup lodGroup)
        {
            var lods = lodGroup.GetLODs();
            if (lods == null || lods.Length == 0)
            {
                return;
            }

            // Renderers to keep for LOD0
            var keepSet = new HashSet<Renderer>(lods[0].renderers.Where(r => r != null));

            // Destroy renderers that are not part of LOD0
            for (int i = 1; i < lods.Length; i++)
            {
                foreach (var r in lods[i].renderers)
                {
                    if (r == null) continue;
                    if (keepSet.Contains(r)) continue;

                    var go = r.gameObject;
                    if (go != null)
                    {
                        // Deactivating first hides the object at once, since Destroy only takes
                        // effect at the end of the frame.
                        go.SetActive(false);
                        Destroy(go);
                    }
                }
            }

            // Keep a single LOD containing only LOD0 renderers
            var newLod0 = new LOD(Mathf.Clamp01(lods[lods.Length - 1].screenRelativeTransitionHeight), keepSet.ToArray());
            lodGroup.SetLODs(new[] { newLod0 });
        }

        private void OverrideScreenPercents(LODGroup lodGroup)
        {
            var lods = lodGroup.GetLODs();
            if (lods == null || lods.Length == 0)
            {
                return;
            }

            int count = lods.Length;
            var newLods = new LOD[count];
            for (int i = 0; i < count; i++)
            {
                // Levels beyond the list keep their own height; e.g. with the default four
                // entries, five levels become 0.5, 0.3, 0.15, 0.05 and the fifth level's existing
                // value.
                float pct = (i < lodScreenPercentages.Count) ? lodScreenPercentages[i] : lods[i].screenRelativeTransitionHeight;
                pct = Mathf.Clamp01(pct);
                newLods[i] = new LOD(pct, lods[i].renderers);
            }
            lodGroup.SetLODs(newLods);
        }
    }
}
