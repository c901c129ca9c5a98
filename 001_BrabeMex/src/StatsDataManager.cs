/*
 * Drives the stats screen for a supply-chain setup: it keeps, for distribution centers, domestic
 * carriers and international transport terms, both the entry currently picked in a dropdown and
 * the one the player owns, and pushes status text, button states and term listings to
 * StatsUIManager. Start seeds the DC price table, marks DCAlpha as owned, randomizes the domestic
 * carriers, then runs each Select method once so the UI opens in a consistent state. UI callbacks
 * later repeat the same select, compare with owned, then refresh cycle, and Purchase/Aquire
 * methods copy the selection into the owned slot. Setter methods write player-chosen numbers
 * straight onto the supplier, facility and terms objects.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Select methods depend on uiManager being assigned, because they read its dropdown values and
/// write to its widgets.
/// </summary>
public class StatsDataManager : MonoBehaviour
{
    [SerializeField] StatsUIManager uiManager;
    [SerializeField] rawMaterialSupplier RMS1, RMS2;
    [SerializeField] ProductionFacility productionFacilityAlpha;

    /// <summary>
    /// Dropdown indices 0 to 5 map to these terms in this order, and indices 0 to 2 map to the
    /// three carriers and three DCs.
    /// </summary>
    [SerializeField] TransportTerms transportTermsAlpha, transportTermsBeta, transportTermsGamma, transportTermsDelta, transportTermsNeptune, transportTermsOmega;
    [SerializeField] DomesticCarrier domesticCarrierAlpha, domesticCarrierBeta, domesticCarrierGamma;
    [SerializeField] DistrobutionCenter DCAlpha, DCBeta, DCGamma;
    [SerializeField] internationalCarrier ICAlpha, ICBeta, ICGamma, ICDelta, ICNeptune, ICOmega;

    /// <summary>
    /// Selected fields follow the dropdowns, while owned fields change only through the Purchase
    /// and Aquire methods. The two are compared by reference to decide the ownership message and
    /// whether the button is enabled.
    /// </summary>
    private DistrobutionCenter selectedDC;
    private DomesticCarrier selectedDomesticCarrier;
    private TransportTerms selectedInternationalTransportTerms;
    private internationalCarrier ownedIntCarrier;
    
    public DistrobutionCenter ownedDC { get; set; }
    private DomesticCarrier ownedDomesticCarrier;
    private TransportTerms ownedInternationalTransportTerms;

    private rawMaterialSupplier currentRMS;

    /// <summary>
    /// Maps square footage to a price and is read by SetPriceText. Its keys must match the
    /// square-footage dropdown labels exactly, since the lookup parses the label text.
    /// </summary>
    public Dictionary<int, float> dcPriceDictionary;

    // Start is called before the first frame update
    void Start()
    {
        // Initializing what each price for DC's will be depending on its square footage
        dcPriceDictionary = new Dictionary<int, float>();
        // Keys rise by 50000 from 250000 to 1000000, and prices rise by 175000 a step up to 900000
        // (3325000), then by 70000 and 105000 for the last two. Each price is seven digits, which
        // the comma insertion in SetPriceText relies on.
        dcPriceDictionary.Add(250000, 1050000);
        dcPriceDictionary.Add(300000, 1225000);
        dcPriceDictionary.Add(350000, 1400000);
        dcPriceDictionary.Add(400000, 1575000);
        dcPriceDictionary.Add(450000, 1750000);
        dcPriceDictionary.Add(500000, 1925000);
        dcPriceDictionary.Add(550000, 2100000);
        dcPriceDictionary.Add(600000, 2275000);
        dcPriceDictionary.Add(650000, 2450000);
        dcPriceDictionary.Add(700000, 2625000);
        dcPriceDictionary.Add(750000, 2800000);
        dcPriceDictionary.Add(800000, 2975000);
        dcPriceDictionary.Add(850000, 3150000);
        dcPriceDictionary.Add(900000, 3325000);
        dcPriceDictionary.Add(950000, 3395000);
        dcPriceDictionary.Add(1000000, 3500000);

        // Must be set before SelectDistrobutionCenter runs so that, with the dropdown on index 0,
        // DCAlpha shows "You already own this DC." and its purchase button starts disabled.
        ownedDC = DCAlpha;
        // Runs before SelectDomesticCarrier so the first terms listing shows the randomized values
        // rather than the serialized ones.
        RandomizeDomesticCarrierValues();

        SelectDistrobutionCenter();
        SelectDomesticCarrier();
        SelectTransportTerms();
    }

    public void SelectTransportTerms()
    {
        // A value outside 0 to 5 leaves the previous selection in place, and SetTransportTerms
        // still runs on it.
        switch(uiManager.transportSelectDropdown.value)
        {
            case 0:
                selectedInternationalTransportTerms = transportTermsAlpha;
                break;
            case 1:
                selectedInternationalTransportTerms = transportTermsBeta;
                break;
            case 2:
                selectedInternationalTransportTerms = transportTermsGamma;
                break;
            case 3:
                selectedInternationalTransportTerms = transportTermsDelta;
                break;
            case 4:
                selectedInternationalTransportTerms = transportTermsNeptune;
                break;
            case 5:
                selectedInternationalTransportTerms = transportTermsOmega;
                break;
        }

        SetTransportTerms();
    }

    /// <summary>
    /// Letter keys pick the international carrier. Any other string leaves the owned carrier
    /// unchanged.
    /// </summary>
    public void SetInternationalCarrier(string name)
    {
        switch(name)
        {
            case "a":
                ownedIntCarrier = ICAlpha;
                break;
            case "b":
                ownedIntCarrier = ICBeta;
                break;
            case "g":
                ownedIntCarrier = ICGamma;
                break;
            case "d":
                ownedIntCarrier = ICDelta;
                break;
            case "n":
                ownedIntCarrier = ICNeptune;
                break;
            case "o":
                ownedIntCarrier = ICOmega;
                break;
        }
    }

    // Takes the selected value on the dropdown and updates the DC name and ownership status
    public void SelectDistrobutionCenter()
    {
        // Only indices 0 to 2 change the selection. Any other index keeps the previous DC but
        // still shows that option's label as the name.
        switch(uiManager.dcSelectDropdown.value)
        {
            case 0:
                selectedDC = DCAlpha;
                break;
            case 1:
                selectedDC = DCBeta;
                break;
            case 2:
                selectedDC = DCGamma;
                break;
        }

        uiManager.SetText(uiManager.dcNameText, uiManager.dcSelectDropdown.options[uiManager.dcSelectDropdown.value].text);
        // Comparing with ownedDC also re-enables the purchase button whenever a different DC is
        // picked after a purchase.
        if(selectedDC == ownedDC)
        {
            uiManager.SetText(uiManager.dcOwnershipStatus, "You already own this DC.");
            uiManager.SetButtonInteractable(uiManager.dcPurchaseButton, false);
        }
        else
        {
            uiManager.SetText(uiManager.dcOwnershipStatus, "");
            uiManager.SetButtonInteractable(uiManager.dcPurchaseButton, true);
        }
    }

    private void SetTransportTerms()
    {
        // ownedInternationalTransportTerms starts unset, so nothing shows as acquired until
        // AquireTransportationTerms succeeds.
        if(selectedInternationalTransportTerms == ownedInternationalTransportTerms)
        {
            uiManager.SetText(uiManager.transportTermsOwnershipStatus, "You've already aquired these transport terms.");
            uiManager.SetButtonInteractable(uiManager.transportTermsAquireButton, false);
        }
        else
        {
            uiManager.SetText(uiManager.transportTermsOwnershipStatus, "");
            uiManager.SetButtonInteractable(uiManager.transportTermsAquireButton, true);
        }
        
        // Rebuilds the terms listing after the ownership check, so the listing always describes
        // the currently selected terms.
        InitializeTransportationTermsDropdown();
    }

    // Sets the appropriate Domestic Carrier
    public void SelectDomesticCarrier()
    {
        // Same index mapping as the DC dropdown: 0 to 2, other values keep the previous carrier.
        switch(uiManager.domesticCarrierDropdown.value)
        {
            case 0:
                selectedDomesticCarrier = domesticCarrierAlpha;
                break;
            case 1:
                selectedDomesticCarrier = domesticCarrierBeta;
                break;
            case 2:
                selectedDomesticCarrier = domesticCarrierGamma;
                break;
        }

        if(selectedDomesticCarrier == ownedDomesticCarrier)
        {
            uiManager.SetText(uiManager.domesticCarrierOwnershipStatus, "You already own this domestic carrier.");
            uiManager.SetButtonInteractable(uiManager.domesticCarrierPurchaseButton, false);
        }
        else
        {
            uiManager.SetText(uiManager.domesticCarrierOwnershipStatus, "");
            uiManager.SetButtonInteractable(uiManager.domesticCarrierPurchaseButton, true);
        }

        InitializeDomesticCarrierTermsDropdown();
    }

    // Initializes drop down menu with appropriate Transportation Terms
    private void InitializeTransportationTermsDropdown()
    {
        string numText;

        // Rate
        decimal rate = (decimal) Math.Round(selectedInternationalTransportTerms.rate, 2);
        // The rate is rounded to two places and converted to decimal so its scale can be read.
        // Byte 2 of the decimal's flags word holds the scale (digits after the point). A scale of
        // 0 gets ".00" and a scale of 1 gets "0". Example: rate 2.5 gives scale 1, "2.5", then
        // "2.50". Rate 3 gives scale 0, "3", then "3.00".
        numText = rate.ToString();
        // If the number of digits after the decimal is one, has a 0 at the end and null at pos 2
        if(BitConverter.GetBytes(decimal.GetBits(rate)[3])[2] < 1)
        {
            numText += ".00";
        }
        // If the number of digits after the decimal is two, has a null at pos 2
        else if(BitConverter.GetBytes(decimal.GetBits(rate)[3])[2] < 2)
        {
            numText += "0";
        }

        // The final string looks like "Rate: 2.50 $/kg".
        string ratePassString = "Rate: " + numText + " $/kg";
        
        // BreakPoint
        string breakPointPassString = "Breakpoint: " + selectedInternationalTransportTerms.breakPoint + " kg";
        if(selectedInternationalTransportTerms.breakPoint > 999)
        {
            breakPointPassString.Insert(1, ",");
        }

        // DiscountedRate
        decimal discountedRate = (decimal) Math.Round(selectedInternationalTransportTerms.discountedRate, 2);
        // Uses the same scale-based padding as the rate, e.g. 1.2 becomes "1.20".
        numText = discountedRate.ToString();
        // If the number has no digits after the decimal
        if(BitConverter.GetBytes(decimal.GetBits(discountedRate)[3])[2] < 1)
        {
            numText += ".00";
        }
        // If the number of digits after the decimal is two, has a null at pos 2
        else if(BitConverter.GetBytes(decimal.GetBits(discountedRate)[3])[2] < 2)
        {
            numText += "0";
        }

        string discountedRateText = numText;
        string discountedRatePassString = "Discounted Rate: " + numText + " $/kg";
        
        // MinimumKGPerShipment
        string minimumKGPassString = "Minimum per Shippment: " + selectedInternationalTransportTerms.minimumKGPerShipment + " kg";
        if(selectedInternationalTransportTerms.minimumKGPerShipment > 999)
        {
            minimumKGPassString.Insert(1, ",");
        }
        
        // PackingCost
        decimal packingCost = (decimal) Math.Round(selectedInternationalTransportTerms.packagingCost, 2);
        // Uses the same two-place padding, e.g. 0.75 has scale 2 and stays "0.75".
        numText = packingCost.ToString();
        // If the number has no digits after the decimal
        if(BitConverter.GetBytes(decimal.GetBits(packingCost)[3])[2] < 1)
        {
            numText += ".00";
        }
        // If the number of digits after the decimal is two, has a null at pos 2
        else if(BitConverter.GetBytes(decimal.GetBits(packingCost)[3])[2] < 2)
        {
            numText += "0";
        }

        string packingCostPassString = "Packing Cost: " + numText + " $/kg";

        // ServiceTime
        string serviceTimePassString = string.Format("Service Time: {0} days", selectedInternationalTransportTerms.serviceTime);

        // ServiceLeewayTime
        string leewayPassString = string.Format("Service Leeway Time: +/- {0} days", selectedInternationalTransportTerms.serviceLeewayTime);

        // DMG
        string dmgPassString = "DMG: < " + discountedRateText + "%";

        // Pass options into refresh options method
        List<string> transportationOptions = new List<string> 
        { 
            ratePassString,
            breakPointPassString,
            discountedRatePassString, 
            minimumKGPassString, 
            packingCostPassString,
            serviceTimePassString,
            leewayPassString,
            dmgPassString
        };
        // The listing is always these eight lines in this order, and it replaces the dropdown's
        // previous options.
        uiManager.RefreshDropdownOptions(uiManager.transportTermsDropdown, transportationOptions);
    }

    // Sets the owned Domestic carrier is the one selected
    public void PurchaseDomesticCarrier()
    {
        // Buying the carrier already owned does nothing. A different pick becomes owned and the
        // status text changes, while the button state is left as is.
        if(selectedDomesticCarrier != ownedDomesticCarrier)
        {
            ownedDomesticCarrier = selectedDomesticCarrier;
            uiManager.SetText(uiManager.domesticCarrierOwnershipStatus, "Domestic Carrier purchased!");
        }
    }

    // Sets the owned DC as the one selected
    public void PurchaseDC()
    {
        // ownedDC is also what StatsSlider and StatsToggle write order settings into, so a
        // purchase redirects their later changes to the new DC.
        if(selectedDC != ownedDC)
        {
            ownedDC = selectedDC;
            uiManager.SetText(uiManager.dcOwnershipStatus, "DC purchased!");
        }
    }

    // Sets the owned Transportation Terms as the ones selected
    public void AquireTransportationTerms()
    {
        // Acquiring takes two checks: the selection must differ from the owned terms, and its
        // transportMode must already be set by SelectTransportationMode.
        if(selectedInternationalTransportTerms != ownedInternationalTransportTerms)
        {
            // While the mode is still Undefined, the owned terms stay unchanged and the player
            // sees a message instead.
            if(selectedInternationalTransportTerms.transportMode != TransportMode.Undefined)
            {
                ownedInternationalTransportTerms = selectedInternationalTransportTerms;
                uiManager.SetText(uiManager.transportTermsOwnershipStatus, "Transport Terms Aquired!");
            }
            else
            {
                uiManager.SetText(uiManager.transportTermsOwnershipStatus, "You must select a transportation mode before aquiring these terms.");
            }
        }
    }

    // Gets the selected square footage and passes it to SetPriceText()
    public void SelectDCSquareFootage() => SetPriceText(uiManager.sqftDropdown.options[uiManager.sqftDropdown.value].text);

    // Looks up the price for the square footage and sets it on UI element
    private void SetPriceText(string squareFeet)
    {
        // tmpPrice stays 0 when the square footage is not a key in dcPriceDictionary. int.Parse
        // throws if the label is not a plain integer.
        float tmpPrice;
        // The returned bool is ignored, so a missed key falls through with price 0.
        dcPriceDictionary.TryGetValue(int.Parse(squareFeet), out tmpPrice);
        string priceText = tmpPrice.ToString();

        // Adds thousands separators and cents to the dollar amount
        priceText = priceText.Insert(1, ",");
        // The offsets assume a seven-digit price. Example: 1050000 becomes "1,050000", then
        // "1,050,000", then "1,050,000.00" on the next line.
        priceText = priceText.Insert(5, ",");
        priceText = priceText.Insert(priceText.Length, ".00");

        uiManager.SetText(uiManager.dcPriceText, priceText);
    }

    /// <summary>
    /// Overwrites the fields on the three carrier objects themselves, and does so on every Start.
    /// </summary>
    private void RandomizeDomesticCarrierValues()
    {
        foreach(DomesticCarrier carrier in new DomesticCarrier[]{domesticCarrierAlpha, domesticCarrierBeta, domesticCarrierGamma})
        {
            // Each of the three flags is an independent 50/50 draw: a float in 0 to 1 above 0.5
            // gives true.
            if(UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                carrier.equipmentGuarenteed = true;
            }
            else
            {
                carrier.equipmentGuarenteed = false;   
            }
            if(UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                carrier.bookingGuarenteed = true;
            }
            else
            {
                carrier.bookingGuarenteed = false;
            }
            if(UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                carrier.transitItemsInsured = true;
            }
            else
            {
                carrier.transitItemsInsured = false;
            }

            // The float Range includes both ends, so the price per unit falls anywhere from 0 to
            // 50.
            carrier.pricePerUnit = UnityEngine.Random.Range(0f, 50f);
            // The int overload excludes its maximum, so lead time is 0 to 4 days.
            carrier.leadTimeLength = UnityEngine.Random.Range(0, 5);
            // Reliability is a 0 to 1 fraction that the listing shows as a percent, e.g. 0.8734
            // becomes "87.3 percent".
            carrier.leadTimeReliability = UnityEngine.Random.Range(0f, 1f);
        }
    }

    // Initializes drop down menu with appropriate Domestic Carrier Terms
    private void InitializeDomesticCarrierTermsDropdown()
    {
        string numText;

        // Price per unit
        decimal tmpPrice = (decimal) Math.Round(selectedDomesticCarrier.pricePerUnit, 2);
        // Padding appends a single zero when the scale is below two, e.g. 4.5 gives "4.50" and
        // "Price Per Unit: $4.50".
        numText = tmpPrice.ToString();
        // If the number of digits after the decimal is two, has a null at pos 2
        if(BitConverter.GetBytes(decimal.GetBits(tmpPrice)[3])[2] < 2)
        {
            numText += "0";
        }

        string pricePassString = "Price Per Unit: $" + numText;

        // Lead time length
        string leadTimeLengthPassString = string.Format("Lead Time Length: {0} days", selectedDomesticCarrier.leadTimeLength);

        // Lead time reliability
        string leadTimeReliabilityPassString = string.Format("Lead Time Reliability: {0} percent", Math.Round(selectedDomesticCarrier.leadTimeReliability * 100, 1));

        // Equipment Guarenteed
        string equipmentGuarenteedPassString = string.Format("Equipment Guarenteed: {0}", selectedDomesticCarrier.equipmentGuarenteed);

        // Booking Guarenteed
        string bookingGuarenteedPassString = string.Format("Booking Guarenteed: {0}", selectedDomesticCarrier.bookingGuarenteed);

        // Transit items insured
        string transitItemsPassString = string.Format("Transit Items Insured: {0}", selectedDomesticCarrier.transitItemsInsured);
		

        // Six lines in a fixed order replace the carrier terms dropdown's options.
        List<string> domesticTermsOptions = new List<string>
        {
            pricePassString,
            leadTimeLengthPassString,
            leadTimeReliabilityPassString,
            equipmentGuarenteedPassString,
            bookingGuarenteedPassString,
            transitItemsPassString
        };

        uiManager.RefreshDropdownOptions(uiManager.domesticCarrierTermsDropdown, domesticTermsOptions);
    }

    // Sets transportation mode based on passed-in number
    public void SelectTransportationMode(int transportModeNum)
    {
        // Values other than 0, 1 and 2 leave the selected terms' mode unchanged.
        if(transportModeNum == 0)
        {
            selectedInternationalTransportTerms.transportMode = TransportMode.Freight;
        }
        else if(transportModeNum == 1)
        {
            selectedInternationalTransportTerms.transportMode = TransportMode.Integrated;
        }
        else if(transportModeNum == 2)
        {
            selectedInternationalTransportTerms.transportMode = TransportMode.Individual;
        }

        // The owned terms get the same mode even when they are a different object from the
        // selected terms.
        if(ownedInternationalTransportTerms != null)
        {
            ownedInternationalTransportTerms.transportMode = selectedInternationalTransportTerms.transportMode;
        }
    }

    // Sets the components days needed for transportation based on the passed-in int
    public void SetIntegratedTransportDays(int days)
    {
        // Applies only after SelectTransportationMode(1) has set Integrated. In any other mode the
        // call is ignored.
        if(selectedInternationalTransportTerms.transportMode == TransportMode.Integrated)
        {
            // Only 3, 7 and 10 are recognized, with 10 mapping to TenToFifteenDay. Other values
            // leave the setting untouched.
            if(days == 3)
            {
                selectedInternationalTransportTerms.integratedTransportDays = TransportDays.ThreeDay;
            }
            else if(days == 7)
            {
                selectedInternationalTransportTerms.integratedTransportDays = TransportDays.SevenDay;
            }
            else if(days == 10)
            {
                selectedInternationalTransportTerms.integratedTransportDays = TransportDays.TenToFifteenDay;
            }
        }
    }

    // Passes days to order the product to the ProductionFacility
    public void SetProductionFacilityOrderInterval(int orderInterval) => productionFacilityAlpha.weeksPerOrderInterval = orderInterval;

    // Passes the param string and passes the int into the RMS attributes
    public void SetRMSLandMassNumber(string paramString)
    {
        // Expects "name,number", e.g. "RMS2,4" sets RMS2.supplierNumber to 4. Input with no comma
        // throws on args[1], and a non-integer second part makes int.Parse throw.
        string[] args = paramString.Split(',');
        int number = int.Parse(args[1]);

        // Names other than exactly "RMS1" or "RMS2" are ignored after parsing.
        if(args[0].Equals("RMS1"))
        {
            RMS1.supplierNumber = number;
        }
        else if(args[0].Equals("RMS2"))
        {
            RMS2.supplierNumber = number;
        }
    }

    // Passes the param string and passes the int into the RMS attributes
    public void SetRMSFillRate(string paramString)
    {
        // Same "name,number" format and failure cases as SetRMSLandMassNumber, storing the int as
        // fillRate.
        string[] args = paramString.Split(',');
        int number = int.Parse(args[1]);

        if(args[0].Equals("RMS1"))
        {
            RMS1.fillRate = number;
        }
        else if(args[0].Equals("RMS2"))
        {
            RMS2.fillRate = number;
        }
    }

    // Passes the param string and passes the int into the RMS attributes
    public void SetRMSLeadTime(string paramString)
    {
        // Same parsing again, storing the int as leadTime.
        string[] args = paramString.Split(',');
        int number = int.Parse(args[1]);

        if(args[0].Equals("RMS1"))
        {
            RMS1.leadTime = number;
        }
        else if(args[0].Equals("RMS2"))
        {
            RMS2.leadTime = number;
        }
    }

    // Sets the quantity in the certain RMS attribute
    public void SetRMSOrderQuantity(int orderQuantity, int rmsNum)
    {
        // StatsSlider passes the supplier's rmsNumber here. Only 1 and 2 select a supplier, and
        // any other number is ignored.
        if(rmsNum == 1)
        {
            RMS1.orderQuantity = orderQuantity;
        }
        else if(rmsNum == 2)
        {
            RMS2.orderQuantity = orderQuantity;
        }
    }
}
