using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.NewAI
{
    /// <summary>Gives an object a translated spoken name for AI prompts and transcripts.
    /// Objects without a configured marker fall back to their GameObject name.</summary>
    public class AiSpokenName : MonoBehaviour
    {
        [SerializeField] VXRLTranslation spokenNameTranslated;

        public static VXRLTranslation Of(GameObject target)
        {
            // A null target is still named, so prompts never get an empty object name.
            if (target == null) return VXRLTranslation.AsPlainText("object");

            // Searches up the hierarchy, so a marker on a parent names all of its child objects.
            AiSpokenName marker = target.GetComponentInParent<AiSpokenName>();
            if (marker != null && IsConfigured(marker.spokenNameTranslated))
                return marker.spokenNameTranslated;

            return VXRLTranslation.AsPlainText(target.name);
        }

        static bool IsConfigured(VXRLTranslation translation)
        {
            // A marker counts only if it holds a key, format, fallback or hardcoded text;
            // otherwise the GameObject name is used.
            return translation != null && (!string.IsNullOrEmpty(translation.Key) || !string.IsNullOrEmpty(translation.Format) ||
                !string.IsNullOrEmpty(translation.FallbackText) || translation.HasHardcodedTexts);
        }
    }
}
