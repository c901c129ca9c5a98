/*
 * Turns food that touches the mouth's trigger into a networked eat event. Only the instance whose
 * PhotonView is mine reacts to the trigger. It sends an "EatFood" telegram with the food's view
 * ID, addressed to RpcTarget.AllBuffered. EatFood finds the food by view ID, disables its
 * collider, raises OnFoodEat, logs to the lab report, releases any holding hand, fires the
 * UnityEvent and starts digestion.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class CadaverMouth : MonoBehaviour, ILazyTelegram
{
    public delegate void FoodEatEvent(FoodSource foodSource);
    public FoodEatEvent OnFoodEat;
    public UnityEngine.Events.UnityEvent onFoodEatUnityEvent;

    private AudioSource eatAudioSource;
    private GameObject lastIngestedFood;

    PhotonView photonView;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// Calls Awake itself when photonView is still unset, so registration works even if it runs
    /// before this component's Awake.
    /// </summary>
    public void LazyRegister()
    {
        if (photonView == null)
        {
            Awake();
        }

        Telegram.Register("EatFood", photonView, new System.Action<int>(EatFood));
    }

    void Start()
    {
        eatAudioSource = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Comparing against lastIngestedFood skips the most recently eaten object, so that one
        // food is not sent again.
        if (photonView.IsMine && other.gameObject.IsTaggedAs("food") && other.gameObject != lastIngestedFood)
        {
            EatFoodNetworked(other.GetComponent<PhotonView>().ViewID);
        }
    }

    private void EatFood(int viewID)
    {
        // FIND VIEW BY ID
        PhotonView foodView = PhotonView.Find(viewID);
        // A view ID that no longer resolves yields null, and nothing is eaten.
        FoodSource foodSource = foodView ? foodView.GetComponent<FoodSource>() : null;

        // Eat!
        if (foodSource)
        {
            foodSource.GetComponent<Collider>().enabled = false;
            OnFoodEat(foodSource); // Trigger Eat Event for GameManager
            Autohand.Grabbable foodGrab = foodSource.GetComponent<Autohand.Grabbable>();

            // LOG TO REPORT
            LabReport.Instance.AddWithTimeStamp(string.Format("Player Fed {0}\n", foodSource.foodType));

            // Release any hand holding the food and place it at that hand's position.
            if (foodGrab.IsHeld())
            {
                var handPos = foodGrab.GetHeldBy()[0].transform.position;
                foodGrab.ForceHandsRelease();
                // Moves the food to where the first holding hand was at the moment of release.
                foodGrab.transform.position = handPos;
            }

            // Set Ingested Food to this frame
            lastIngestedFood = foodSource.gameObject;

            onFoodEatUnityEvent?.Invoke();

            // Every eaten food object needs a Digestable component.
            foodSource.GetComponent<Digestable>().StartDigestion();
        }
    }

    private void EatFoodNetworked(int viewID)
    {
        photonView.SendTelegram("EatFood", RpcTarget.AllBuffered, viewID);
    }

    public void PlayChewSound()
    {
        if(!eatAudioSource.isPlaying)
        {
            eatAudioSource.Play();
        }
    }
}
