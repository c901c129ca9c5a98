/*
 * Stores a ScriptableObject user dialog entry with an event type and display text. When a
 * localization id is set, it builds a translation key from it and uses the text as fallback;
 * otherwise it uses the text as-is.
 */
namespace BrabeMex.MassCasualty
{
  using UnityEngine;

  [CreateAssetMenu(fileName = "NEW DIALOG", menuName = "BrabeMex/CallaTix/New User Dialog")]
  public class UserAction : ScriptableObject
  {
    public SimulationEvent.Type type;

    public string text;

    [SerializeField, HideInInspector]
    private string localizationId;

    public string LocalizationId => localizationId;

    public string GetTextTranslationKey()
    {
      if (string.IsNullOrEmpty(localizationId))
      {
        return string.Empty;
      }

      // An id of "x" gives "mass_casualty_user_action_x_text".
      return $"mass_casualty_user_action_{localizationId}_text";
    }

    public VXRLTranslation GetTextTranslation()
    {
      string translationKey = GetTextTranslationKey();
      // A null text becomes an empty fallback.
      string fallbackText = text ?? string.Empty;

      if (!string.IsNullOrEmpty(translationKey))
      {
        return new VXRLTranslation(translationKey)
        {
          FallbackText = fallbackText
        };
      }

      return VXRLTranslation.AsPlainText(fallbackText);
    }
  }
}
