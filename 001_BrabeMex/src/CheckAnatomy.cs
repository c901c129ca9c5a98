/*
 * Records the label placed on this networked place point and whether it is the correct one;
 * AnatomyManager reads matchingLabel to decide if the box is solved.
 */
using UnityEngine;

public class CheckAnatomy : MonoBehaviour
{

    public GameObject matchingLabel;
    public GameObject enteredLabel;
    public GameObject targetAnatomy;

    PlacePointNetworked placePoint;

    private void Start()
    {
        placePoint = gameObject.GetComponent<PlacePointNetworked>();
    }

    public void PlaceLabel()
    {
        if (enteredLabel == null)
        {
            Autohand.Grabbable label = placePoint.GetPlacedObject();
            enteredLabel = label.gameObject;

            // Example: a target named Heart accepts only a label named Heart Card.
            if (label.name == targetAnatomy.name + " Card")
            {
                matchingLabel = label.gameObject;
                Debug.Log(matchingLabel.name);
            }
        }
    }

    public void RemoveLabel()
    {
        // Clears both fields only when the object still placed is the recorded label.
        if (placePoint.GetPlacedObject().gameObject == enteredLabel)
        {
            enteredLabel = null;
            matchingLabel = null;
        }
    }
}
