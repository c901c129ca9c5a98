using UnityEngine;
using VXR;

/// <summary>
/// Four magnets, each raising its own flag. The box opens once all four are placed.
/// </summary>
public class PuzzleBoxTracker : MonoBehaviour
{
    //animator for animation events that activate when puzzle is complete
    [SerializeField] Animator animator;
    [SerializeField] GameObject eduText;
    [SerializeField] ParticleSystemManager particleSystemManager;
    [SerializeField] HintManager hintManager;

    //flags to track when the proper magnets are placed in the proper places on the board
    bool AmericaPlaced = false;
    bool BritainPlaced = false;
    bool FrancePlaced = false;
    bool SovietPlaced = false;

    //when a magnet is placed correctly, raise the related flag and check if complete
    public void PlaceAmerica()
    {
        // Flags are only ever set, never cleared.
        AmericaPlaced = true;
        CheckCountriesPlaced();
    }

    public void PlaceBritain()
    {
        BritainPlaced = true;
        CheckCountriesPlaced();
    }
    public void PlaceFrance()
    {
        FrancePlaced = true;
        CheckCountriesPlaced();
    }
    public void PlaceSoviet()
    {
        SovietPlaced = true;
        CheckCountriesPlaced();
    }

    //with all flags raised, animate the box opening, show the text, play the particles, and update the hint
    void CheckCountriesPlaced()
    {
        // No latch: any further Place call after completion repeats the animation, particles and
        // hint update.
        if (AmericaPlaced && BritainPlaced && FrancePlaced && SovietPlaced)
        {
            animator.SetTrigger("openBox");
            eduText.SetActive(true);
            particleSystemManager.Correct();
            hintManager.UpdateHint();
        }
    }


}
