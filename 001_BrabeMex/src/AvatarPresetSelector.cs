/*
 * Applies a stored preset to the preview avatar. It loads the preset JSON by number, takes the
 * race from the prefab name in that JSON, and sets the race before applying the JSON. Random mode
 * is then turned off.
 */
using UMA.CharacterSystem;
using UnityEngine;

public class AvatarPresetSelector : MonoBehaviour
{
    [Tooltip("Values from 0-9")]
    public int presetNumber;

    public AvatarCustomizeController customizeController { get => VXRLMenu.Other.ExternalReferences.avatarCustomizeController; }

    public void SetPreset()
    {
        var json = AvatarConstants.GetSpecificAvatarJSON(presetNumber);

        var race = AvatarConstants.GetRaceByPrefabName(AvatarConstants.GetPrefabNameFromJson(json));

        customizeController.race = race;
        customizeController.ApplyJSONCustomizationsToPreviewAvatar(json);
        customizeController.SetUsingRandom(false);
    }
}
