/*
 * Shows a completion message when exactly 15 entries in Stations are null, which in Unity includes
 * destroyed objects.
 */
using TMPro;
using UnityEngine;

public class CheckCompleted : MonoBehaviour
{
    [SerializeField] private GameObject[] Stations;
    [SerializeField] private TextMeshProUGUI content;

    int stationsCompleted;

    private void Update()
    {
        
    }

    public void CheckIfCompleted()
    {
        // The count restarts at zero on each call; the message is set but never cleared.
        stationsCompleted = 0;

        foreach (GameObject station in Stations)
        {
            if (station == null)
            {
                stationsCompleted++;
            }
        }

        if (stationsCompleted == 15)
        {
            content.text = "Congratulations! You have completed the lesson!";
        }
    }
}
