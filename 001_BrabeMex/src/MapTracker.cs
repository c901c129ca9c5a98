using Autohand;
using UnityEngine;
using UnityEngine.XR.Hands;
using VXR;

/// <summary>
/// Four sticker sockets, each expecting a sticker matched by name. All four must be correct to
/// complete.
/// </summary>
public class MapTracker : MonoBehaviour
{
    [SerializeField] PlacePoint[] stickerPlacePoint;
    [SerializeField] GameObject[] gameObjects;
    [SerializeField] ParticleSystemManager particles;
    [SerializeField] HintManager hintManager;
//flags to check whether stickers were played in the right sockets
    bool placepointOne;
    bool placepointTwo;
    bool placepointThree;
    bool placepointFour;

    //check each placepoint and if all the right stickers occupy the right spots, complete the experience
    public void CheckPlacePoints()
    {
        // Flags are re-evaluated on every check, so only stickers currently in place count.
        placepointOne = stickerPlacePoint[0].placedObject != null && stickerPlacePoint[0].placedObject.name == "Sputnik Sticker";
        placepointTwo = stickerPlacePoint[1].placedObject != null && stickerPlacePoint[1].placedObject.name == "Nuclear Weapon Sticker";
        placepointThree = stickerPlacePoint[2].placedObject != null && stickerPlacePoint[2].placedObject.name == "Apollo 11 Sticker";
        placepointFour = stickerPlacePoint[3].placedObject != null && stickerPlacePoint[3].placedObject.name == "Nixon Sticker";
        // No latch: the reward repeats on every call while all four flags are set.
        if (placepointOne && placepointTwo && placepointThree && placepointFour)
        {
            hintManager.UpdateHint();
            particles.Correct();
            foreach (GameObject gameObject in gameObjects)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
