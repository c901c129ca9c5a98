/*
 * Opens or updates a market from a panel. Each time the panel is enabled, it titles itself Open or
 * Update and rebuilds the center dropdown from the open centers. UpdateMarket applies the chosen
 * center, channel and flavor to the market, then refreshes service on the center and its
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class OpenMarketUI : MonoBehaviour
{
    public Market market;
    public List<DistributionCenter> dcs;

    /// <summary>
    /// Rebuilt in OnEnable. Its order matches the dropdown options, so the dropdown value indexes
    /// it directly, and UpdateMarket needs OnEnable to have run first.
    /// </summary>
    private List<DistributionCenter> availableDCs;

    public MeshRenderer meshRenderer;
    public Material openMaterial;

    public Text title;
    public Text buttonText;

    public Dropdown dcDropdown;
    public Dropdown channelDropdown;
    public Dropdown flavorDropdown;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
        if (market.open)
        {
            title.text = "Update " + market.gameObject.name;
            buttonText.text = "Update";
        }
        else
        {
            title.text = "Open " + market.gameObject.name;
            buttonText.text = "Open";
        }

        availableDCs = dcs.FindAll((x) => x.open);

        // Resets to the first option. If the market's current center is among the open ones, the
        // loop below selects it and sets the caption text directly.
        dcDropdown.ClearOptions();
        dcDropdown.value = 0;

        for (int i = 0; i < availableDCs.Count; i++)
        {
            dcDropdown.options.Add(new Dropdown.OptionData(availableDCs[i].gameObject.name));
            if (availableDCs[i] == market.dc)
            {
                dcDropdown.value = i;
                dcDropdown.captionText.text = dcDropdown.options[i].text;
            }
        }
    }

    public void UpdateMarket()
    {
        if (availableDCs.Count == 0)
        {
            return;
        }

        // First use only: marks the market open and swaps in the open material.
        if (!market.open)
        {
            market.open = true;
            title.text = "Update " + market.gameObject.name;
            buttonText.text = "Update";
            meshRenderer.material = openMaterial;
        }

        // Needs at least one open centre, or the index is out of range. ChangeDC takes the market
        // off its old centre's list only, so the chosen centre lists it here.
        market.ChangeDC(availableDCs[dcDropdown.value]);
        market.dc.assignedMarkets.Add(market);
        
        // 0 serves both channels, 1 retail only and 2 scoop only; any other value leaves the flags
        // unchanged.
        switch (channelDropdown.value)
        {
            case 0:
                market.servesRetail = true;
                market.servesScoop = true;
                break;
            case 1:
                market.servesRetail = true;
                market.servesScoop = false;
                break;
            case 2:
                market.servesRetail = false;
                market.servesScoop = true;
                break;
        }

        // Same pattern for flavor: 0 serves both, 1 chocolate only and 2 vanilla only.
        switch (flavorDropdown.value)
        {
            case 0:
                market.servesChocolate = true;
                market.servesVanilla = true;
                break;
            case 1:
                market.servesChocolate = true;
                market.servesVanilla = false;
                break;
            case 2:
                market.servesChocolate = false;
                market.servesVanilla = true;
                break;
        }

        // Runs after the flags and center are set, so both refreshes see the new assignment.
        market.dc.UpdateService();
        market.dc.controller.UpdateService();
    }
}
