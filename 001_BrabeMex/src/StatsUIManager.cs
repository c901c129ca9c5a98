/*
 * Holds the stats screen's dropdowns, buttons and texts for StatsDataManager to read, and offers
 * helpers that set a text, enable or disable a button, and replace a dropdown's whole option list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatsUIManager : MonoBehaviour
{
    public Dropdown sqftDropdown;
    public Dropdown dcSelectDropdown;
    public Button dcPurchaseButton;
    public Text dcPriceText, dcOwnershipStatus, dcNameText;

    public Dropdown domesticCarrierDropdown, domesticCarrierTermsDropdown, transportTermsDropdown, transportSelectDropdown;
    public Text domesticCarrierOwnershipStatus, transportTermsOwnershipStatus;
    public Button domesticCarrierPurchaseButton, transportTermsAquireButton;

    // Passes text strings to a Text object
    public void SetText(Text ownershipStatusText, string message) => ownershipStatusText.text = message;

    /// <summary>
    /// Called with false when the selection is already owned, so the purchase or acquire button
    /// cannot be pressed.
    /// </summary>
    public void SetButtonInteractable(Button button, bool status) => button.interactable = status;

    /// <summary>
    /// Clearing first means the options become exactly the given list, not an append to it.
    /// </summary>
    public void RefreshDropdownOptions(Dropdown dropdown, List<string> options)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(options);
    }
}
