/*
 * Moves and shows a guide object at successive entries of an ordered transform array.
 */
using NaughtyAttributes;
using UnityEngine;

public class AmbulationVisualGuide : MonoBehaviour
{
    [SerializeField] private Transform[] positions;
    
    private int index;

    public void NextGuidePosition()
    {
        // The index changes before the range check and is never clamped; starting from 0, the
        // first call shows positions[1], and steps past either end show nothing.
        index++;
        if (index >= 0 && index < positions.Length) 
        {
            gameObject.SetActive(true);
            gameObject.transform.position = positions[index].position;
            gameObject.transform.rotation = positions[index].rotation;
        }
    }

    public void PreviousGuidePosition()
    {
        index--;
        if (index >= 0 && index < positions.Length)
        {
            gameObject.SetActive(true);
            gameObject.transform.position = positions[index].position;
            gameObject.transform.rotation = positions[index].rotation;
        }
    }
}
