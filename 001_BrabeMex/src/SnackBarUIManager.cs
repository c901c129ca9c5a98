using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The snack bar panel of the nutrition game: the food bank's slots (image, food, name) and the
/// food shown in the centre. The network join scene reads it and the buffer lookup fills it.
/// </summary>
public class SnackBarUIManager : MonoBehaviour
{
    public NutritionGameManager gameManager;

    [Header("Food Bank")]
    public Image[] foodBankImages;
    public FoodSource[] foodSourcesInFoodBank;
    public TextMeshProUGUI[] foodItemSlotText;

    [Header("Centre")]
    public Image centerImage;
    public TextMeshProUGUI foodName;
}
