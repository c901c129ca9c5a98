using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// The spoken caption log. User speech uses userTemplate while the assistant uses template.
    /// </summary>
    public class AiTranscriptView : MonoBehaviour
    {
        [SerializeField]
        private AiTranscriptLine template;
        [SerializeField]
        private AiTranscriptLine userTemplate;
        [SerializeField]
        private ScrollRect scroll;

        private readonly List<AiTranscriptLine> lines = new List<AiTranscriptLine>();

        /// <summary>
        /// The templates stay in the list as hidden prefabs; clones share their parent and are
        /// enabled one by one.
        /// </summary>
        private void Awake()
        {
            if (template != null)
                template.gameObject.SetActive(false);
            if (userTemplate != null)
                userTemplate.gameObject.SetActive(false);
        }

        public void Add(string speaker, string text, bool fromUser)
        {
            // With no user template, user lines fall back to the assistant template.
            var prefab = fromUser && userTemplate != null ? userTemplate : template;
            if (prefab == null || string.IsNullOrWhiteSpace(text))
                return;

            // Taken before the row is added, because the new row changes the content height.
            var wasAtBottom = AtBottom();

            var row = Instantiate(prefab, prefab.transform.parent);
            row.gameObject.SetActive(true);
            row.Set(speaker, text, fromUser);
            lines.Add(row);

            // The view follows new lines only if the reader was already at the bottom, so
            // scrolling back through history is left alone.
            if (wasAtBottom && isActiveAndEnabled)
                StartCoroutine(PinToBottom());
        }

        //whether the list is showing its newest line. The scrollbar reads full then,
        //but a short list is full height from its first line, so a layout that has
        //nothing to scroll counts as at the bottom too.
        private bool AtBottom()
        {
            if (scroll == null)
                return false;

            // The 1 unit slack absorbs rounding in the measured heights.
            if (scroll.content != null && scroll.viewport != null &&
                scroll.content.rect.height <= scroll.viewport.rect.height + 1f)
                return true;

            // Zero is the bottom in a vertical ScrollRect; 0.02 allows for a small drift.
            return scroll.verticalNormalizedPosition <= 0.02f;
        }

        private IEnumerator PinToBottom()
        {
            //let the new line size itself before the layout is measured
            yield return null;

            if (scroll == null)
                yield break;

            // Canvas layout is forced first, otherwise the position would be set against the old
            // content height.
            Canvas.ForceUpdateCanvases();

            if (scroll.content != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(scroll.content);

            scroll.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Only rows made through Add are tracked, so the templates are never removed.
        /// </summary>
        public void RemoveLast()
        {
            if (lines.Count == 0)
                return;

            var last = lines[lines.Count - 1];
            lines.RemoveAt(lines.Count - 1);
            if (last != null)
                Destroy(last.gameObject);
        }

        public void Clear()
        {
            for (var i = 0; i < lines.Count; i++)
            {
                if (lines[i] != null)
                    Destroy(lines[i].gameObject);
            }
            lines.Clear();
        }
    }
}
