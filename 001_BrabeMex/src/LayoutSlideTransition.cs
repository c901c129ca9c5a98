using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class LayoutSlideTransition : MonoBehaviour
{
    [SerializeField] private float duration = 0.25f;
    [SerializeField] private AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private bool fadeToggledChild = true;
    [SerializeField] private bool animateNewChild = false;

    private RectTransform parentRT;
    private HorizontalOrVerticalLayoutGroup layout;
    private Coroutine running;
    private bool layoutFrozen;
    private bool frozenLayoutWasEnabled;
    private readonly HashSet<GameObject> forcedActive = new HashSet<GameObject>();

    void Awake()
    {
        parentRT = GetComponent<RectTransform>();
        layout = GetComponent<HorizontalOrVerticalLayoutGroup>();
        if (!layout) Debug.LogError("Needs Horizontal/Vertical LayoutGroup.");
    }

    // legacy single-change still works
    public void ShowChild(GameObject child, bool visible)
        => ShowChildren((child, visible));

    // NEW: do multiple visibility changes in one slide
    public void ShowChildren(params (GameObject child, bool visible)[] changes)
    {
        if (!layout || changes == null || changes.Length == 0) return;
        // A new batch cancels the running one mid-way; its layout state and forced activations are
        // restored, and the new batch snapshots those half-moved positions.
        if (running != null)
        {
            StopCoroutine(running);
            if (layoutFrozen) { layout.enabled = frozenLayoutWasEnabled; layoutFrozen = false; }
            foreach (var go in forcedActive) if (go) go.SetActive(false);
            forcedActive.Clear();
        }
        running = StartCoroutine(DoSlideBatch(changes));
    }

    private IEnumerator DoSlideBatch((GameObject child, bool visible)[] changes)
    {
        // A) snapshot positions BEFORE we touch anything
        var beforeRects = GetActiveChildRects();          // active children currently
        // Must be captured before any SetActive, otherwise the layout would already have moved
        // children.
        var startPos = SnapshotPositions(beforeRects);

        // B) optional fades (before/after)
        Dictionary<GameObject, CanvasGroup> cgMap = new Dictionary<GameObject, CanvasGroup>(changes.Length);
        Dictionary<GameObject, float> alphaFrom = new Dictionary<GameObject, float>(changes.Length);
        Dictionary<GameObject, float> alphaTo = new Dictionary<GameObject, float>(changes.Length);
        Dictionary<GameObject, bool> wasActive = new Dictionary<GameObject, bool>(changes.Length);

        if (fadeToggledChild)
        {
            foreach (var (child, visible) in changes)
            {
                if (!child) continue;
                // Recorded but never read later.
                wasActive[child] = child.activeSelf;
                var cg = GetOrAddCanvasGroup(child);
                cgMap[child] = cg;
                // Fade direction comes from the requested state, not the current one, so hiding an
                // already hidden child still fades it from 1 to 0.
                alphaFrom[child] = visible ? 0f : 1f;
                alphaTo[child] = visible ? 1f : 0f;
            }
        }

        // C) flip active flags (all at once)
        foreach (var (child, visible) in changes)
            if (child && child.activeSelf != visible) child.SetActive(visible);

        // D) make the layout compute the NEW layout in a single rebuild
        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRT);
        // Waits one frame so the rebuilt positions are in place before reading them.
        yield return null; // let UI settle

        // E) snapshot AFTER-layout positions (now active children)
        var afterRects = GetActiveChildRects();
        var targetPos = SnapshotPositions(afterRects);

        // F) FREEZE layout and put children back to "before" (base) so our lerp drives motion
        bool layoutWasEnabled = layout.enabled;
        frozenLayoutWasEnabled = layoutWasEnabled;
        layoutFrozen = true;
        // Disabled so the layout group does not overwrite anchoredPosition while the lerp drives
        // it.
        layout.enabled = false;

        // place everyone at BEFORE
        foreach (var kv in startPos)
            if (kv.Key) kv.Key.anchoredPosition = kv.Value;

        // newly activated -> start just before its destination
        // OR fully snap it into final position immediately
        foreach (var (child, visible) in changes)
        {
            if (!visible) continue;
            var rt = child ? child.transform as RectTransform : null;
            if (!rt) continue;
            // A child shown here but still inactive in the hierarchy, such as under an inactive
            // parent, has no target and is left alone.
            if (!targetPos.ContainsKey(rt)) continue;

            if (!animateNewChild)
            {
                // Snap instantly to target and do NOT animate it
                rt.anchoredPosition = targetPos[rt];

                // Optional: exclude it from the animation list entirely
                // so it doesn't get touched in the lerp loop
                if (startPos.ContainsKey(rt))
                    startPos.Remove(rt);
            }
            else
            {
                // Your old behavior: temporarily nudge it to the left of target,
                // then let the lerp carry it into place during the animation
                if (!startPos.ContainsKey(rt))
                    rt.anchoredPosition = targetPos[rt] + new Vector2(20, 0);
                // With animateNewChild, an item not previously shown starts 20 units right of its
                // target and slides left into place.
                startPos[rt] = rt.anchoredPosition;
            }
        }


        // Track any objects we had to force-enable just to get a valid rect
        var reenableAfter = forcedActive;
        reenableAfter.Clear();

        // figure alphas & states
        if (fadeToggledChild)
        {
            foreach (var (child, visible) in changes)
            {
                if (!child) continue;
                var rt = child.transform as RectTransform;

                if (visible == false)
                {
                    if (!child.activeSelf)
                    {
                        // A hidden child is turned back on so it can be seen fading out; it has no
                        // target position, so it is not moved and keeps its last place.
                        child.SetActive(true);
                        reenableAfter.Add(child);
                    }
                    if (rt != null && !startPos.ContainsKey(rt))
                        startPos[rt] = rt.anchoredPosition;
                }

                // Indexed directly, so two entries for the same child are fine, but a child added
                // to cgMap only when fadeToggledChild was true at start.
                var cg = cgMap[child];
                if (cg)
                {
                    cg.alpha = alphaFrom[child];
                    cg.blocksRaycasts = visible;
                    cg.interactable = visible;
                }
            }
        }

        // list of animated rects (use SAME list for positions)
        List<RectTransform> animList = new List<RectTransform>();
        foreach (var kv in startPos)
        {
            if (!kv.Key) continue;
            if (!targetPos.ContainsKey(kv.Key)) continue;
            animList.Add(kv.Key);
        }

        // G) animate all children together from Before -> After
        float t = 0f;
        while (t < 1f)
        {
            // Unscaled time keeps the transition running when timeScale is zero. A duration of
            // zero gives infinity, so t passes 1 in one frame and the loop ends after a single
            // step.
            t += Time.unscaledDeltaTime / duration;
            float k = curve.Evaluate(Mathf.Clamp01(t));

            for (int i = 0; i < animList.Count; i++)
            {
                var rt = animList[i];
                rt.anchoredPosition = Vector2.Lerp(startPos[rt], targetPos[rt], k);
            }

            if (fadeToggledChild)
            {
                foreach (var (child, _) in changes)
                {
                    if (!child) continue;
                    if (!cgMap.TryGetValue(child, out var cg) || !cg) continue;
                    cg.alpha = Mathf.Lerp(alphaFrom[child], alphaTo[child], k);
                }
            }

            yield return null;
        }

        // snap to target
        foreach (var rt in animList) rt.anchoredPosition = targetPos[rt];

        if (fadeToggledChild)
        {
            foreach (var (child, visible) in changes)
            {
                if (!child) continue;
                var cg = cgMap[child];
                if (cg)
                {
                    cg.alpha = alphaTo[child];
                    cg.blocksRaycasts = visible;
                    cg.interactable = visible;
                }
            }
        }

        // Revert the temporary forced activations
        foreach (var go in reenableAfter)
        {
            // Restores the hidden state after the fade-out reaches zero alpha.
            go.SetActive(false);
        }

        // H) unfreeze layout and rebuild for final, clean alignment
        layout.enabled = layoutWasEnabled;
        layoutFrozen = false;
        reenableAfter.Clear();
        // Final rebuild corrects any drift between the lerped positions and the real layout
        // result.
        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRT);

        running = null;
    }



    private Dictionary<RectTransform, Vector2> SnapshotPositions(List<RectTransform> rects)
    {
        var dict = new Dictionary<RectTransform, Vector2>(rects.Count);
        for (int i = 0; i < rects.Count; i++)
            dict[rects[i]] = rects[i].anchoredPosition;
        return dict;
    }

    private List<RectTransform> GetActiveChildRects(bool includeInactive = false)
    {
        var list = new List<RectTransform>(transform.childCount);
        for (int i = 0; i < transform.childCount; i++)
        {
            var go = transform.GetChild(i).gameObject;
            // activeInHierarchy, not activeSelf, so children are skipped when this object is
            // itself inactive.
            if (!includeInactive && !go.activeInHierarchy) continue;
            var rt = go.transform as RectTransform;
            if (rt) list.Add(rt);
        }
        return list;
    }

    private CanvasGroup GetOrAddCanvasGroup(GameObject go)
    {
        var cg = go.GetComponent<CanvasGroup>();
        if (!cg) cg = go.AddComponent<CanvasGroup>();
        return cg;
    }
}
