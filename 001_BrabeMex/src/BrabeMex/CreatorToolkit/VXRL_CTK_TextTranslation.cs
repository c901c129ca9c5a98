/*
 * Gathers language and text pairs for a text component when the toolkit initializes. The authored
 * string becomes the entry for EnglishLanguageId, the serialized entries are merged in, and the
 * list is handed to a VXRLTranslateOnEvent added to the same object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace BrabeMex.CreatorToolkit
{
    public class VXRL_CTK_TextTranslation : CreatorToolkitBehaviour
    {
        [System.Serializable]
        public struct TranslationEntry
        {
            public string language;
            public string text;
        }

        [SerializeField] private TranslationEntry[] translations = System.Array.Empty<TranslationEntry>();
        private const string EnglishLanguageId = "english";

        /// <summary>
        /// Zero is the Utility group, so this runs in the earliest group of the pass.
        /// </summary>
        public override int InitializationOrder => 0;

        protected override void OnInitializeToolkit()
        {
            TMP_Text tmp;
            Text unityText;
            TryGetComponent(out tmp);
            TryGetComponent(out unityText);

            // With neither component it logs and stops; when both exist, the TMP_Text string is
            // the one passed on below.
            if (tmp == null && unityText == null)
            {
                Debug.LogError("Creator Toolkit TextTranslation requires a TMP_Text or Text on the same GameObject.", this);
                return;
            }

            (string language, string text)[] hardcoded =
                BuildHardcodedTexts(tmp != null ? tmp.text : unityText.text);

            // No text anywhere -> skip the event machinery entirely (silent).
            if (hardcoded.Length == 0)
            {
                return;
            }

            // Adding the component under the inactive safety parent means it gets the text
            // components and translations before its Awake and OnEnable run.
            CreatorToolkitInitialization.InitializeUnderSafetyParent(transform, _ =>
            {
                gameObject.AddComponent<VXRLTranslateOnEvent>().SetUpForCreatorToolkit(
                    tmp, unityText, VXRLTranslation.AsHardcoded(hardcoded));
            });
        }

        /// <summary>
        /// Toolkit entries merged with the text already authored on the text
        /// component. The authored text is used for English; the first entry
        /// for each other language wins.
        /// </summary>
        private (string language, string text)[] BuildHardcodedTexts(string englishText)
        {
            var texts = new System.Collections.Generic.List<(string language, string text)>();
            var seenLanguages = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

            // Empty authored text gives no English entry, so an entry whose id matches
            // EnglishLanguageId can then fill that slot.
            if (!string.IsNullOrEmpty(englishText))
            {
                texts.Add((EnglishLanguageId, englishText));
                seenLanguages.Add(EnglishLanguageId);
            }

            if (translations == null)
            {
                return texts.ToArray();
            }

            for (int i = 0; i < translations.Length; i++)
            {
                TranslationEntry entry = translations[i];
                if (string.IsNullOrEmpty(entry.text))
                {
                    continue;
                }

                // Languages are resolved to ids, and entries with empty text or no resolved id are
                // skipped.
                string id = VXRLTranslationDatabase.ResolveLanguageId(entry.language);
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                // HashSet.Add returns false for an id already seen, so the first entry for each id
                // wins; ids compare ordinally, so ids that differ only in case count as distinct.
                if (seenLanguages.Add(id))
                {
                    texts.Add((id, entry.text));
                }
            }

            return texts.ToArray();
        }
    }
}
