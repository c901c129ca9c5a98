/*
 * Counts filled map PlacePoints each time CheckLocations is called, advancing the hint at four and
 * showing the completion UI at five.
 */
using UMA.Dynamics;
using UnityEngine;
using VXR;

public class WorldMapTracker : MonoBehaviour
{
    [SerializeField] private Autohand.PlacePoint[] locations;
    [SerializeField] private GameObject completeUI;
    [SerializeField] private HintManager hintManager;
    private int correctItems = 0;
    private bool hintGiven = false;

    public void CheckLocations()
    {
        correctItems = 0;
        foreach (var location in locations)
        {
            if (location.placedObject != null)
            {
                correctItems++;
            }
        }

        // The four-item hint fires only once, while reaching five advances the hint again on every
        // call as long as all stay filled.
        if (correctItems == 4 && !hintGiven)
        {
            hintManager.UpdateHint();
            hintGiven = true;
        }

        if (correctItems == 5)
        {
            completeUI.SetActive(true);
            hintManager.UpdateHint();
        }
    }
}
