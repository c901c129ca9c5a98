/*
 * Turns the carrier setup dropdowns into carrier settings. ChangeType picks the carrier type, then
 * shows or hides the guarantee, blocking-space, air and sea panels and flags which setup windows
 * should display. Options 2 and 3 both set CarrierType.Other and differ only in mode: 2 loads an
 * air preset and swaps "Seaport" for "Airport" in the titles, and 3 loads a sea preset and swaps
 * the other way. ChangeGuaranteeRate picks one of three transit-time presets and then reapplies
 * the blocking-space choice to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InternationalTypeSetup : MonoBehaviour
{
    public CarrierData carrier;
    public GameObject guaranteeRateContainer;
    public GameObject blockingSpaceContainer;
    public GameObject airContainer;
    public GameObject seaContainer;
    public Dropdown typeDropdown;
    public Dropdown guaranteeDropdown;
    public Dropdown blockingSpaceDropdown;
    public Dropdown airDropdown;
    public Dropdown seaDropdown;
    public List<SetupWindow> windowsToDisplay;
    public List<Text> titlesToUpdate;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ChangeType()
    {
        // A value outside 0–3 leaves carrier.type as it was, but the visibility updates below
        // still run against it.
        switch(typeDropdown.value)
        {
            case 0:
                carrier.type = CarrierType.IntegratedCarrier;
                break;
            case 1:
                carrier.type = CarrierType.FreightForwarder;
                break;
            case 2:
                carrier.type = CarrierType.Other;
                ChangeAirData();
                UpdateTitles("Seaport", "Airport");
                break;
            case 3:
                carrier.type = CarrierType.Other;
                ChangeSeaData();
                UpdateTitles("Airport", "Seaport");
                break;
        }
        
        guaranteeRateContainer.SetActive(carrier.type == CarrierType.IntegratedCarrier);
        blockingSpaceContainer.SetActive(carrier.type == CarrierType.IntegratedCarrier);
        // The air and sea panels key off the raw dropdown value, because both modes share
        // CarrierType.Other.
        airContainer.SetActive(typeDropdown.value == 2);
        seaContainer.SetActive(typeDropdown.value == 3);
        for (int i = 0; i < windowsToDisplay.Count; i++)
        {
            // These windows show only for CarrierType.Other; SetupMaster's NextWindow and
            // PrevWindow skip any window whose flag is false.
            windowsToDisplay[i].shouldDisplay = (carrier.type == CarrierType.Other);
        }
    }

    public void ChangeGuaranteeRate()
    {
        switch(guaranteeDropdown.value)
        {
            case 0:
                carrier.selectedTransitTime = carrier.threeDayTime;
                break;
            case 1:
                carrier.selectedTransitTime = carrier.sevenDayTime;
                break;
            case 2:
                carrier.selectedTransitTime = carrier.tenTo15DayTime;
                break;
        }
        // The blocking-space index is stored on the selected preset, so it has to be written again
        // after the preset is switched.
        ChangeBlockingSpace();
    }

    public void ChangeBlockingSpace()
    {
        carrier.selectedTransitTime.index = blockingSpaceDropdown.value;
    }

    public void ChangeAirData()
    {
        switch(airDropdown.value)
        {
            case 0:
                carrier.selectedIntData = carrier.goodAir;
                break;
            case 1:
                carrier.selectedIntData = carrier.mediumAir;
                break;
            case 2:
                carrier.selectedIntData = carrier.poorAir;
                break;
        }
    }

    public void ChangeSeaData()
    {
        switch(seaDropdown.value)
        {
            case 0:
                carrier.selectedIntData = carrier.goodSea;
                break;
            case 1:
                carrier.selectedIntData = carrier.mediumSea;
                break;
            case 2:
                carrier.selectedIntData = carrier.poorSea;
                break;
        }
    }

    void UpdateTitles(string oldStr, string newStr)
    {
        for (int i = 0; i < titlesToUpdate.Count; i++)
        {
            // This is a plain substring swap, so "Seaport Rates" becomes "Airport Rates". A title
            // that already holds newStr is left unchanged.
            titlesToUpdate[i].text = titlesToUpdate[i].text.Replace(oldStr, newStr);
        }
    }
}
