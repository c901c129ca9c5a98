/*
 * Stacks boxes onto this pallet as they enter its trigger. Each box is moved to the next preset
 * box transform and parented here. Once every spot is filled, the pallet is marked complete and
 * ignores further boxes.
 */
using UnityEngine;

public class IndustrialPalet : MonoBehaviour
{
    public int boxNumber;
    [SerializeField] private Transform[] potentialBoxes;

    public bool paletCompleted;

    public IndustrialRobotPaletizer currentPaletizer = null;


    void OnTriggerEnter(Collider collision)
    {
        if (paletCompleted)
        {
          return;
        } 

       // The name match is case sensitive, and a box already flagged as on a pallet is skipped.
       if(paletCompleted == false && collision.gameObject.name.Contains("box") 
       && collision.gameObject.GetComponent<ConveyorBox>().isOnPalet == false && boxNumber < potentialBoxes.Length)
        {
            collision.transform.position = potentialBoxes[boxNumber].transform.position;
            collision.transform.rotation = potentialBoxes[boxNumber].transform.rotation;
            collision.transform.parent = gameObject.transform;
            // With four spots, the fourth box raises boxNumber to 4, which reaches the length and
            // completes the pallet.
            boxNumber += 1;
            collision.gameObject.GetComponent<ConveyorBox>().isOnPalet = true;
               if(boxNumber >= potentialBoxes.Length)
               {
                   paletCompleted = true;
               }
        }
    }
}
