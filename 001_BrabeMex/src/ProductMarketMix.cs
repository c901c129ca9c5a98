/*
 * Per-market UI that opens or closes a market and maps its flavor and channel dropdowns onto the
 * market's serve flags. Options are matched by their text labels rather than by index, because
 * UpdateFlavorDropdown and UpdateChannelDropdown rebuild the lists from MarketingStrategy's
 * company-wide choices. After each change, the market's dc runs UpdateService so the new flags
 * take effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProductMarketMix : MonoBehaviour
{
    public Market market;
    public Toggle openToggle;
    public Material openMaterial;
    public Material closedMaterial;
    public Dropdown flavorDropdown;
    public Dropdown channelDropdown;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ToggleDropdowns()
    {
        // Each dropdown flips relative to its own current state rather than following market.open,
        // so the two stay in step only if they start out matching.
        flavorDropdown.gameObject.SetActive(!flavorDropdown.gameObject.activeInHierarchy);
        channelDropdown.gameObject.SetActive(!channelDropdown.gameObject.activeInHierarchy);
        market.open = !market.open;
        if(market.open)
        {
            market.GetComponent<MeshRenderer>().material = openMaterial;
        }
        else
        {
            market.GetComponent<MeshRenderer>().material = closedMaterial;
        }
    }

    public void ChangeFlavor()
    {
        // An empty option list gives an empty label, which clears both flags.
        string flavor = flavorDropdown.options.Count > 0 ? flavorDropdown.options[flavorDropdown.value].text : "";
        market.servesChocolate = flavor == "Chocolate Only" || flavor == "Both";
        market.servesVanilla = flavor == "Vanilla Only" || flavor == "Both";
        market.dc.UpdateService();
    }

    public void ChangeChannel()
    {
        string channel = channelDropdown.options.Count > 0 ? channelDropdown.options[channelDropdown.value].text : "";
        market.servesRetail = channel == "Retail Only" || channel == "Both";
        market.servesScoop = channel == "Scoop Shop Only" || channel == "Both";
        market.dc.UpdateService();
    }

    public void UpdateFlavorDropdown(bool chocolate, bool vanilla)
    {
        // prev defaults to the first entry, which is "Both" when both are offered. An earlier
        // single-flavor choice is kept if it is still offered.
        int prev = 0;
        List<Dropdown.OptionData> datas = new List<Dropdown.OptionData>();
        if(chocolate && vanilla)
        {
            datas.Add(new Dropdown.OptionData("Both"));
        }
        if(chocolate)
        {
            datas.Add(new Dropdown.OptionData("Chocolate Only"));
            // The old selection is read before the options are cleared below. For example,
            // "Vanilla Only" with both flavors allowed builds Both, Chocolate Only, Vanilla Only
            // and gives prev 2.
            if (flavorDropdown.options.Count > 0 && flavorDropdown.options[flavorDropdown.value].text == "Chocolate Only")
            {
                prev = datas.Count - 1;
            }
        }
        if(vanilla)
        {
            datas.Add(new Dropdown.OptionData("Vanilla Only"));
            if (flavorDropdown.options.Count > 0 && flavorDropdown.options[flavorDropdown.value].text == "Vanilla Only")
            {
                prev = datas.Count - 1;
            }
        }
        flavorDropdown.options.Clear();
        flavorDropdown.AddOptions(datas);
        flavorDropdown.value = prev;
        // Reapplies the flags even when the index did not change but the label under it did.
        ChangeFlavor();
    }

    /// <summary>
    /// Mirrors UpdateFlavorDropdown for the retail and scoop-shop channels, with the same ordering
    /// and selection rules.
    /// </summary>
    public void UpdateChannelDropdown(bool retail, bool scoop)
    {
        int prev = 0;
        List<Dropdown.OptionData> datas = new List<Dropdown.OptionData>();
        if (retail && scoop)
        {
            datas.Add(new Dropdown.OptionData("Both"));
        }
        if (retail)
        {
            datas.Add(new Dropdown.OptionData("Retail Only"));
            if (channelDropdown.options.Count > 0 && channelDropdown.options[channelDropdown.value].text == "Retail Only")
            {
                prev = datas.Count - 1;
            }
        }
        if (scoop)
        {
            datas.Add(new Dropdown.OptionData("Scoop Shop Only"));
            if (channelDropdown.options.Count > 0 && channelDropdown.options[channelDropdown.value].text == "Scoop Shop Only")
            {
                prev = datas.Count - 1;
            }
        }
        channelDropdown.options.Clear();
        channelDropdown.AddOptions(datas);
        channelDropdown.value = prev;
        ChangeChannel();
    }
}
