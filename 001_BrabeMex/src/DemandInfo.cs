/*
 * Fills a demand panel from MonthlyUpdate with market share, the seasonal index for the current
 * month, population and the summed average daily demand per product line. Each of the four lines
 * (chocolate or vanilla, retail or scoop) is shown only when the controller serves both that
 * flavour and that channel. Its total adds up only markets marked open.
 */
using UnityEngine;
using TMPro;

public class DemandInfo : MonoBehaviour
{
    public SLGameController controller;
    public TextMeshProUGUI marketShare;
    public TextMeshProUGUI monthlyIndex;
    public TextMeshProUGUI population;

    public TextMeshProUGUI ChocoRetailDemand;
    public TextMeshProUGUI ChocoRetailDemandValue;
    public TextMeshProUGUI VanillaRetailDemand;
    public TextMeshProUGUI VanillaRetailDemandValue;
    public TextMeshProUGUI ChocoScoopDemand;
    public TextMeshProUGUI ChocoScoopDemandValue;
    public TextMeshProUGUI VanillaScoopDemand;
    public TextMeshProUGUI VanillaScoopDemandValue;
    /// <summary>
    /// Twelve seasonal factors, January first. They are read with month - 1, so time.month must be
    /// 1 to 12.
    /// </summary>
    private float[] monthlyIndexes = new float[] { 0.7f, 0.8f, 0.75f, 0.95f, 1.1f, 1.2f, 1.35f, 1.2f, 1.1f, 0.9f, 0.95f, 1f };
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void MonthlyUpdate()
    {
        // marketShare is held as a fraction, so 0.123 shows as 12.3%.
        marketShare.text = (controller.marketShare * 100f).ToString("0.0") + "%";
        monthlyIndex.text = monthlyIndexes[controller.time.month - 1].ToString("0.0");
        // population is multiplied by one million before formatting, so 2.5 shows as 2,500,000.
        population.text = (controller.population * 1000000).ToString("N0");

        // The label is hidden when the line is not served, and the value text then keeps whatever
        // it last showed.
        ChocoRetailDemand.gameObject.SetActive(controller.servesChocolate && controller.servesRetail);
        if (controller.servesChocolate && controller.servesRetail)
        {
            int chocoRetail = 0;
            foreach (Market market in controller.markets)
            {
                if (market.open)
                {
                    // The demand list is passed by ref, so the call may replace the retailer's
                    // field. Chocolate passes 0.55 and vanilla 0.45 as the last argument, in both
                    // the retail and the scoop blocks.
                    chocoRetail += market.retailer.GetAverageDailyDemand(ref market.retailer.chocoDailyDemand, market.retailer.retailBaseDemand, 0.55f);
                }
            }
            ChocoRetailDemandValue.text = chocoRetail.ToString("N0") + " 16-pint cases";
        }

        VanillaRetailDemand.gameObject.SetActive(controller.servesVanilla && controller.servesRetail);
        if (controller.servesVanilla && controller.servesRetail)
        {
            int vanillaRetail = 0;
            foreach (Market market in controller.markets)
            {
                if (market.open)
                {
                    vanillaRetail += market.retailer.GetAverageDailyDemand(ref market.retailer.vanillaDailyDemand, market.retailer.retailBaseDemand, 0.45f);
                }
            }
            VanillaRetailDemandValue.text = vanillaRetail.ToString("N0") + " 16-pint cases";
        }

        ChocoScoopDemand.gameObject.SetActive(controller.servesChocolate && controller.servesScoop);
        if (controller.servesChocolate && controller.servesScoop)
        {
            int chocoScoop = 0;
            foreach (Market market in controller.markets)
            {
                if (market.open)
                {
                    chocoScoop += market.scoopShop.GetAverageDailyDemand(ref market.scoopShop.chocoDailyDemand, market.scoopShop.scoopBaseDemand, 0.55f);
                }
            }
            // Retail totals are labelled in 16-pint cases, scoop totals in 2.5-gallon buckets.
            ChocoScoopDemandValue.text = chocoScoop.ToString("N0") + " 2.5-gallon buckets";
        }

        VanillaScoopDemand.gameObject.SetActive(controller.servesVanilla && controller.servesScoop);
        if (controller.servesVanilla && controller.servesScoop)
        {
            int vanillaScoop = 0;
            foreach (Market market in controller.markets)
            {
                if (market.open)
                {
                    vanillaScoop += market.scoopShop.GetAverageDailyDemand(ref market.scoopShop.vanillaDailyDemand, market.scoopShop.scoopBaseDemand, 0.45f);
                }
            }
            VanillaScoopDemandValue.text = vanillaScoop.ToString("N0") + " 2.5-gallon buckets";
        }
    }
}
