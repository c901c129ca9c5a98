// Stands in for UnityEngine.UI.LayoutRebuilder: runs the layout of the layout groups and fitters under a RectTransform,
// at once or (marked) at the start of the next frame, in the engine's order (sizes children first, positions parents first).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        static readonly HashSet<RectTransform> pending = new HashSet<RectTransform>();
        static LayoutRebuilder()
        {
            EngineLoop.EngineReset += () => pending.Clear();
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var groups = layoutRoot.GetComponentsInChildren<LayoutGroup>().Where(g => g.isActiveAndEnabled).ToList();
            var fitters = layoutRoot.GetComponentsInChildren<AspectRatioFitter>().Where(f => f.isActiveAndEnabled).ToList();
            for (int i = groups.Count - 1; i >= 0; i--) groups[i].CalculateLayoutInputHorizontal();
            foreach (var f in fitters) f.SetLayoutHorizontal();
            foreach (var g in groups) g.SetLayoutHorizontal();
            for (int i = groups.Count - 1; i >= 0; i--) groups[i].CalculateLayoutInputVertical();
            foreach (var f in fitters) f.SetLayoutVertical();
            foreach (var g in groups) g.SetLayoutVertical();
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || !pending.Add(rect)) return;
            EngineLoop.Post(() =>
            {
                if (!pending.Remove(rect) || rect == null) return;
                ForceRebuildLayoutImmediate(rect);
            });
        }
    }
}
