/*
 * Applies the company-wide flavor and channel choices to the controller and pushes them to every
 * ProductMarketMix, so that each market's dropdowns offer only what the company serves. Value 0
 * means both options, 1 means the first alone and 2 means the second alone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarketingStrategy : MonoBehaviour
{
    public SLGameController controller;
    public List<ProductMarketMix> marketMixes;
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

    public void UpdateFlavors()
    {
        // For example, value 2 gives servesChocolate false and servesVanilla true.
        controller.servesChocolate = (flavorDropdown.value == 0 || flavorDropdown.value == 1);
        controller.servesVanilla = (flavorDropdown.value == 0 || flavorDropdown.value == 2);
        for (int i = 0; i < marketMixes.Count; i++)
        {
            marketMixes[i].UpdateFlavorDropdown(controller.servesChocolate, controller.servesVanilla);
        }
    }

    public void UpdateChannels()
    {
        controller.servesRetail = (channelDropdown.value == 0 || channelDropdown.value == 1);
        controller.servesScoop = (channelDropdown.value == 0 || channelDropdown.value == 2);
        for (int i = 0; i < marketMixes.Count; i++)
        {
            marketMixes[i].UpdateChannelDropdown(controller.servesRetail, controller.servesScoop);
        }
    }
}
