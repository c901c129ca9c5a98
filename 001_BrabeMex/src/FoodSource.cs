/*
 * Holds a food's energy values, type, sprite and macronutrient grams. Start derives a weighted
 * energy total in which short-, mid- and long-term values count one, two and three times. The
 * accessors expose the grams and each one's share of a fixed daily value, for display.
 */
using UnityEngine;

public class FoodSource : MonoBehaviour
{
    [Header("For Backend Calculations")]
    public float shortTermEnergyValue;
    public float midTermEnergyValue;
    public float longTermEnergyValue;

    public FoodType foodType;
    public Sprite foodSprite;

    [Header("For UI Display")]
    [SerializeField] private int fat;

    [SerializeField] private int carbohydrates;

    [SerializeField] private int protein;

    [SerializeField] private string translationKey;


    private const float SHORTTERMENERGYMULTIPLIER_X1 = 1f;
    private const float MIDTERMENERGYMULTIPLIER_X2 = 2f;
    private const float LONGTERMENERGYMULTIPLIER_X3 = 3f;

    /// <summary>
    /// Stays 0 until Start runs, so any reader that runs first, such as EnergyBar.OnIngestion, sees
    /// 0.
    /// </summary>
    [HideInInspector] public float energyTotal;

    #region accessors
    public int GetFat { get { return fat; } }
    public int GetCarbs { get { return carbohydrates; } }
    public int GetProtein { get { return protein; } }
    public string GetTranslationKey { get { return translationKey; } }

    public float GetFatDailyValuePercent { get { return GetDailyValuePercent(fat, "Fat"); } }
    public float GetCarbsDailyValuePercent { get { return GetDailyValuePercent(carbohydrates, "Carbohydrates"); } }
    public float GetProteinDailyValuePercent { get { return GetDailyValuePercent(protein, "Protein"); } }
    #endregion
    private void Start()
    {
        // Example: short 0.1, mid 0.1 and long 0.1 give 0.1 + 0.2 + 0.3 = 0.6.
        energyTotal = (shortTermEnergyValue * SHORTTERMENERGYMULTIPLIER_X1 + midTermEnergyValue * MIDTERMENERGYMULTIPLIER_X2 + longTermEnergyValue * LONGTERMENERGYMULTIPLIER_X3);
    }


    // Source for the math used below for the percentages
    // https://www.calculateme.com/nutrition/percent-of-daily-value/
    private float GetDailyValuePercent(float grams, string type)
    {
        // Divides by 55 g for fat and by 50 g for carbohydrates or protein, then rounds to a whole
        // percent, so 11 g of fat gives 20. Any other type string returns 0.
        if(type.Equals("Fat"))
        {
            return Mathf.Round(grams / 55 * 100);
        }
        else if(type == "Carbohydrates")
        {
            return Mathf.Round(grams / 50 * 100);
        }
        else if(type == "Protein")
        {
            return Mathf.Round(grams / 50 * 100);
        }

        return 0;
    }
}
