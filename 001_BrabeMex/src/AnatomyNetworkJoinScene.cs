/*
 * Lets the master client bring a newly joined player's snack bar in line with its own. When a
 * player enters, the master turns each filled bank slot into its FoodSource's foodType as an int.
 * It finds the center image by matching its sprite against every FoodSource in the game, and uses
 * 404 for an empty slot or an unmatched center. The four ints go as a "LookupFood" telegram
 * addressed to the new player only. LazyRegister binds that name on this photonView to
 * AnatomyBufferLookup.LookupFood.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class AnatomyNetworkJoinScene : MonoBehaviourPunCallbacks, ILazyTelegram
{
    [SerializeField] SnackBarUIManager snackBarUIManager;
    [SerializeField] AnatomyBufferLookup bufferLookup;
    /// <summary>
    /// Kept as a field, but recomputed on every join before it is sent.
    /// </summary>
    private int centerImageIndex;

    // Telegram Register with VIEW
    public void LazyRegister()
    {
        Telegram.Register("LookupFood", photonView, new System.Action<int, int, int, int>(bufferLookup.LookupFood));
    }

    // IF I AM MASTER FOOD  SWITCH TIME
    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);

        if (PhotonNetwork.IsMasterClient)
        {
            int[] foodBankViewIDs = new int[snackBarUIManager.foodSourcesInFoodBank.Length]; // Should always be <= 3

            bool centerFoundInGame = false;

            for (int i = 0; i < snackBarUIManager.foodSourcesInFoodBank.Length; i++)
            {
                FoodSource foodSource = snackBarUIManager.foodSourcesInFoodBank[i];

                if (foodSource != null)
                {
                    // The enum value becomes the index the receiver reads from foodSourcesInGame.
                    foodBankViewIDs[i] = (int)foodSource.foodType;
                    Debug.LogError("SENDING INDEX " + foodBankViewIDs[i] + ", " + snackBarUIManager.gameManager.foodSourcesInGame[foodBankViewIDs[i]]);
                }
                else
                {
                    foodBankViewIDs[i] = 404;
                }
            }

            // Register View ID of Center Image
            for(int i = 0; i < snackBarUIManager.gameManager.foodSourcesInGame.Length; i++)
            {
                if (snackBarUIManager.gameManager.foodSourcesInGame[i].foodSprite == snackBarUIManager.centerImage.sprite)
                {
                    centerImageIndex = i;
                    centerFoundInGame = true;
                }
            }

            if (!centerFoundInGame)
            {
                centerImageIndex = 404;
            }

            // Only send if the bank has food slots
            if (foodBankViewIDs.Length != 0)
            {
                // Sends slots 0, 1 and 2, matching the three bank parameters of LookupFood.
                photonView.SendTelegram("LookupFood", newPlayer, centerImageIndex, foodBankViewIDs[0], foodBankViewIDs[1], foodBankViewIDs[2]);
            }
        }
    }
}
