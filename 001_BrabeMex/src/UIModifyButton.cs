using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.EventSystems;

/// <summary>
/// Base for canvas buttons that must tell which hand's ray pressed them.
/// </summary>
public class UIModifyButton : MonoBehaviour
{
    [SerializeField] protected XRRayInteractor rightHandRayInteractor;
    [SerializeField] protected XRRayInteractor leftHandRayInteractor;

    [SerializeField] protected RectTransform parentCanvasTransform;

    protected Vector3 buttonRaycastWorldPos;
    
    protected XRRayInteractor currentRayInteractor;

    /// <summary>
    /// Picks the hand whose ray hit lies closest to where the button was hit; if a hand has no hit
    /// the other is returned, and ties go to the right hand.
    /// </summary>
    protected XRRayInteractor GetInteractingHand()
    {
        //Sets a float that represents how far two points are in each hand as a number. 
        //The higher the number, the more travel the ray has taken
        float dragTrackTotalDistanceRight = 0;
        float dragTrackTotalDistanceLeft = 0;

        if (rightHandRayInteractor.TryGetHitInfo(out Vector3 pos, out Vector3 normal, out int positionInLine, out bool isValidTarget))
        {
            //Sets the total distance of the ray from its start for the right hand
            dragTrackTotalDistanceRight = Vector3.Distance(buttonRaycastWorldPos, pos);
        }
        else
        {
            //Returns the left hand if the ray interactor cannot find the other hand
            return leftHandRayInteractor;
        }
        if (leftHandRayInteractor.TryGetHitInfo(out Vector3 pos2, out Vector3 normal2, out int positionInLine2, out bool isValidTarget2))
        {
            //Sets the total distance of the ray from its start for the left hand
            dragTrackTotalDistanceLeft = Vector3.Distance(buttonRaycastWorldPos, pos2);
        }
        else
        {
            //Returns the right hand if the ray interactor cannot find the other hand
            return rightHandRayInteractor;
        }

        //If the left hand's ray is traveling less, the left hand is the one being used to select the button. 
        //Vice versa if not and defaults to the right hand as default
        if (dragTrackTotalDistanceLeft < dragTrackTotalDistanceRight)
        {
            return leftHandRayInteractor;
        }
        else
        {
            return rightHandRayInteractor;
        }
    }
}
