/*
 * Turns a pointer press on a food button into a networked click. The press sends the
 * OnFoodItemClicked telegram to all clients. On each client, SendDelegate then invokes the
 * OnFoodItemClicked delegate with this food's index in the game manager's foodSourcesInGame array.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Photon.Pun;
using TelegramSystem;

public class FoodItemButton : MonoBehaviour, IPointerDownHandler, ILazyTelegram
{
    public delegate void FoodItemClickedHandler(byte foodIdentifier);

    [SerializeField] private FoodSource foodSource;
    [SerializeField] private NutritionGameManager gameManager;
    private Image image;
    private byte foodIdentifier;
    public FoodItemClickedHandler OnFoodItemClicked;

    #region network

    private PhotonView photonView;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    #endregion

    public void LazyRegister()
    {
        if (!photonView) Awake();

        Telegram.Register("OnFoodItemClicked", photonView, SendDelegate);
    }

    private void Start()
    {
        image = GetComponent<Image>();

        // The whole array is scanned, so with duplicates the last matching index wins. With no
        // match the identifier stays 0, and the byte cast fits up to 256 entries.
        for (int i = 0; i < gameManager.foodSourcesInGame.Length; i++)
        {
            if (gameManager.foodSourcesInGame[i] == foodSource)
            {
                foodIdentifier = (byte)i;
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        photonView.SendTelegram("OnFoodItemClicked", RpcTarget.All);
    }

    private void SendDelegate()
    {
        OnFoodItemClicked.Invoke(foodIdentifier);
    }
}
