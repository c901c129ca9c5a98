using UnityEngine;
using BrabeMex.Misc;  // For GameObject.IsTaggedAs.
using Autohand; // For Autohand functionality.

/// <summary>
/// Advances the given scenario's UI to its next sub entry when an object with the wanted tag is
/// placed.
/// </summary>
public class AdvanceSlideOnCorrectPlaced : MonoBehaviour
{
    // Tag to look for when the object is placed.
    [SerializeField] private string desiredCaltavelTagForPlaced;
    
    // Reference to the PlacePointNetworked we listen to.
    [SerializeField] private PlacePointNetworked placepoint;

    // UI whose sub entries are advanced for the given scenario.
    [SerializeField] private LVEUI ui;
    [SerializeField] private int scenarioNumber;
    
    // In Awake, add a listener to call CheckForSpecialTag when an object is placed.
    private void Awake()
    {
        // Registered in Awake with no removal, so the listener lasts as long as the place point; a
        // missing placepoint throws here.
        placepoint.OnPlace.AddListener(CheckForSpecialTag);
    }
    
    // Called when an object is placed
    private void CheckForSpecialTag(PlacePoint placepoint, Grabbable grabbable)
    {
        // Check if the placed object has the desired tag.
        if (grabbable.gameObject.IsTaggedAs(desiredCaltavelTagForPlaced))
        {
            // Fires on each matching placement, so removing and placing again advances another
            // entry.
            ui.OpenNextSubEntry(scenarioNumber);
        }
    }
}
