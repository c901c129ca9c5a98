/*
 * Fills the snack bar UI on this client from four indices into the game manager's
 * foodSourcesInGame array, as sent by AnatomyNetworkJoinScene when a player joins. Each of the
 * three bank indices writes one slot's sprite, FoodSource entry and label at the same position in
 * the UI manager's arrays. The center index sets the large center image and the food name. An
 * index equal to 404 leaves that slot untouched, so the slot keeps whatever the local scene
 * already shows.
 */
using TMPro;
using UnityEngine;

public class AnatomyBufferLookup : MonoBehaviour
{
    [SerializeField] SnackBarUIManager snackBarUIManager;
    [SerializeField] NutritionGameManager gameManager;

    /// <summary>
    /// The parameters are positions in gameManager.foodSourcesInGame, not view IDs. The sender
    /// builds each one by casting a FoodSource's foodType to int, so this lookup relies on that
    /// array being ordered by FoodType value. For example, bank2 = 3 copies foodSourcesInGame[3]
    /// into slot 1.
    /// </summary>
    public void LookupFood(int centerImageIndex, int bank1, int bank2, int bank3)
    {
        Debug.LogError("Bank1: " + bank1 + "Bank2: " + bank2 + "Bank3: " + bank3);

        // Initialize - View ID = 404 Means NULL
        if (bank1 != 404)
        {
            FoodSource foodSource1 = gameManager.foodSourcesInGame[bank1];
            snackBarUIManager.foodBankImages[0].sprite = foodSource1.foodSprite;
            snackBarUIManager.foodSourcesInFoodBank[0] = foodSource1;
            snackBarUIManager.foodItemSlotText[0].text = foodSource1.name;
            Debug.LogError("bank 1 recieving: " + foodSource1.foodSprite + " " + foodSource1 + " " + foodSource1.name);
        }

        // Retrieve then Add to local lists 
        if (bank2 != 404)
        {
            FoodSource foodSource2 = gameManager.foodSourcesInGame[bank2];
            snackBarUIManager.foodBankImages[1].sprite = foodSource2.foodSprite;
            snackBarUIManager.foodSourcesInFoodBank[1] = foodSource2;
            snackBarUIManager.foodItemSlotText[1].text = foodSource2.name;
            Debug.LogError("bank 2 recieving: " + foodSource2.foodSprite + " " + foodSource2 + " " + foodSource2.name);
        }

        // Retrieve then Add to local lists 
        if (bank3 != 404)
        {
            FoodSource foodSource3 = gameManager.foodSourcesInGame[bank3];
            snackBarUIManager.foodBankImages[2].sprite = foodSource3.foodSprite;
            snackBarUIManager.foodSourcesInFoodBank[2] = foodSource3;
            snackBarUIManager.foodItemSlotText[2].text = foodSource3.name;
            Debug.LogError("bank 3 recieving: " + foodSource3.foodSprite + " " + foodSource3 + " " + foodSource3.name);
        }

        // Set Center Image to correct Sprite
        if (centerImageIndex != 404)
        {
            Debug.LogError("Center Image Index: " + centerImageIndex + gameManager.foodSourcesInGame[centerImageIndex]);
            // Trim strips surrounding whitespace before display; the bank labels above show the
            // name untrimmed.
            snackBarUIManager.foodName.text = gameManager.foodSourcesInGame[centerImageIndex].name.Trim();
            snackBarUIManager.centerImage.sprite = gameManager.foodSourcesInGame[centerImageIndex].foodSprite;
        }
    }
}
