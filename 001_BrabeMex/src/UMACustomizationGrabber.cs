/*
 * Lets a developer copy and paste avatar recipes from the inspector. Ticking getCustomization
 * stores the current recipe in customRecipe as an escaped JSON string. Ticking setCustomization
 * loads customRecipe back onto the avatar. Each flag is cleared after one Update.
 */
using UMA;
using UMA.CharacterSystem;
using UnityEngine;
using Newtonsoft.Json;

public class UMACustomizationGrabber : MonoBehaviour
{
    public bool getCustomization;
    public bool setCustomization;

    [SerializeField] string customRecipe = "";

    private DynamicCharacterAvatar umaAvatar;

    private void Start()
    {
        umaAvatar = GetComponent<DynamicCharacterAvatar>();    
    }

    private void Update()
    {
        if (getCustomization)
        {
            var recipe = umaAvatar.GetCurrentRecipe(false);
            customRecipe = EscapeJsonString(recipe);
            getCustomization = false;
        }

        if (setCustomization)
        {
            // The stored text is passed to the loader exactly as it sits in customRecipe.
            umaAvatar.LoadFromRecipeString(customRecipe, DynamicCharacterAvatar.LoadOptions.useDefaults, true);
            setCustomization = false;
        }
    }

    /// <summary>
    /// Example: the input {"a":1} becomes "{\"a\":1}" from JsonConvert.ToString, and stripping the
    /// outer quotes returns {\"a\":1}.
    /// </summary>
    public string EscapeJsonString(string jsonString)
    {
        // Serialize the JSON string with escape characters
        string escapedJsonString = JsonConvert.ToString(jsonString);

        // Remove the leading and trailing double quotes added by JsonConvert.ToString()
        if (escapedJsonString.Length > 1 && escapedJsonString[0] == '"' && escapedJsonString[escapedJsonString.Length - 1] == '"')
        {
            // The length check keeps short results safe; an empty input gives two quotes, which
            // strip to an empty string.
            escapedJsonString = escapedJsonString.Substring(1, escapedJsonString.Length - 2);
        }

        return escapedJsonString;
    }
}
