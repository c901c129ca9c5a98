/*
 * Forwards glove-recipe and shared-color changes to an AvatarCustomizeController found by the
 * scene object name "AvatarController". Slot and recipe names get a "_L" or "_R" suffix chosen
 * from a hand string.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ApplyRecipeOnActivate : MonoBehaviour
{
    public AvatarCustomizeController playerCustomizeController
    {
        // The scene search by name runs only while the cached reference is null, so later calls
        // reuse the found controller.
        get
        {
            if (_playerCustomizeController == null)
            {
                _playerCustomizeController = GameObject.Find("AvatarController").GetComponent<AvatarCustomizeController>();
            }
            return _playerCustomizeController;
        }
    }

    private AvatarCustomizeController _playerCustomizeController;

    public AvatarConstants.Slot slot;
    public string femaleRecipeName;
    public string maleRecipeName;
    public AvatarConstants.SharedColor sharedColor;
    public Color color;

    public void SetGloveRecipe(string hand)
    {
        // A race other than Female or Male sets nothing.
        if (playerCustomizeController.race == AvatarConstants.Race.Female)
        {
            // The comparison is exact and case-sensitive, so any other value, such as "left",
            // picks the right hand: slot Gloves becomes "Gloves_R".
            if (hand == "Left")
            {
                playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString() + "_L", femaleRecipeName + "_L", true);    
            }
            else
            {
                playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString() + "_R", femaleRecipeName + "_R", true);
            }
        }
        else if (playerCustomizeController.race == AvatarConstants.Race.Male)
        {
            if (hand == "Left")
            {
                playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString() + "_L", maleRecipeName + "_L", true);
            }
            else
            {
                playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString() + "_R", maleRecipeName + "_R", true);
            }
        }
    }

    public void RemoveRecipe(string hand)
    {
        Debug.Log("Remove recipe start: " + slot.ToString());
        if (hand == "Left")
        {
            // The recipe name passed here is the literal string "None" for the suffixed slot.
            playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString() + "_L", "None", true);
        }
        else
        {
            playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString() + "_R", "None", true);
        }
    }

    public void SetSharedColor()
    {
        // The enum member's name is used as the string key for the color.
        playerCustomizeController.SetDirectSharedColor(sharedColor.ToString(), color);
    }
}
