/*
 * Holds one customization choice and applies it to the avatar when pressed. Setup fills in the
 * choice and its parent section. MakeChange then sends it to the shared controller as a race,
 * color or wardrobe change. A wardrobe change also shows or hides the parent's color and logo
 * sections and passes the new compatibility up to the parent.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class AvatarCustButton : MonoBehaviour
{
    public Image displayImage;
    public AvatarConstants.Race race;
    public AvatarConstants.Customization customization;
    public AvatarConstants.SharedColor sharedColor;
    public AvatarConstants.Slot slot;
    public string value;
    public AvatarConstants.ItemCompatibility itemCompatibility;
    public AvatarConstants.ItemCompatibility newCompatibility;
    public bool isColorable;
    public bool isLogoable;
    private AvatarCustSection parentSection;

    public AvatarCustomizeController customizeController => VXRLMenu.Other.ExternalReferences.avatarCustomizeController;

    /// <summary>
    /// Only stores the arguments; MakeChange and the wardrobe path depend on value and
    /// parentSection being set here.
    /// </summary>
    public void Setup(AvatarConstants.Race r, AvatarConstants.Customization cust, AvatarConstants.SharedColor colorName, AvatarConstants.Slot s, string _value, AvatarConstants.ItemCompatibility _compatibility, AvatarConstants.ItemCompatibility _newCompatibility, AvatarCustSection _parentSection, bool colorable, bool logoable)
    {
        race = r;
        customization = cust;
        sharedColor = colorName;
        slot = s;
        value = _value;
        itemCompatibility = _compatibility;
        newCompatibility = _newCompatibility;
        parentSection = _parentSection;
        isColorable = colorable;
        isLogoable = logoable;
    }

    public void MakeChange()
    {
        // Any manual change turns off the controller's random mode before it is applied.
        customizeController.SetUsingRandom(false);
        switch (customization)
        {
            case AvatarConstants.Customization.Race:
                ChangeRace();
                break;
            case AvatarConstants.Customization.SharedColor:
                ChangeColor();
                break;
            case AvatarConstants.Customization.WardrobeItem:
                ChangeWardrobeRecipe();
                break;
            default:
                Debug.Log("No Customization Selected");
                break;
        }
    }
    private void ChangeColor()
    {
        // Here value holds an HTML color string such as "#FF0000".
        ColorUtility.TryParseHtmlString(value, out Color newColor);
        customizeController.SetSlotColor(sharedColor.ToString(), newColor, false);
    }

    private void ChangeRace()
    {
        // Here value is a prefab name; it is turned into a race name for the controller and into
        // the matching race enum, which is stored on the controller.
        string raceName = AvatarConstants.GetRaceNameFromPrefabName(value);
        customizeController.ChangeRace(raceName);
        AvatarConstants.Race race = AvatarConstants.GetRaceByPrefabName(value);
        customizeController.race = race;

    }

    private void ChangeWardrobeRecipe()
    {
        // The slot enum's name is the slot key passed to the controller.
        customizeController.SetWardrobeItem(slot.ToString(), value, itemCompatibility, false);
        UpdateCompatibleSections();
        UpdateCompatibleButtons();
    }

    /// <summary>
    /// Each of the color and logo sections is shown and selected when this item allows it, and
    /// hidden and deselected otherwise; a section the parent doesn't have is skipped.
    /// </summary>
    private void UpdateCompatibleSections()
    {
        if (isColorable)
        {
            if (parentSection.colorSection != null)
            {
                parentSection.colorSection.gameObject.SetActive(true);
                parentSection.colorSection.SelectSection(true);
            }
        }
        else
        {
            if (parentSection.colorSection != null)
            {
                parentSection.colorSection.gameObject.SetActive(false);
                parentSection.colorSection.SelectSection(false);
            }
        }

        if (isLogoable)
        {
            if (parentSection.logoSection != null)
            {
                parentSection.logoSection.gameObject.SetActive(true);
                parentSection.logoSection.SelectSection(true);
            }
        }
        else
        {
            if (parentSection.logoSection != null)
            {
                parentSection.logoSection.gameObject.SetActive(false);
                parentSection.logoSection.SelectSection(false);
            }
        }
    }

    private void UpdateCompatibleButtons()
    {
        // Unity's boolean check is false both for null and for a destroyed parent.
        if (parentSection)
        {
            // The compatibility is stored before OnButtonUpdated is called, so the parent sees the
            // new value when it refreshes.
            parentSection.currentCompatible = newCompatibility;
            parentSection.OnButtonUpdated();
            Debug.Log(parentSection.currentCompatible);
        }
    }
}
